// Stand-in for the SD card view models (FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SDCard): the backup/restore window's data.
using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SDCard
{
    public class BackupRestoreWindowViewModel
    {
        // How often the data objects were refreshed.
        public int UpdateCount { get; private set; }

        public void UpdateDataObjects()
        {
            this.UpdateCount++;
        }
    }
}
