using System;

namespace ISaGRAF.ISaGRAF5.DeviceManagement.Internal
{
    public class NsPlaceholder__ { }
}
