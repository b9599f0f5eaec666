using System;

namespace ISaGRAF.Acf.Aam.Resources
{
    public class NsPlaceholder__ { }
}
