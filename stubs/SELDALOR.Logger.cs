using System;

namespace SELDALOR.Logger
{
    public class CCWLogger
    {
        public void Debug(string arg0) { }
        public void DebugFormat(string arg0) { }
        public void DebugFormat(string arg0, string arg1) { }
        public void Error(string arg0) { }
        public void ErrorFormat(string arg0) { }
        public void ErrorFormat(string arg0, string message) { }
        public void Fatal(System.Exception ex) { }
        public void FatalFormat(string arg0, string message) { }
        public static SELDALOR.Logger.CCWLogger GetLogger(System.Type declaringType) { return default; }
        public void Info(string arg0) { }
        public void InfoFormat(string arg0) { }
    }
}
