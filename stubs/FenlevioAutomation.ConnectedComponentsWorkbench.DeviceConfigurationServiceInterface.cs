using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationServiceInterface
{
    public class NsPlaceholder__ { }
}
