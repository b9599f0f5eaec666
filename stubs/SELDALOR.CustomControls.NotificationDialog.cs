using System;

namespace SELDALOR.CustomControls.NotificationDialog
{
    public class NotificationBaseControl
    {
    }

    public class WinformNotificationManager
    {
        public WinformNotificationManager(System.Windows.Forms.TableLayoutPanel topLayout, System.Windows.Forms.Integration.ElementHost elementHost, SELDALOR.CustomControls.NotificationDialog.NotificationBaseControl notificationBaseControl1, System.Windows.Threading.Dispatcher currentDispatcher) { }
        public object/*?*/ PropDesc { get; set; } // DeviceDetailsCtrl.cs:87
        public object/*?*/ ShowUpCondition { get; set; }
    }
}
