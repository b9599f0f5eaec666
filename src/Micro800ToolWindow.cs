/*
 * Visual Studio tool windows for Micro800 controllers. The motion diagnostic window hosts a
 * control built by MotionPageCreator and keeps its caption equal to the controller's user-defined
 * name. The base class pushes the project configuration node into the shell's selection tracking.
 * The frame notifies the derived window through IVsWindowFrameNotify3. On show it resizes,
 * subscribes to presenter name changes and selects the node; on close it unsubscribes, so the
 * handler is attached only while the window is shown.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SELDALOR.Micro800.Globalization;
using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.MotionUI;
using SELDALOR.UI.Framework;
using ISaGRAF.Acf.Core.Authoring;

namespace SELDALOR.Vsx
{
    public class Micro800ToolWindow : ToolWindowPane
    {
        public Micro800ToolWindow(IServiceProvider provider)
            : base(provider)
        {
        }

        /// <summary>
        /// Makes the configuration node the current selection for the shell. It does nothing when
        /// the bridge manager holds no AcfTreeNode or the tracking service is unavailable.
        /// </summary>
        protected void SelectAndTrack()
        {
            AcfTreeNode projectNode = CCWSingleton.Instance.GetCCWBridgeManager().GetValue(CCWBridgeManagerConstants.ConfigNode) as AcfTreeNode;
            if (projectNode == null)
            {
                return;
            }
            IVsTrackSelectionEx trackSelection = GetService(typeof(ITrackSelection)) as IVsTrackSelectionEx;
            if (trackSelection == null)
            {
                return;
            }
            ToolWindowTrack.SelectAndTrack(trackSelection, projectNode);
        }
    }

    /// <summary>
    /// The Guid identifies this tool window type to the shell.
    /// </summary>
    [Guid("DB82F83B-F598-4d51-AEEA-BB534E8686BB")]
    public class MotionDiagnosticToolWindow : Micro800ToolWindow, IVsWindowFrameNotify3
    {
        /// <summary>
        /// Created once in the constructor and handed to the shell through Window. The frame
        /// callbacks refresh it and report visibility to it.
        /// </summary>
        private readonly WPFControlContainer control;

        public MotionDiagnosticToolWindow()
            : base(null)
        {
            Caption = ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue() + " - " + PresentationAndUIRes.ConnectionConfigAxisMonitorCaption;
            // Resource ID and index select the window's icon from the package's bitmap strip.
            BitmapResourceID = 401;
            BitmapIndex = 0;

            MotionPageCreator pageCreator = new MotionPageCreator();
            control = pageCreator.GetMotionStatusControl();
            // Anchored on all four sides so the control stretches with the frame.
            control.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        }

        public override IWin32Window Window
        {
            get
            {
                return control;
            }
        }

        public int OnClose(ref uint pgrfSaveOptions)
        {
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnMove(int x, int y, int w, int h)
        {
            // repaint the MotionDiagnosticToolWindow
            this.control.Refresh();
            return VSConstants.S_OK;
        }

        public int OnShow(int fShow)
        {
            // For an uninitialized device the helper returns true, and the method then reports
            // S_FALSE and skips every step below.
            if (Utility.CleanToolWindowForUninitializedDevice<MotionDiagnosticToolWindow>(fShow))
            {
                return VSConstants.S_FALSE;
            }
            bool newShowValue = fShow != 0;
            this.control.VisibilityChanged(newShowValue);

            // Any nonzero fShow counts as visible, so the resize runs for every show state, not
            // only WinShown.
            if (newShowValue == true)
            {
                this.ResizeToFit();
            }

            var presenter = ControllerPresenter.Instance;
            if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinShown)
            {
                // Removing the handler before adding it keeps a single subscription when the
                // window is shown repeatedly without closing.
                presenter.ValueChanged -= Presenter_ValueChanged;
                presenter.ValueChanged += Presenter_ValueChanged;
                SelectAndTrack();
            }
            else if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinClosed)
            {
                // Unsubscribing on close stops the shared presenter's event from keeping a
                // reference to this window.
                presenter.ValueChanged -= Presenter_ValueChanged;
            }
            return VSConstants.S_OK;
        }

        public int OnSize(int x, int y, int w, int h)
        {
            // repaint the MotionDiagnosticToolWindow
            this.control.Refresh();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Resizes only a tabbed frame (SFP_fTab), setting it to the control's AutoScrollMinSize so
        /// the content fits. Other frame positions are left unchanged, and a failing HRESULT
        /// throws.
        /// </summary>
        public void ResizeToFit()
        {
            var windowFrame = (IVsWindowFrame)Frame;
            int x, y, cx, cy;

            var pos = new VSSETFRAMEPOS[1];
            Guid unused;
            ErrorHandler.ThrowOnFailure((windowFrame.GetFramePos(pos, out unused, out x, out y, out cx, out cy)));

            if (pos[0] == VSSETFRAMEPOS.SFP_fTab) 
                ErrorHandler.ThrowOnFailure(windowFrame.SetFramePos(VSSETFRAMEPOS.SFP_fSize, ref unused, 0, 0, control.AutoScrollMinSize.Width, control.AutoScrollMinSize.Height));
        }

        private void Presenter_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Ignores changes this window started and changes to any property other than the
            // user-defined name. It then rebuilds the caption the same way the constructor does.
            if (e.Initiator != this && e.NewValue.PropDesc == ControllerPresenter.Instance.UserDefinedNameProp)
            {
                this.Caption = e.NewValue.Value + " - " + PresentationAndUIRes.ConnectionConfigAxisMonitorCaption;
            }
        }
    }
}
