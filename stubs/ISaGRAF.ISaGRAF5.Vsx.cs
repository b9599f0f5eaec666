using System;

namespace ISaGRAF.ISaGRAF5.Vsx
{
    public class NsPlaceholder__ { }
}
