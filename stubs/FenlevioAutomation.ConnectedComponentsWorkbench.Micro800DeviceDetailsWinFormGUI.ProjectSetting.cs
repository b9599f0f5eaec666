using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI.ProjectSetting
{
    public class NsPlaceholder__ { }
}
