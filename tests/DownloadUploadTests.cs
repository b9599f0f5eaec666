using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using ISaGRAF.Acf.VsxBase.Shell;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.ISaGRAF5.Internal.Control;
using SELDALOR.CCWShellUtilities;
using SELDALOR.CustomControls;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload;
using SELDALOR.UI.Framework;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// Download, upload and online change of a controller project, raised through the project's
    /// target commands as the workbench does, with the controller stand-in on the other end.
    /// </summary>
    [Collection("Package")]
    public class DownloadUploadTests
    {
        private readonly PackageFixture fixture;

        public DownloadUploadTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ConnectedController Controller
        {
            get { return ConnectedController.Instance; }
        }

        // A freshly opened, built project and a controller at a known address, offline.
        private Micro800CamLibrary.Micro800CamLibrary OpenBuiltProject()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject("Mixer", out project);
            Controller.GoOffline();
            Controller.SetSelectedPath("AB_ETHIP-1\\192.168.1.10");
            Controller.IsProjectDirty = false;
            Controller.IsCompilationUpToDate = true;
            Controller.WasBuiltAfterOpen = true;
            Controller.UncommittedChanges = false;
            Controller.RunningImageInfo = null;
            Controller.ControllerConfigObjects.Clear();
            Controller.ControllerState.IsResourceStarted = false;
            Controller.DownloadUploadMgr.IsDownloadFailed = false;
            Controller.ProjectConfigObjects.Clear();
            Controller.ProjectConfigObjects.Add(new IOConfig());
            Micro800Utility.CompiledImageInfo = new Isa5ResourceImageInfo();
            Micro800Utility.ProjectErrors.Clear();
            Micro800Utility.ProjectWarnings.Clear();
            ErrorListWindowUtility.ClearError(null);
            OutputWindowUtility.GeneralPaneTexts.Clear();
            OutputWindowUtility.BuildPaneTexts.Clear();
            CCWMessageBox.Result = DialogResult.None;
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
            CCWPreCompileTask.IsProjectInDownloadTask = false;
            RmdFacade.InRmd = false;
            RmdFacade.RebuildNeeded = false;
            RmdFacade.ExecuteUploadDownloadByEnterRmc = false;
            return library;
        }

        private static bool DownloadCompleteSignaled()
        {
            using (var handle = EventWaitHandle.OpenExisting("DownloadCompleteEvent_" + System.Diagnostics.Process.GetCurrentProcess().Id))
            {
                return handle.WaitOne(0);
            }
        }

        // Without an initialized debug feature matrix (its ServiceProvider needs the shell, which
        // does not run here) starting debugging stops at the matrix.
        private static void AssertStoppedStartingDebug(Exception stop)
        {
            Assert.NotNull(stop);
            Assert.Contains("ExecuteDebug", stop.StackTrace);
            Assert.Contains("FeatureMatrix.get_LocalFeatureMatrix", stop.StackTrace);
        }

        [Fact]
        public void DownloadStoresTheProjectImageInTheControllerThenGoesToDebug()
        {
            var library = OpenBuiltProject();
            var image = Micro800Utility.CompiledImageInfo;

            var stop = Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            // The before-handler went online and let the built-in download run once.
            Assert.True(Controller.IsOnline);
            Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Same(image, Controller.RunningImageInfo);
            Assert.IsType<IOConfig>(Controller.ControllerConfigObjects.Single());
            Assert.IsType<DownloadInvokeAction>(library.TargetExecution.Download.CustomInvoke);
            Assert.False(CCWPreCompileTask.IsProjectInDownloadTask);
            AssertStoppedStartingDebug(stop);
            Assert.False(DownloadCompleteSignaled());
        }

        [Fact]
        public void DownloadThatCannotConnectOrThatTheControllerFailsEndsOfflineAndReleasesWaiters()
        {
            var library = OpenBuiltProject();
            Controller.SetSelectedPath(null);
            var args = new AcfCamProjectMenuCommandEventArgs();

            library.TargetExecution.Download.Invoke(null, args);

            Assert.True(args.Failed);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Null(Controller.RunningImageInfo);
            Assert.Equal("OperationUnableContinueMessage", CCWMessageBox.LastMessage);
            Assert.Equal("DownloadUploadFailed", StatusBarUtility.CurrentText);
            Assert.True(DownloadCompleteSignaled());

            // Online, but the controller rejects the download: its own message is shown.
            library = OpenBuiltProject();
            Controller.DownloadUploadMgr.IsDownloadFailed = true;
            Controller.DownloadUploadMgr.DownloadFailureMessage = "Fault 0xF015";
            try
            {
                library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

                Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
                Assert.Null(Controller.RunningImageInfo);
                Assert.False(Controller.IsOnline);
                Assert.Equal("Fault 0xF015", CCWMessageBox.LastMessage);
                Assert.Equal("DownloadUploadFailed", StatusBarUtility.CurrentText);
                Assert.True(DownloadCompleteSignaled());
            }
            finally
            {
                Controller.DownloadUploadMgr.IsDownloadFailed = false;
            }
        }

        [Fact]
        public void ProjectThatNeedsABuildIsRebuiltAndDownloadsOnlyWithoutErrors()
        {
            var library = OpenBuiltProject();
            var oldImage = Micro800Utility.CompiledImageInfo;
            Controller.WasBuiltAfterOpen = false;

            var stop = Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            // The clean build made a new image; that is what the controller got.
            AssertStoppedStartingDebug(stop);
            Assert.True(CCWPreCompileTask.IsProjectInDownloadTask);
            Assert.NotSame(oldImage, Micro800Utility.CompiledImageInfo);
            Assert.Same(Micro800Utility.CompiledImageInfo, Controller.RunningImageInfo);

            library = OpenBuiltProject();
            Controller.IsProjectDirty = true;
            Micro800Utility.ProjectErrors.Add("Undeclared variable 'Speed'");
            int errorListShown = ErrorListWindowUtility.BringUpCount;

            library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            Assert.Contains("BuildProjectStatusBarBuildFailedMessage", StatusBarUtility.Messages);
            Assert.Contains(OutputWindowUtility.GeneralPaneTexts, text => text.StartsWith("ErrorOutputMessageFormat"));
            Assert.Equal(errorListShown + 1, ErrorListWindowUtility.BringUpCount);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.False(Controller.IsOnline);
            Assert.Null(Controller.RunningImageInfo);
            Assert.True(DownloadCompleteSignaled());
        }

        [Fact]
        public void BuildWarningsAreConfirmedBeforeDownloadExceptFromTheCommandLine()
        {
            var library = OpenBuiltProject();
            Controller.WasBuiltAfterOpen = false;
            Micro800Utility.ProjectWarnings.Add("Variable 'Spare' is never used");
            CCWMessageBox.Result = DialogResult.No;

            library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            Assert.Contains("PreDownload_Message_Aborted\n", OutputWindowUtility.GeneralPaneTexts);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Null(Controller.RunningImageInfo);

            // From the command line the warnings are accepted without a prompt.
            library = OpenBuiltProject();
            Controller.WasBuiltAfterOpen = false;
            Micro800Utility.ProjectWarnings.Add("Variable 'Spare' is never used");
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = true;

            Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Same(Micro800Utility.CompiledImageInfo, Controller.RunningImageInfo);
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
        }
    }
}
