using System;

namespace ISaGRAF.Acf.ProjectType.Nodes
{
    public class NsPlaceholder__ { }
}
