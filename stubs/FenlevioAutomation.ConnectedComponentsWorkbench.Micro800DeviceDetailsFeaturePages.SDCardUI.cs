// Stand-in for the SD card backup/restore UI (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.SDCardUI): a WPF window that is never shown.
using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.SDCardUI
{
    // ShowDialog shows nothing: it counts the call and returns the preset DialogResultToReturn
    // (default null, as for a window closed without an answer).
    public class BackupRestoreWindow : System.Windows.Window
    {
        public static bool? DialogResultToReturn { get; set; }

        public int ShowDialogCount { get; private set; }

        public new bool? ShowDialog()
        {
            this.ShowDialogCount++;
            return DialogResultToReturn;
        }
    }
}
