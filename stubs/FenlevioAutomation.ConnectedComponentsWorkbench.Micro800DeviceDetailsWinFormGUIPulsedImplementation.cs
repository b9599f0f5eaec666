using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUIPulsedImplementation
{
    public class NsPlaceholder__ { }
}
