using System;

namespace RA.UDC.Utilities.Message
{
    public class OnlineResponseMessage
    {
        public object/*?*/ Data { get; set; } // CcwDeviceCatalog.cs:811
        public object/*?*/ Result { get; set; } // CcwDeviceCatalog.cs:806
    }
    public class CipMessage
    {
        public byte ServiceNumber { get; set; }
        public static object/*?*/ CreateIoi(uint arg0, int arg1, bool arg2) { return default; } // CcwDeviceCatalog.cs:659
        public object/*?*/ IOI { get; set; }
    }

    public enum ObjectClass
    {
        Identity,
    }
}
