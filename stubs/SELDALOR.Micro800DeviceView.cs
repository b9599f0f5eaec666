using System;

namespace SELDALOR.Micro800DeviceView
{
    public class DeviceView
    {
        public void ChangeConnectBtnFocus() { }
        public System.Windows.Forms.Control GetCurrentFeaturePageControl() { return default; }
        public void UpdateShowDeviceGraphics() { }
        public event System.EventHandler<System.Windows.RoutedEventArgs> GotFocus;
    }
    public class ConnectionPathWindow
    {
        public ConnectionPathWindow(FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView.ConnectionPathViewModel gotoConfigPageModel) { }
        public void ShowModal() { }
    }
}
