using System;

namespace ISaGRAF.Acf
{
    public class NsPlaceholder__ { }
}
