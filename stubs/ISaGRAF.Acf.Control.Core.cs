using System;

namespace ISaGRAF.Acf.Control.Core
{
    public class NsPlaceholder__ { }
}
