using System;

namespace ISaGRAF.Acf.Vsx.Base
{
    public class NsPlaceholder__ { }
}
