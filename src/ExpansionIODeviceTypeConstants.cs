/*
 * Holds the name strings for simple and complex expansion I/O devices, a slot index constant and
 * an input/output enum; as consts they are compiled into calling code, so changing one needs those
 * callers rebuilt.
 */
using System.ComponentModel.Design;

namespace SELDALOR.Vsx
{
    public static class ExpansionIODeviceTypeConstants
    {
        public const string SimpleDeviceDigitalInput = "digitIn_EX";
        public const string SimpleDeviceDigitalOutput = "digitOut_EX";
        public const string SimpleDeviceAnalogInput = "analogIn_EX";
        public const string SimpleDeviceAnalogOutput = "analogOut_EX";
        public const string ComplexDeviceNameDigital = "IOEX_Digit";
        public const string ComplexDeviceNameAnalog = "IOEX_Analog";

        public const int ExpansionIOSlotZeroIndex = 201;
        /// <summary>
        /// No explicit values, so output is 0 and input is 1.
        /// </summary>
        public enum eInputOutput
        {
            output,
            input
        };
    }
}
