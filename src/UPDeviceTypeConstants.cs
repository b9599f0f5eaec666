/*
 * Mirrors the expansion constants with _UP and IOUP name strings, its own slot index constant and
 * an input/output enum, all compiled into callers as consts.
 */
using System.ComponentModel.Design;

namespace SELDALOR.Vsx
{
    public static class UPDeviceTypeConstants
    {
        public const string SimpleDeviceDigitalInput = "digitIn_UP";
        public const string SimpleDeviceDigitalOutput = "digitOut_UP";
        public const string SimpleDeviceAnalogInput = "analogIn_UP";
        public const string SimpleDeviceAnalogOutput = "analogOut_UP";
        public const string ComplexDeviceNameDigital = "IOUP_Digit";
        public const string ComplexDeviceNameAnalog = "IOUP_Analog";

        public const int UPSlotZeroIndex = 101;
        /// <summary>
        /// Output is 0 and input is 1, the same order as the expansion enum.
        /// </summary>
        public enum eInputOutput
        {
            output,
            input
        };
    }
}
