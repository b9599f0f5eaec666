using System;

namespace ISaGRAF.ISaGRAF5.Utility
{
    public class NsPlaceholder__ { }
}
