using System;

namespace ISaGRAF.ISaGRAF5.Control.IIsa5IODevices
{
    public class NsPlaceholder__ { }
}
