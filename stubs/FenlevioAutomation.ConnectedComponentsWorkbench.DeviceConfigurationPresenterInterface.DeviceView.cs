using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView
{
    public class ConnectionPathViewModel
    {
        public string ConnectionPath { get; set; }
    }
}
