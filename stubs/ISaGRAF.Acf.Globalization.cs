using System;

namespace ISaGRAF.Acf.Globalization
{
    public static class Debugger
    {
        public static string Online { get; set; }
        public static object Release { get; set; }
    }
}
