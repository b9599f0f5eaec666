/*
 * Shows a device configuration view: a toolbar above a split panel with an overview and a
 * properties control, plus a hidden WPF notification overlay kept centered over them. The
 * constructor subscribes to the shared device info's ConfigurationRefreshed event, and Dispose
 * unsubscribes. Each refresh renames the device tool window to the controller's user-defined name
 * on the UI thread. The notification manager gets its property from the connection presenter on
 * presenter updates and shows only the user actions the filter method accepts.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;

using SELDALOR.UI.Framework;

using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;

using SELDALOR.Micro800Controller;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI;
using System.Windows.Threading;
using SELDALOR.CustomControls.NotificationDialog;
using System.Windows.Forms.Integration;
using System.Drawing;

namespace SELDALOR.Vsx
{
    public class DeviceDetailsCtrl : CCWUserControl
    {
        private System.ComponentModel.IContainer components = null;
        private SplitContainer deviceConfigSpCn;
        private Micro800ConfigPropertiesCtrl devicePropsCtrl;
        private Micro800ConfigToolbar deviceCfgToolbar;
        private Micro800ConfigOverview deviceCfgOverview;
        private TableLayoutPanel topLayout;
        private ElementHost elementHost;
        private NotificationBaseControl notificationBaseControl1;

        public int DialogID { get; private set; }
        public Package Package { get; private set; }
        private ConnectionPresenter ConnectionPresenter { get { return GetPresenter<ConnectionPresenter>(); } }
        private WinformNotificationManager ActionNotificationManager { get; set; }
        #region Initialize Controls
        public DeviceDetailsCtrl()
        {
            InitializeComponent();
            // Removing first keeps one subscription even if this runs again, since removing an
            // absent handler does nothing.
            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed -= DeviceInfo_ConfigurationRefreshed;
            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed += DeviceInfo_ConfigurationRefreshed;

            // The overlay pops up only for values that UserActionNotificationShowUpCondition
            // accepts.
            ActionNotificationManager = new WinformNotificationManager(topLayout, elementHost, notificationBaseControl1, Dispatcher.CurrentDispatcher)
            {
                ShowUpCondition = UserActionNotificationShowUpCondition,
            };
        }

        #endregion

        #region Visual Studio Shell

        /// <summary>
        /// Only stores the values; nothing shown here reads them.
        /// </summary>
        public void SetModeVisualStudioShell(int setDialogID, Package setPackage)
        {
            DialogID = setDialogID;
            Package = setPackage;
        }
        #endregion Visual Studio Shell

        #region Presenters

        protected override IEnumerable<PresenterBase> GetPresenters()
        {
            List<PresenterBase> listOfPresenter = base.GetPresenters().ToList();
            // Appends the connection presenter's shared instance to the base presenters so
            // GetPresenter can find it.
            listOfPresenter.Add(ConnectionPresenter.Instance);
            return listOfPresenter;
        }

        #endregion

        #region Update UI Controls
        protected override void UpdatePresenterInfo()
        {
            base.UpdatePresenterInfo();

            // Skips binding while no connection presenter is available.
            if (ConnectionPresenter != null)
            {
                this.ActionNotificationManager.PropDesc = ConnectionPresenter.UserActionProp;
            }
        }

        private void DeviceInfo_ConfigurationRefreshed(object sender, EventArgs e)
        {
            // The event can come from a worker thread, so the work is posted to the UI thread and
            // this call returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(updateToolwindowParent));
                return;
            }

            updateToolwindowParent();
        }

        private void updateToolwindowParent()
        {
            // Passing false means no window is created, so a null result just leaves the caption
            // alone.
            var parentTW = CcwVsxPackage.Instance.FindToolWindow(typeof(DeviceWindow), 0, false);

            if (parentTW != null)
            {
                var tempName = ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue();
                // Empty names are ignored, and the caption is set only when it differs.
                if (!String.IsNullOrEmpty(tempName) &&
                    parentTW.Caption != tempName)
                {
                    parentTW.Caption = tempName;
                }
            }
        }
        #endregion

        #region Disposing Resources
        protected override void Dispose(Boolean disposing)
        {

            // Unsubscribes even when disposing is false, because the shared singleton outlives
            // this control and would otherwise keep calling into it.
            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed -= DeviceInfo_ConfigurationRefreshed;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }
        #endregion

        #region Utilities
        public void ChangeConnectBtnFocus()
        {
            // Forwards to the properties control, which owns the connect button.
            devicePropsCtrl.ChangeConnectBtnFocus();
        }
        #endregion

        #region Event Handlers

        private void topLayout_SizeChanged(object sender, EventArgs e)
        {
            // Centers the overlay, clamping to 0 when it is larger: a 737 px wide layout with a 76
            // px host gives left = (737 - 76) / 2 = 330.
            var left = topLayout.Size.Width >= elementHost.Size.Width ? (topLayout.Size.Width - elementHost.Size.Width) / 2 : 0;
            var top = topLayout.Size.Height >= elementHost.Size.Height ? (topLayout.Size.Height - elementHost.Size.Height) / 2 : 0;
            elementHost.Location = new Point(left, top);
        }

        // Check whether the current User Action Notification should be displayed.
        private bool UserActionNotificationShowUpCondition(IdentifiedValue value)
        {
            // Any value that is not a UserAction becomes Undefined. The overlay shows only if the
            // value is in the property's allowed range and is one of the four actions below.
            var currentValue = value.Value is UserAction ? (UserAction)value.Value : UserAction.Undefined;

            if (ConnectionPresenter.UserActionProp.RawValueRange.Contains(currentValue))
            {
                if (currentValue.Equals(UserAction.Reset) || currentValue.Equals(UserAction.ClearFault) || currentValue.Equals(UserAction.ClearFaultAndGoToRunMode) || currentValue.Equals(UserAction.GoToRunMode))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        private void ElementHost_SizeChanged(object sender, EventArgs e)
        {
            // The host auto-sizes to its content, so it is re-centered whenever it resizes.
            topLayout_SizeChanged(sender, e);
        }

        #region Component Designer generated code
        /// <summary>
        /// The elementHost is added before topLayout, which puts it at the top of the z-order so
        /// the overlay draws above the layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.deviceConfigSpCn = new SplitContainer();
            this.deviceCfgOverview = new Micro800ConfigOverview();
            this.devicePropsCtrl = new Micro800ConfigPropertiesCtrl();
            this.deviceCfgToolbar = new Micro800ConfigToolbar();
            this.topLayout = new TableLayoutPanel();
            this.elementHost = new ElementHost();
            this.notificationBaseControl1 = new NotificationBaseControl();
            ((ISupportInitialize)(this.deviceConfigSpCn)).BeginInit();
            this.deviceConfigSpCn.Panel1.SuspendLayout();
            this.deviceConfigSpCn.Panel2.SuspendLayout();
            this.deviceConfigSpCn.SuspendLayout();
            this.topLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // deviceConfigSpCn
            // 
            this.deviceConfigSpCn.Dock = DockStyle.Fill;
            this.deviceConfigSpCn.FixedPanel = FixedPanel.Panel1;
            this.deviceConfigSpCn.Location = new Point(3, 98);
            this.deviceConfigSpCn.Name = "deviceConfigSpCn";
            this.deviceConfigSpCn.Orientation = Orientation.Horizontal;
            this.deviceConfigSpCn.Panel1.Controls.Add(this.deviceCfgOverview);
            this.deviceConfigSpCn.Panel2.Controls.Add(this.devicePropsCtrl);
            this.deviceConfigSpCn.Size = new Size(731, 497);
            this.deviceConfigSpCn.SplitterDistance = 250;
            this.deviceConfigSpCn.TabIndex = 12;
            // 
            // deviceCfgOverview
            // 
            this.deviceCfgOverview.AutoScroll = true;
            this.deviceCfgOverview.BackColor = Color.Transparent;
            this.deviceCfgOverview.Dock = DockStyle.Fill;
            this.deviceCfgOverview.Location = new Point(0, 0);
            this.deviceCfgOverview.Name = "deviceCfgOverview";
            this.deviceCfgOverview.Size = new Size(731, 250);
            this.deviceCfgOverview.TabIndex = 0;
            // 
            // devicePropsCtrl
            // 
            this.devicePropsCtrl.AdvSettingsCtrl = null;
            this.devicePropsCtrl.BackColor = SystemColors.Control;
            this.devicePropsCtrl.Dock = DockStyle.Fill;
            this.devicePropsCtrl.FeaturePageCtrl = null;
            this.devicePropsCtrl.IsAdvSettingsOpen = true;
            this.devicePropsCtrl.Location = new Point(0, 0);
            this.devicePropsCtrl.Name = "devicePropsCtrl";
            this.devicePropsCtrl.Size = new Size(731, 243);
            this.devicePropsCtrl.TabIndex = 0;
            // 
            // deviceCfgToolbar
            // 
            this.deviceCfgToolbar.AutoScroll = true;
            this.deviceCfgToolbar.BackColor = Color.Transparent;
            this.deviceCfgToolbar.ControllerUserName = "Controller123";
            this.deviceCfgToolbar.Dock = DockStyle.Fill;
            this.deviceCfgToolbar.Location = new Point(0, 0);
            this.deviceCfgToolbar.Margin = new Padding(0);
            this.deviceCfgToolbar.Name = "deviceCfgToolbar";
            this.deviceCfgToolbar.ProductFamilyName = "Micro830";
            this.deviceCfgToolbar.Size = new Size(737, 95);
            this.deviceCfgToolbar.TabIndex = 0;
            // 
            // topLayout
            // 
            this.topLayout.ColumnCount = 1;
            this.topLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.topLayout.Controls.Add(this.deviceCfgToolbar, 0, 0);
            this.topLayout.Controls.Add(this.deviceConfigSpCn, 0, 1);
            this.topLayout.Dock = DockStyle.Fill;
            this.topLayout.Location = new Point(0, 0);
            this.topLayout.Name = "topLayout";
            this.topLayout.RowCount = 2;
            this.topLayout.RowStyles.Add(new RowStyle());
            this.topLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.topLayout.Size = new Size(737, 598);
            this.topLayout.TabIndex = 1;
            this.topLayout.SizeChanged += new EventHandler(this.topLayout_SizeChanged);
            // 
            // elementHost
            // 
            this.elementHost.AutoSize = true;
            this.elementHost.Location = new Point(188, 78);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new Size(76, 64);
            this.elementHost.TabIndex = 1;
            this.elementHost.Text = "elementHost1";
            this.elementHost.Visible = false;
            this.elementHost.Child = this.notificationBaseControl1;
            this.elementHost.SizeChanged += new EventHandler(this.ElementHost_SizeChanged);
            // 
            // DeviceDetailsCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.elementHost);
            this.Controls.Add(this.topLayout);
            this.Name = "DeviceDetailsCtrl";
            this.Size = new Size(737, 598);
            this.deviceConfigSpCn.Panel1.ResumeLayout(false);
            this.deviceConfigSpCn.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.deviceConfigSpCn)).EndInit();
            this.deviceConfigSpCn.ResumeLayout(false);
            this.topLayout.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
