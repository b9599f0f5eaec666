// Stand-in for the device view models (FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView): the connection path the user picks.
using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView
{
    public class ConnectionPathViewModel
    {
        public string ConnectionPath { get; set; }
    }
}
