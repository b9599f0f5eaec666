using System;

namespace ISaGRAF.Acf.VsxBase.Utility
{
    public class NsPlaceholder__ { }
}
