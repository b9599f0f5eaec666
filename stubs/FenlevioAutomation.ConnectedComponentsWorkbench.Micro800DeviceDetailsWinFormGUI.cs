using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI
{
    public class CCWUserControl
    {
        protected virtual void Dispose(bool disposing) { }
        protected virtual System.Collections.Generic.IEnumerable<FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.PresenterBase> GetPresenters() { return default; }
        protected virtual void UpdatePresenterInfo() { }
    }

    public class Micro800ConfigOverview
    {
        public bool AutoScroll { get; set; }
        public System.Drawing.Color BackColor { get; set; }
        public System.Windows.Forms.DockStyle Dock { get; set; }
        public System.Drawing.Point Location { get; set; }
        public string Name { get; set; }
        public System.Drawing.Size Size { get; set; }
        public int TabIndex { get; set; }
    }

    public class Micro800ConfigPropertiesCtrl
    {
        public void ChangeConnectBtnFocus() { }
        public System.Drawing.Color BackColor { get; set; }
        public System.Windows.Forms.DockStyle Dock { get; set; }
        public bool IsAdvSettingsOpen { get; set; }
        public System.Drawing.Point Location { get; set; }
        public string Name { get; set; }
        public System.Drawing.Size Size { get; set; }
        public int TabIndex { get; set; }
        public object/*?*/ AdvSettingsCtrl { get; set; } // DeviceDetailsCtrl.cs:232
        public object/*?*/ FeaturePageCtrl { get; set; } // DeviceDetailsCtrl.cs:235
    }

    public class Micro800ConfigToolbar
    {
        public bool AutoScroll { get; set; }
        public System.Drawing.Color BackColor { get; set; }
        public string ControllerUserName { get; set; }
        public System.Windows.Forms.DockStyle Dock { get; set; }
        public System.Drawing.Point Location { get; set; }
        public System.Windows.Forms.Padding Margin { get; set; }
        public string Name { get; set; }
        public string ProductFamilyName { get; set; }
        public System.Drawing.Size Size { get; set; }
        public int TabIndex { get; set; }
    }
}
