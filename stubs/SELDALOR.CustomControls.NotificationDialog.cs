// Stand-in for the workbench's notification overlay (SELDALOR.CustomControls.NotificationDialog): a notice shown over a WinForms layout when a property value asks for it.
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using SELDALOR.UI.Framework;

namespace SELDALOR.CustomControls.NotificationDialog
{
    // The WPF notice content hosted in an ElementHost.
    public class NotificationBaseControl : System.Windows.Controls.UserControl
    {
    }

    // Watches the value of PropDesc; IsNotificationShown follows ShowUpCondition for each new
    // value. Nothing is drawn: the state is only kept in memory.
    public class WinformNotificationManager
    {
        private PropDesc propDesc;

        public WinformNotificationManager(TableLayoutPanel topLayout, ElementHost elementHost, NotificationBaseControl notificationControl, Dispatcher dispatcher)
        {
            this.TopLayout = topLayout;
            this.ElementHost = elementHost;
            this.NotificationControl = notificationControl;
            this.Dispatcher = dispatcher;
        }

        public TableLayoutPanel TopLayout { get; }

        public ElementHost ElementHost { get; }

        public NotificationBaseControl NotificationControl { get; }

        public Dispatcher Dispatcher { get; }

        public Func<IdentifiedValue, bool> ShowUpCondition { get; set; }

        public bool IsNotificationShown { get; private set; }

        public PropDesc PropDesc
        {
            get
            {
                return this.propDesc;
            }

            set
            {
                if (this.propDesc == value)
                {
                    return;
                }

                if (this.propDesc != null)
                {
                    this.propDesc.ValueChanged -= this.OnPropertyValueChanged;
                }

                this.propDesc = value;
                this.IsNotificationShown = false;
                if (this.propDesc != null)
                {
                    this.propDesc.ValueChanged += this.OnPropertyValueChanged;
                }
            }
        }

        private void OnPropertyValueChanged(object sender, ValueChangedEventArgs e)
        {
            this.IsNotificationShown = this.ShowUpCondition != null && e.NewValue != null && this.ShowUpCondition(e.NewValue);
        }
    }
}
