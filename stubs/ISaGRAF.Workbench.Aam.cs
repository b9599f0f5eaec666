using System;

namespace ISaGRAF.Workbench.Aam
{
    public class NsPlaceholder__ { }
}
