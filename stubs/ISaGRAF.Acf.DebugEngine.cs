using System;

namespace ISaGRAF.Acf.DebugEngine
{
    public class NsPlaceholder__ { }
}
