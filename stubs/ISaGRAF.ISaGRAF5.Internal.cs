using System;

namespace ISaGRAF.ISaGRAF5.Internal
{
    public class NsPlaceholder__ { }
}
