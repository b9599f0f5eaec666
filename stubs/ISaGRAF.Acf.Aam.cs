using System;

namespace ISaGRAF.Acf.Aam
{
    public class NsPlaceholder__ { }
}
