using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SDCard
{
    public class BackupRestoreWindowViewModel
    {
        public void UpdateDataObjects() { }
    }
}
