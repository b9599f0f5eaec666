using System;

namespace SELDALOR.CommsUtility
{
    public class CipTimeoutRetyHelper
    {
        public static SELDALOR.CommsUtility.CipTimeoutRetyHelper CreateAndStart(long liberalTimeout) { return default; }
        public object Result { get; set; }
    }
}
