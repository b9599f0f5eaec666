using System;

namespace SELDALOR.ControlInfoCollector
{
    public class ControllerInfoProvider
    {
        public ControllerInfoProvider(object/*?*/ arg0) { } // CcwDeviceCatalog.cs:65
    }

    public class Micro800ControllerInfoCollector
    {
        public object/*?*/ GetControllerInfo() { return default; } // CcwDeviceCatalog.cs:66
    }
}
