using System;

namespace SELDALOR.Micro800DeviceBrowserDependency
{
    public class NsPlaceholder__ { }
}
