using System;

namespace ISaGRAF.Workbench.Aam.Core.Authoring
{
    public class NsPlaceholder__ { }
}
