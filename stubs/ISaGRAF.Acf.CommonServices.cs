using System;

namespace ISaGRAF.Acf.CommonServices
{
    public class NsPlaceholder__ { }
}
