using System;

namespace RA.UDC.Comm
{
    public class CommConnection
    {
        public RA.UDC.Utilities.Message.OnlineResponseMessage SendSynchronous(RA.UDC.Utilities.Message.CipMessage request) { return default; }
        public object/*?*/ ConnectionPath { get; set; } // CcwDeviceCatalog.cs:423
    }
    public class CommsUcmmIXLObjectMessaging
    {
        public static object/*?*/ GetIXLConfigurationTargetName(RA.UDC.Comm.CommConnection comm) { return default; } // CcwDeviceCatalog.cs:396
    }
}
