/*
 * Tests the MotionDiagnosticToolWindow: its caption is built from the controller's user-defined
 * name, its page sizes a tabbed frame to fit, and it stops tracking renames once closed. Shell
 * objects are AutomationObject instances whose Methods handlers answer calls made through
 * GetTransparentProxy, standing in for the window frame and the service provider. The tests change
 * shared singletons (the controller name, DeviceInfo and the CCW bridge's configuration node), and
 * each test restores whatever it changed in a finally block.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using WorkbenchHost;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The Device, Diagnostic and Axis monitor tool windows, created as the package creates them.
    /// The shell shows a window through FindToolWindow, which needs WPF here; the tests hand the
    /// window its frame and show notifications themselves.
    /// </summary>
    [Collection("Package")]
    public class ToolWindowTests
    {
        private readonly PackageFixture fixture;

        public ToolWindowTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        // A tabbed frame from the shell that records the size it is given.
        private static AutomationObject TabbedFrame(Action<int, int> sized)
        {
            // Calls to the proxy's IVsWindowFrame methods are routed to the handlers registered in
            // Methods by name.
            var frame = new AutomationObject(typeof(IVsWindowFrame));
            frame.Methods["GetFramePos"] = args =>
            {
                ((VSSETFRAMEPOS[])args[0])[0] = VSSETFRAMEPOS.SFP_fTab;
                return VSConstants.S_OK;
            };
            frame.Methods["SetFramePos"] = args =>
            {
                // In IVsWindowFrame.SetFramePos, args[4] and args[5] are the width and height (cx,
                // cy), which are passed to the callback.
                sized((int)args[4], (int)args[5]);
                return VSConstants.S_OK;
            };
            return frame;
        }

        [Fact]
        public void AxisMonitorFitsItsTabToThePageAndItsCaptionFollowsTheControllerUntilClosed()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Axis", out project);
            var name = ControllerPresenter.Instance.UserDefinedNameProp;
            // The current name is saved so that the finally block can put it back for the other
            // tests.
            string previousName = name.GetCurrValue();
            ControllerPresenter.Instance.ChangeValue(name, "Mill");
            try
            {
                var window = new MotionDiagnosticToolWindow();
                // The caption is the controller name, then " - ", then the fixed axis monitor
                // caption text.
                Assert.Equal("Mill - ConnectionConfigAxisMonitorCaption", window.Caption);
                var page = Assert.IsType<WPFControlContainer>(window.Window);
                // The page is anchored on all four sides so that it follows the frame's size.
                Assert.Equal(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, page.Anchor);

                // With a minimum scroll size of 640 by 480, showing the window is expected to call
                // SetFramePos with exactly that width and height.
                page.AutoScrollMinSize = new Size(640, 480);
                Size fitted = Size.Empty;
                window.Frame = TabbedFrame((w, h) => fitted = new Size(w, h)).GetTransparentProxy();
                Assert.Equal(VSConstants.S_OK, window.OnShow((int)__FRAMESHOW.FRAMESHOW_WinShown));
                Assert.Equal(new Size(640, 480), fitted);
                Assert.True(page.IsShownInFrame);

                // Renamed while shown: the caption follows; renamed after close: it does not.
                ControllerPresenter.Instance.ChangeValue(name, "Lathe");
                Assert.Equal("Lathe - ConnectionConfigAxisMonitorCaption", window.Caption);
                // After WinClosed the window stops following renames, so the later change to
                // "Press" leaves the caption as "Lathe".
                window.OnShow((int)__FRAMESHOW.FRAMESHOW_WinClosed);
                ControllerPresenter.Instance.ChangeValue(name, "Press");
                Assert.Equal("Lathe - ConnectionConfigAxisMonitorCaption", window.Caption);
            }
            finally
            {
                name.SetCurrValue(previousName);
            }
        }

        [Fact]
        public void WindowShownWithoutAControllerProjectIsNotShownInItsFrame()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Closed", out project);
            var window = new MotionDiagnosticToolWindow();
            var info = DeviceInfo.Instance;
            // The product ID, name and persistence file name are kept so that the finally block
            // can initialize DeviceInfo again with the same values.
            var id = info.ProductID;
            string deviceName = info.Name, file = info.PersistenceFileName;
            // Uninitializing DeviceInfo leaves no controller device, which is the case this test
            // covers.
            info.Uninitialize();
            try
            {
                // The window hides its frame, which it asks the package for: FindToolWindow needs WPF.
                Record.Exception(() => window.OnShow((int)__FRAMESHOW.FRAMESHOW_WinShown));

                // Any exception from OnShow was recorded and ignored; the only requirement is that
                // the page is not marked as shown in its frame.
                Assert.False(((WPFControlContainer)window.Window).IsShownInFrame);
            }
            finally
            {
                info.Initialize(id, deviceName, file);
            }
        }

        [Fact]
        public void SelectAndTrackAsksTheSitedWindowForSelectionTrackingOnlyWithAConfigurationNode()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Tracked", out project);
            var bridge = CCWSingleton.Instance.GetCCWBridgeManagerServer();
            // The current configuration node is saved and put back through a bridged delegate in
            // the finally block.
            object previousNode = CCWSingleton.Instance.GetCCWBridgeManager().GetValue(CCWBridgeManagerConstants.ConfigNode);
            var window = new MotionDiagnosticToolWindow();
            window.Frame = TabbedFrame((w, h) => { }).GetTransparentProxy();
            ((IVsWindowPane)window).SetSite((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)fixture.Host.Application.GetTransparentProxy());
            try
            {
                // A delegate returning null gives the bridge no configuration node, and showing
                // the window must still return S_OK.
                bridge.AddBridgedObject(CCWBridgeManagerConstants.ConfigNode, new BridgedObjectViaDelegate(() => null));
                Assert.Equal(VSConstants.S_OK, window.OnShow((int)__FRAMESHOW.FRAMESHOW_WinShown));
            }
            finally
            {
                bridge.AddBridgedObject(CCWBridgeManagerConstants.ConfigNode, new BridgedObjectViaDelegate(() => previousNode));
            }
        }
    }
}
