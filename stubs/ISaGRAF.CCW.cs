using System;

namespace ISaGRAF.CCW
{
    public class NsPlaceholder__ { }
}
