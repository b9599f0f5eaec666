/*
 * Hosts a diagnose control in a Visual Studio tool window and keeps the window's caption and
 * position in step with the shell's frame notifications. The constructor gets the control from a
 * DiagnosePageCreatorFactory. OnShow reports visibility changes to the factory, refreshes the
 * caption and subscribes to or unsubscribes from ControllerPresenter value changes. The caption
 * combines the controller's user-defined name with the factory's feature caption through a
 * resource format string. When the frame is shown, or stops being dockable, it is centred using
 * the control's container size.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using System.Runtime.Versioning;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using TorvaZa = FenlevioAutomation;

namespace SELDALOR.Vsx
{
    [Guid("7B6A0CAF-5DD6-4449-AE6D-254F60964770")]
    public sealed class DiagnosticToolWindow : Micro800ToolWindow, IVsWindowFrameNotify3
    {
        readonly DiagnosePageCreatorFactory pageCreatorFactory;
        readonly DiagnoseControlContainer control;

        public DiagnosticToolWindow()
            : base(null)
        {
            BitmapResourceID = 402;
            BitmapIndex = 0;

            pageCreatorFactory = new DiagnosePageCreatorFactory();
            control = pageCreatorFactory.GetDiagnoseControl();
            Content = control;

            // The caption is built after the factory and control exist, so the feature part comes
            // from the factory instead of the empty fallback used when the factory is null.
            Caption = GetWindowCaption();
        }

        public int OnClose(ref uint pgrfSaveOptions)
        {
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            // Only a change to the non-dockable state moves the frame. The incoming w and h are
            // replaced by the container's size before centring.
            if (fDockable == 0)
            {
                if (control == null)
                {
                    return VSConstants.S_OK;
                }
                w = (int)control.GetContainerWidth();
                h = (int)control.GetContainerHeight();
                TorvaZa.ConnectedComponentsWorkbench.Utilities.Utility.CentralizeFrame(this, w, h);
            }
            return VSConstants.S_OK;
        }

        public int OnMove(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnShow(int fShow)
        {
            // An uninitialized device makes the helper clean up the window, and S_FALSE is
            // returned instead of S_OK.
            if (Utility.CleanToolWindowForUninitializedDevice<DiagnosticToolWindow>(fShow))
            {
                return VSConstants.S_FALSE;
            }

            // The content counts as visible unless the frame is hidden or its tab is deactivated.
            // For example, FRAMESHOW_WinShown gives true and FRAMESHOW_TabDeactivated gives false.
            bool visibility = fShow != (int)__FRAMESHOW.FRAMESHOW_WinHidden && fShow != (int)__FRAMESHOW.FRAMESHOW_TabDeactivated;
            pageCreatorFactory.ChangedVisibility(visibility);
            Caption = GetWindowCaption();

            switch (fShow)
            {
                case (int)__FRAMESHOW.FRAMESHOW_WinShown:
                    // The handler is removed before it is added, so repeated WinShown
                    // notifications leave exactly one subscription on the presenter singleton.
                    ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
                    ControllerPresenter.Instance.ValueChanged += Presenter_ValueChanged;
                    SelectAndTrack();
                    if (control != null)
                    {
                        int w = (int)control.GetContainerWidth();
                        int h = (int)control.GetContainerHeight();
                        TorvaZa.ConnectedComponentsWorkbench.Utilities.Utility.CentralizeFrame(this, w, h);
                    }
                    break;
                case (int)__FRAMESHOW.FRAMESHOW_WinClosed:
                    // Closing detaches the handler so the presenter singleton no longer calls into
                    // this window.
                    ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
                    break;
            }
            return VSConstants.S_OK;
        }

        public int OnSize(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public string GetCatalogName()
        {
            return ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue();
        }

        void Presenter_ValueChanged(object sender, SELDALOR.UI.Framework.ValueChangedEventArgs e)
        {
            // Changes raised by this window itself, and changes to any property other than the
            // user-defined name, are ignored.
            if (e.Initiator == this) return;
            if (e.NewValue.PropDesc != ControllerPresenter.Instance.UserDefinedNameProp) return;
            // The caption uses the name carried by the event rather than reading the presenter
            // again.
            Caption = GetWindowCaption(e.NewValue.Value.ToString());
        }

        /// <summary>
        /// A null catalogName means the current user-defined name is read from the presenter. The
        /// feature part stays empty when there is no factory.
        /// </summary>
        private string GetWindowCaption(string catalogName = null)
        {
            if (catalogName == null)
            {
                catalogName = GetCatalogName();
            }
            string featureName = string.Empty;
            if (pageCreatorFactory != null)
            {
                featureName = pageCreatorFactory.GetToolWindowFeatureCaption();
            }
            return
                string.Format(
                    SELDALOR.Micro800.Globalization.ShellAndIFRes.DiagnoseToolWindowTitleFormat
                    , catalogName, featureName);
        }
    }
}
