using System;

namespace ISaGRAF.Workbench.Aam.CCW
{
    public class NsPlaceholder__ { }
}
