using System;

namespace ISaGRAF.Acf.Aam.Control.TreePart
{
    public class NsPlaceholder__ { }
}
