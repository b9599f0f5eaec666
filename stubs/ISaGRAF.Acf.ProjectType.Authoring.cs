using System;

namespace ISaGRAF.Acf.ProjectType.Authoring
{
    public class NsPlaceholder__ { }
}
