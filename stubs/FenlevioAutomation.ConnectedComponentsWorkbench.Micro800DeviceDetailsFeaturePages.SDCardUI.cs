using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.SDCardUI
{
    public class BackupRestoreWindow
    {
        public void ShowDialog() { }
        public FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SDCard.BackupRestoreWindowViewModel DataContext { get; set; }
    }
}
