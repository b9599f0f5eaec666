// Stand-in for the Micro800 device details WinForms controls (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI): plain UserControls whose members hold what is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI
{
    // Base of the device detail controls: a derived control lists its presenters in GetPresenters
    // and refreshes from them in UpdatePresenterInfo (called when the control loads).
    public class CCWUserControl : UserControl
    {
        protected virtual IEnumerable<PresenterBase> GetPresenters()
        {
            return new List<PresenterBase>();
        }

        protected T GetPresenter<T>() where T : PresenterBase
        {
            return this.GetPresenters().OfType<T>().FirstOrDefault();
        }

        protected virtual void UpdatePresenterInfo()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.UpdatePresenterInfo();
        }
    }

    public class Micro800ConfigOverview : UserControl
    {
    }

    public class Micro800ConfigPropertiesCtrl : UserControl
    {
        public bool IsAdvSettingsOpen { get; set; }

        public Control AdvSettingsCtrl { get; set; }

        public Control FeaturePageCtrl { get; set; }

        public bool IsConnectButtonFocused { get; private set; }

        public void ChangeConnectBtnFocus()
        {
            this.IsConnectButtonFocused = true;
        }
    }

    public class Micro800ConfigToolbar : UserControl
    {
        public string ControllerUserName { get; set; }

        public string ProductFamilyName { get; set; }
    }
}
