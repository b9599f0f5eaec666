// Stand-in for the Micro800 device view (SELDALOR.Micro800DeviceView): the WPF device window content and the connection path window.
using System;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView;

namespace SELDALOR.Micro800DeviceView
{
    // The device window content. Nothing is drawn: the calls only keep state in memory.
    public class DeviceView : System.Windows.Controls.UserControl
    {
        // The feature page currently shown; code sets it.
        public System.Windows.Forms.Control CurrentFeaturePageControl { get; set; }

        public bool IsConnectButtonFocused { get; private set; }

        public System.Windows.Forms.Control GetCurrentFeaturePageControl()
        {
            return this.CurrentFeaturePageControl;
        }

        public void ChangeConnectBtnFocus()
        {
            this.IsConnectButtonFocused = true;
        }

        // Redraws the device picture; there is nothing to redraw here.
        public void UpdateShowDeviceGraphics()
        {
        }
    }

    // Edits the connection path of its model. ShowModal shows nothing and leaves the model as it is.
    public class ConnectionPathWindow : System.Windows.Window
    {
        public ConnectionPathWindow(ConnectionPathViewModel model)
        {
            this.Model = model;
        }

        public ConnectionPathViewModel Model { get; }

        public void ShowModal()
        {
        }
    }
}
