/*
 * Checks that the download, upload and online change query actions set a project menu command's
 * Enabled flag from the static RmdFacade.InRmd flag, and that the opened project's target
 * execution runs the package's invoke actions instead of the built-in operation. InRmd and the
 * ConnectedController singleton are shared by every test in the Package collection. The tests that
 * switch InRmd on reset it to false in a finally block, so later tests start outside Run Mode
 * Download.
 */
using ISaGRAF.Acf.VsxBase.Shell;
using SELDALOR.RunModeDownload;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The package's download, upload and online change queries: download and upload need the
    /// controller out of Run Mode Download, online change needs it in.
    /// </summary>
    [Collection("Package")]
    public class TargetExecutionTests
    {
        /// <summary>
        /// Shared across the Package collection; it opens the controller projects used by the later
        /// tests.
        /// </summary>
        private readonly PackageFixture fixture;

        public TargetExecutionTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        // The command starts in the other state, so the query must set it.
        private static void AssertQuery(bool expected, ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetCustomQuery action, System.EventArgs args)
        {
            var command = new AcfCamProjectMenuCommand { Enabled = !expected };
            action.Query(command, args);
            Assert.Equal(expected, command.Enabled);
        }

        [Fact]
        public void DownloadAndUploadAreEnabledOutsideRunModeDownloadOnly()
        {
            // InRmd is static, so it is set explicitly rather than relying on whatever an earlier
            // test left.
            RmdFacade.InRmd = false;
            AssertQuery(true, new DownloadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
            AssertQuery(true, new UploadQueryAction(), new AcfCamProjectMenuCommandEventArgs());

            // The finally block below puts the flag back to false even when an assertion fails.
            RmdFacade.InRmd = true;
            try
            {
                AssertQuery(false, new DownloadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
                AssertQuery(false, new UploadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
            }
            finally
            {
                RmdFacade.InRmd = false;
            }
        }

        [Fact]
        public void OnlineChangeNeedsRunModeDownload()
        {
            RmdFacade.InRmd = false;
            // Only the disabled case is checked here: the enabled case needs an online, debugging
            // controller, which the later test sets up.
            AssertQuery(false, new OnlineChangeQueryAction(), new AcfCamProjectMenuCommandEventArgs());
        }

        [Fact]
        public void QueryWithOtherArgumentsDisablesAndWithoutACommandThrows()
        {
            // Event args of another type leave the command disabled rather than throwing, while a
            // sender that is not a menu command raises ArgumentNullException.
            AssertQuery(false, new DownloadQueryAction(), System.EventArgs.Empty);
            Assert.Throws<System.ArgumentNullException>(() => new DownloadQueryAction().Query(new object(), new AcfCamProjectMenuCommandEventArgs()));
        }
        [Fact]
        public void OnlineChangeIsEnabledInRunModeDownloadWhileDebuggingOnline()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject("Filler", out project);
            var controller = SELDALOR.Micro800Controller.ConnectedController.Instance;
            controller.SetSelectedPath("ETH-1\\127.0.0.1");
            // The controller is put online for online change and into debugging, and InRmd is
            // turned on, which is the state in which the query is expected to enable the command.
            controller.GoOnline(SELDALOR.Micro800Controller.UserAction.OnlineChange);
            controller.Debugging = true;
            RmdFacade.InRmd = true;
            try
            {
                // The command is built with its default state, so only the query can make the
                // assertion pass.
                var command = new AcfCamProjectMenuCommand();
                library.TargetExecution.OnlineChange.Query(command, new AcfCamProjectMenuCommandEventArgs());
                Assert.True(command.Enabled);
            }
            finally
            {
                // Stopping the debugger needs the shell (WPF), so debugging is left without it.
                RmdFacade.InRmd = false;
                // The state is undone in reverse order, ending with the controller offline.
                controller.Debugging = false;
                controller.GoOffline();
            }
        }

        [Fact]
        public void InvokeActionsBlockTheBuiltInOperationWhileNoControllerTakesIt()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject("Filler", out project);
            var controller = SELDALOR.Micro800Controller.ConnectedController.Instance;
            // No controller is offline or selected, compilation is marked up to date and the error
            // list is cleared, so neither invoke has a controller to hand the operation to.
            controller.GoOffline();
            controller.SetSelectedPath(null);
            controller.IsCompilationUpToDate = true;
            FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.ErrorListWindowUtility.ClearError(null);

            library.TargetExecution.OnlineChange.Invoke(null, new AcfCamProjectMenuCommandEventArgs());
            library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            // A count of zero shows that the custom invoke actions took both calls without falling
            // back to the built-in operation.
            Assert.Equal(0, library.TargetExecution.OnlineChange.BuiltInInvokeCount);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.IsType<OnlineChangeInvokeAction>(library.TargetExecution.OnlineChange.CustomInvoke);
            Assert.IsType<DownloadInvokeAction>(library.TargetExecution.Download.CustomInvoke);
        }
    }
}
