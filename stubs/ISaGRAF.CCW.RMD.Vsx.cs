using System;

namespace ISaGRAF.CCW.RMD.Vsx
{
    public class NsPlaceholder__ { }
}
