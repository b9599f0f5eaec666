using System;

namespace ISaGRAF.Acf.Fmi.Authoring
{
    public class NsPlaceholder__ { }
}
