using System;

namespace ISaGRAF.Acf.Control.Aam
{
    public class NsPlaceholder__ { }
}
