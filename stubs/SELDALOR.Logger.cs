// Stand-in for the CCW logger (SELDALOR.Logger): hands every call on to a log4net ILog.
using System;
using log4net;

namespace SELDALOR.Logger
{
    public class CCWLogger
    {
        private readonly ILog log;

        private CCWLogger(ILog log)
        {
            this.log = log;
        }

        public static CCWLogger GetLogger(Type declaringType)
        {
            return new CCWLogger(LogManager.GetLogger(declaringType));
        }

        public void Debug(object message)
        {
            this.log.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            this.log.DebugFormat(format, args);
        }

        public void Info(object message)
        {
            this.log.Info(message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            this.log.InfoFormat(format, args);
        }

        public void Error(object message)
        {
            this.log.Error(message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            this.log.ErrorFormat(format, args);
        }

        public void Fatal(object message)
        {
            this.log.Fatal(message);
        }

        public void FatalFormat(string format, params object[] args)
        {
            this.log.FatalFormat(format, args);
        }
    }
}
