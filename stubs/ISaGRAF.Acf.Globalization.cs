// Stand-in for the workbench's localized strings (ISaGRAF.Acf.Globalization): names of the debugger solution configurations.
using System;

namespace ISaGRAF.Acf.Globalization
{
    public static class Debugger
    {
        public static string Online { get; set; } = "Online";

        public static string Release { get; set; } = "Release";
    }
}
