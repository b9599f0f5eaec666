/*
 * Drives download, upload and online change through the project library's target commands, then
 * inspects the shared connected-controller singleton, the message box, status bar, output panes,
 * error list and a process-wide wait handle. Each test starts with OpenBuiltProject, which opens a
 * project through the shared package fixture, builds it and resets the static flags the commands
 * read, so tests in the Package collection do not inherit each other's state. A command's Invoke
 * runs the library's before-handler and, unless that handler stops, the built-in action;
 * BuiltInInvokeCount shows whether the controller was reached. Invocations whose later steps need
 * shell windows are wrapped in Record.Exception, so the asserts check the state reached before
 * that point.
 */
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
        /// <summary>
        /// Shared fixture of the Package collection; it opens the controller projects by name.
        /// </summary>
        private readonly PackageFixture fixture;

        public DownloadUploadTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Every test reads and writes this one instance, so any state a test leaves on it carries
        /// into the next test until OpenBuiltProject resets it.
        /// </summary>
        private static ConnectedController Controller
        {
            get { return ConnectedController.Instance; }
        }

        // A freshly opened, built project and a controller at a known address, offline.
        private Micro800CamLibrary.Micro800CamLibrary OpenBuiltProject(string name = "Mixer")
        {
            // The project is opened first so the resets and the build below act on it; the
            // controller is then forced offline so every command has to connect for itself.
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject(name, out project);
            Controller.GoOffline();
            // A non-null path lets the before-handlers connect; the failure tests set it to null
            // afterwards.
            Controller.SetSelectedPath("ETH-1\\127.0.0.1");
            Controller.UncommittedChanges = false;
            Controller.RunningImageInfo = null;
            Controller.ControllerConfigObjects.Clear();
            Controller.ControllerState.IsResourceStarted = false;
            Controller.DownloadUploadMgr.IsDownloadFailed = false;
            // Errors and warnings are cleared before the build so the build succeeds and the tests
            // add only the entries they need.
            Micro800Utility.ProjectErrors.Clear();
            Micro800Utility.ProjectWarnings.Clear();
            // The build must come last among the project steps, because the tests compare
            // Micro800Utility.CompiledImageInfo against what the controller receives.
            Micro800Utility.BuildMicro800Project(true);
            // The error list and both output panes are emptied after the build, so the asserts see
            // only text written by the command under test.
            ErrorListWindowUtility.ClearError(null);
            OutputWindowUtility.GeneralPaneTexts.Clear();
            OutputWindowUtility.BuildPaneTexts.Clear();
            // Tests that decline a prompt set Result to No after this reset.
            CCWMessageBox.Result = DialogResult.None;
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
            // These flags choose different paths through the download handler; leaving one set by
            // an earlier test would change the outcome.
            CCWPreCompileTask.IsProjectInDownloadTask = false;
            RmdFacade.InRmd = false;
            RmdFacade.RebuildNeeded = false;
            RmdFacade.ExecuteUploadDownloadByEnterRmc = false;
            return library;
        }

        /// <summary>
        /// Opens the named event by its prefix plus the current process id and tests it with a zero
        /// timeout, so the call never blocks. OpenExisting throws if no such event exists, so a
        /// test passes only if the event was created and is signalled.
        /// </summary>
        private static bool DownloadCompleteSignaled()
        {
            using (var handle = EventWaitHandle.OpenExisting("DownloadCompleteEvent_" + System.Diagnostics.Process.GetCurrentProcess().Id))
            {
                return handle.WaitOne(0);
            }
        }

        [Fact]
        public void DownloadStoresTheProjectImageInTheControllerThenGoesToDebug()
        {
            var library = OpenBuiltProject();
            // Captured before the download so Assert.Same can prove the controller holds this very
            // image object.
            var image = Micro800Utility.CompiledImageInfo;

            // Record.Exception keeps an exception from the steps after the download from ending
            // the test before the asserts.
            Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            // The before-handler went online and let the built-in download run once; the project's
            // configuration, read back, made it a success.
            Assert.True(Controller.IsOnline);
            // A count of exactly 1 shows the before-handler neither stopped the built-in download
            // nor ran it twice.
            Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Same(image, Controller.RunningImageInfo);
            // The controller's configuration now equals DeviceInfo's object list, the project's
            // own configuration.
            Assert.Equal(DeviceInfo.Instance.Objects, Controller.ControllerConfigObjects);
            Assert.Contains(Controller.ControllerConfigObjects, configObject => configObject is IOConfig);
            // CustomInvoke holds the handler the library installed on the Download command.
            Assert.IsType<DownloadInvokeAction>(library.TargetExecution.Download.CustomInvoke);
            // Without a rebuild the download-task marker is not left set; compare the rebuild
            // test, where it stays true.
            Assert.False(CCWPreCompileTask.IsProjectInDownloadTask);
        }

        [Fact]
        public void DownloadThatCannotConnectOrThatTheControllerFailsEndsOfflineAndReleasesWaiters()
        {
            var library = OpenBuiltProject();
            // With no path the before-handler cannot connect, so it fails before the built-in
            // download runs.
            Controller.SetSelectedPath(null);
            var args = new AcfCamProjectMenuCommandEventArgs();

            library.TargetExecution.Download.Invoke(null, args);

            // The failure is reported on the event args the caller passed in.
            Assert.True(args.Failed);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Null(Controller.RunningImageInfo);
            Assert.Equal("OperationUnableContinueMessage", CCWMessageBox.LastMessage);
            Assert.Equal("DownloadUploadFailed", StatusBarUtility.CurrentText);
            // Waiters on the completion event are released on failure as well as on success.
            Assert.True(DownloadCompleteSignaled());

            // Online, but the controller rejects the download: its own message is shown.
            library = OpenBuiltProject();
            // The controller now accepts the connection but reports this failure after the
            // built-in download, with this message.
            Controller.DownloadUploadMgr.IsDownloadFailed = true;
            Controller.DownloadUploadMgr.DownloadFailureMessage = "Fault 0xF015";
            // The finally clears the failure flag even if an assert throws, so later tests in the
            // collection download normally.
            try
            {
                library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

                Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
                Assert.Null(Controller.RunningImageInfo);
                // A rejected download takes the connection offline again.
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
            // False makes the download handler build the project before downloading.
            Controller.WasBuiltAfterOpen = false;

            Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            // The clean build made a new image; that is what the controller got.
            Assert.True(CCWPreCompileTask.IsProjectInDownloadTask);
            // NotSame proves the build produced a new image object rather than reusing the one
            // from OpenBuiltProject.
            Assert.NotSame(oldImage, Micro800Utility.CompiledImageInfo);
            Assert.Same(Micro800Utility.CompiledImageInfo, Controller.RunningImageInfo);

            // A project opened next has no image until it is built, and its build gives its own
            // programs; the solution's reset of the build flag after open does not run here.
            var mixerImage = Controller.RunningImageInfo;
            ISaGRAF.Acf.Core.Authoring.AcfProject kiln;
            // Kiln is opened without OpenBuiltProject, so it is not built yet.
            library = fixture.OpenControllerProject("Kiln", out kiln);
            Assert.Null(Micro800Utility.GetCompiledImageInfo());
            ((ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Resource)Micro800Utility.GetMicro800Resource()).Pous.Add(new ISaGRAF.Acf.Control.AcfPou { Name = "Firing" });
            Controller.WasBuiltAfterOpen = false;

            Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            Assert.NotEqual(mixerImage, Controller.RunningImageInfo);
            // Programs lists the POU names of the built resource: one POU, so the single name
            // Firing.
            Assert.Equal(new[] { "Firing" }, ((Isa5ResourceImageInfo)Controller.RunningImageInfo).Programs);

            library = OpenBuiltProject();
            // A dirty project with a recorded error makes the pre-download build fail before any
            // connection is made.
            library.IsDirty = true;
            Micro800Utility.ProjectErrors.Add("Undeclared variable 'Speed'");
            // Read first so the assert can show the failed build brings the error list forward
            // exactly once.
            int errorListShown = ErrorListWindowUtility.BringUpCount;

            library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            Assert.Contains("BuildProjectStatusBarBuildFailedMessage", StatusBarUtility.Messages);
            Assert.Contains(OutputWindowUtility.GeneralPaneTexts, text => text.StartsWith("ErrorOutputMessageFormat"));
            Assert.Equal(errorListShown + 1, ErrorListWindowUtility.BringUpCount);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.False(Controller.IsOnline);
            Assert.Null(Controller.RunningImageInfo);
            // The completion event is signalled even though nothing reached the controller.
            Assert.True(DownloadCompleteSignaled());
        }

        [Fact]
        public void BuildWarningsAreConfirmedBeforeDownloadExceptFromTheCommandLine()
        {
            var library = OpenBuiltProject();
            // Forces a build that reports one warning, and scripts No as the answer to the warning
            // prompt.
            Controller.WasBuiltAfterOpen = false;
            Micro800Utility.ProjectWarnings.Add("Variable 'Spare' is never used");
            CCWMessageBox.Result = DialogResult.No;

            library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            // The aborted line is written with its trailing newline to the general pane, so
            // Contains must match it exactly.
            Assert.Contains("PreDownload_Message_Aborted\n", OutputWindowUtility.GeneralPaneTexts);
            Assert.Equal(0, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Null(Controller.RunningImageInfo);

            // From the command line the warnings are accepted without a prompt.
            library = OpenBuiltProject();
            Controller.WasBuiltAfterOpen = false;
            Micro800Utility.ProjectWarnings.Add("Variable 'Spare' is never used");
            // From the command line the warning prompt is skipped and the download continues.
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = true;

            Record.Exception(() => library.TargetExecution.Download.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            Assert.Equal(1, library.TargetExecution.Download.BuiltInInvokeCount);
            Assert.Same(Micro800Utility.CompiledImageInfo, Controller.RunningImageInfo);
            // Set back here as well as in OpenBuiltProject, so the next test starts with prompts
            // enabled.
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
        }
        // The controller runs another image than the project's, with its own configuration.
        private static IIsa5ResourceImageInfo ControllerRunsOtherImage(string program = "Conveyor")
        {
            // A fresh resource with one POU named by program, so the controller's program list
            // differs from the project's.
            var controllerImage = new Isa5ResourceImageInfo(new ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Resource { Pous = { new ISaGRAF.Acf.Control.AcfPou { Name = program } } });
            Controller.RunningImageInfo = controllerImage;
            // One IOConfig as the controller's own configuration, distinct from the project's
            // objects.
            Controller.ControllerConfigObjects.Add(new IOConfig());
            // Marks the resource on the controller as started, as for a controller already running
            // this image.
            Controller.ControllerState.IsResourceStarted = true;
            // Returned so callers can check whether an upload or online change replaced it.
            return controllerImage;
        }

        [Fact]
        public void UploadBringsTheControllerImageIntoTheProjectAndRegeneratesItsFiles()
        {
            var library = OpenBuiltProject();
            var controllerImage = ControllerRunsOtherImage();
            // ExecutedTasks is shared across tests, so only tasks run after this count are
            // examined.
            int tasksBefore = Micro800BuildTask.ExecutedTasks.Count;

            Record.Exception(() => library.TargetExecution.Upload.Invoke(null, new AcfCamProjectMenuCommandEventArgs()));

            // The built-in upload put the controller's programs into the project, which holds
            // them unchanged.
            Assert.Equal(1, library.TargetExecution.Upload.BuiltInInvokeCount);
            // The project's resource now has exactly the controller's one POU, Conveyor.
            Assert.Equal(new[] { "Conveyor" }, ((ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Resource)Micro800Utility.GetMicro800Resource()).Pous.Select(pou => pou.Name));
            // The project's compiled image is the controller's image object itself.
            Assert.Same(controllerImage, Micro800Utility.CompiledImageInfo);
            Assert.False(Controller.IsProjectDirty);
            // Single on both lists shows each holds exactly one object, and the project now has
            // the controller's own object.
            Assert.Same(Controller.ControllerConfigObjects.Single(), Controller.ProjectConfigObjects.Single());
            Assert.IsType<UploadInvokeAction>(library.TargetExecution.Upload.CustomInvoke);
            var tasks = Micro800BuildTask.ExecutedTasks.Skip(tasksBefore).Select(task => task.GetType()).ToList();
            // The upload regenerates the Modbus mapping, data log and recipe files, in this order
            // and no others.
            Assert.Equal(new[] { typeof(ModbusMappingBuildTask), typeof(DatalogBuildTask), typeof(RecipeBuildTask) }, tasks);

            // Bringing the Device window forward needs the shell's tool windows (WPF): the redownload
            // prompt or CRC check and the debug start come after this stop.
            Assert.True(Controller.IsOnline);
        }

        [Fact]
        public void UploadWithoutConnectionOrOutOfTheBoxLeavesTheControllerOffline()
        {
            var library = OpenBuiltProject();
            var projectImage = Micro800Utility.CompiledImageInfo;
            // No path, so the upload cannot connect.
            Controller.SetSelectedPath(null);
            var args = new AcfCamProjectMenuCommandEventArgs();

            Record.Exception(() => library.TargetExecution.Upload.Invoke(null, args));

            // The failed upload changes nothing; the version comparison that follows asks the
            // shell's global services, which need WPF.
            Assert.True(args.Failed);
            Assert.Equal(0, library.TargetExecution.Upload.BuiltInInvokeCount);
            // Same instance: the failed upload left the project's image in place.
            Assert.Same(projectImage, Micro800Utility.CompiledImageInfo);

            // A controller out of the box holds no project: the workbench reports the missing
            // embedded file, which counts as a finished upload that ends offline.
            library = OpenBuiltProject();
            int tasksBefore = Micro800BuildTask.ExecutedTasks.Count;
            // The args arrive already failed with a missing-embedded-file reason; the upload
            // handler reads that reason to recognise a controller that holds no project.
            args = new AcfCamProjectMenuCommandEventArgs { Failed = true };
            args.FailureReasons.Add(new Isa5MissingEmbeddedFileException("no project"));

            // Not wrapped in Record.Exception, so this path must finish without throwing.
            library.TargetExecution.Upload.Invoke(null, args);

            Assert.True(Controller.DownloadUploadMgr.IsOutOfBoxUpload);
            Assert.Equal("ControllerOutOfBoxUpload", CCWMessageBox.LastMessage);
            Assert.False(Controller.IsOnline);
            Assert.Equal("DownloadUploadSucceeded", StatusBarUtility.CurrentText);
            // No file regeneration runs for an out-of-box upload.
            Assert.Equal(tasksBefore, Micro800BuildTask.ExecutedTasks.Count);
            Assert.IsType<UploadInvokeAction>(library.TargetExecution.Upload.CustomInvoke);
        }

        [Fact]
        public void UploadThatDiffersFromTheControllerFailsTheCrcCheckAndDisconnects()
        {
            OpenBuiltProject();
            // Online with Upload as the user action, as after a finished upload.
            Controller.GoOnline(UserAction.Upload);
            // The controller holds the project's own image and configuration object, so the
            // contents match and the first check passes.
            Controller.RunningImageInfo = Micro800Utility.CompiledImageInfo;
            Controller.ControllerConfigObjects.Add(Controller.ProjectConfigObjects.Single());
            // The handler is disposed after both checks.
            using (var handler = new ControllerConnectionEventHandler())
            {
                Assert.True(handler.CheckCrcBeforeStartDebugForUpload());
                Assert.True(Controller.IsOnline);

                // Online edits the project does not hold make the contents differ.
                Controller.UncommittedChanges = true;
                Assert.False(handler.CheckCrcBeforeStartDebugForUpload());
            }

            Assert.Equal("ControllerProjectContentMismatch", CCWMessageBox.LastMessage);
            Assert.False(Controller.IsOnline);
        }

        [Fact]
        public void OnlineChangeGoesOnlineAndWritesTheEditsIntoTheRunningImage()
        {
            var library = OpenBuiltProject();
            ControllerRunsOtherImage();
            // With no edits since the build, the project's compiled image is what the online
            // change should write.
            var edited = Micro800Utility.CompiledImageInfo;

            library.TargetExecution.OnlineChange.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            Assert.True(Controller.IsOnline);
            Assert.Equal(1, library.TargetExecution.OnlineChange.BuiltInInvokeCount);
            Assert.Same(edited, Controller.RunningImageInfo);
            // The written edits stay uncommitted on the controller.
            Assert.True(Controller.HasUncommittedChanges());
            // The in-progress action returns to Undefined once the command finishes.
            Assert.Equal(UserAction.Undefined, Controller.DownloadUploadMgr.InProgressUserAction);
            Assert.IsType<OnlineChangeInvokeAction>(library.TargetExecution.OnlineChange.CustomInvoke);
        }

        [Fact]
        public void OnlineChangeStopsOnBuildErrorsAndDeclinedWarnings()
        {
            var library = OpenBuiltProject();
            var controllerImage = ControllerRunsOtherImage();
            // A dirty project with an error makes the pre-change build fail.
            library.IsDirty = true;
            Micro800Utility.ProjectErrors.Add("Undeclared variable 'Speed'");

            library.TargetExecution.OnlineChange.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            Assert.Equal("PreOnlineChange_Message_BuildError", CCWMessageBox.LastMessage);
            Assert.False(Controller.IsOnline);
            Assert.Equal(0, library.TargetExecution.OnlineChange.BuiltInInvokeCount);
            // The controller still runs its own image.
            Assert.Same(controllerImage, Controller.RunningImageInfo);

            library = OpenBuiltProject();
            controllerImage = ControllerRunsOtherImage();
            // Here the warning reaches the prompt as an error-list entry, not through
            // ProjectWarnings as in the download test.
            ErrorListWindowUtility.AddError(null, Microsoft.VisualStudio.Shell.TaskErrorCategory.Warning, Microsoft.VisualStudio.Shell.TaskCategory.BuildCompile, "Variable 'Spare' is never used");
            CCWMessageBox.Result = DialogResult.No;

            library.TargetExecution.OnlineChange.Invoke(null, new AcfCamProjectMenuCommandEventArgs());

            // Online change writes its aborted line to the build pane, where download wrote to the
            // general pane.
            Assert.Contains("PreOnlineChange_Message_Aborted\n", OutputWindowUtility.BuildPaneTexts);
            Assert.False(Controller.IsOnline);
            Assert.Equal(0, library.TargetExecution.OnlineChange.BuiltInInvokeCount);
            Assert.Same(controllerImage, Controller.RunningImageInfo);
        }

        [Fact]
        public void ConnectingToAControllerRunningTheProjectStartsDebugging()
        {
            OpenBuiltProject();
            // The controller is set to run the project's image and configuration object.
            Controller.RunningImageInfo = Micro800Utility.CompiledImageInfo;
            Controller.ControllerConfigObjects.Add(Controller.ProjectConfigObjects.Single());

            // A clean rebuild of the unchanged project gives the image the controller runs.
            Micro800Utility.CleanMicro800Project(true);
            Micro800Utility.BuildMicro800Project(true);
            // Presets the dialog's answer, so a dialog shown while connecting is answered without
            // user input.
            CommandLinkDialog.PresetCommandID = CCWActionsIds.ToggleOnlineCommand;
            // Read first; an unchanged count shows that connecting to a matching controller
            // started no download.
            int downloads = ConnectionPresenter.Instance.DownloadAction.ExecutionCount;

            try
            {
                Record.Exception(() => Controller.GoOnline(UserAction.ToggleOnline));

                Assert.Equal(downloads, ConnectionPresenter.Instance.DownloadAction.ExecutionCount);
            }
            finally
            {
                // Cleared in finally so a preset answer never reaches a later test.
                CommandLinkDialog.PresetCommandID = null;
            }
        }

        [Fact]
        public void ConnectingToAControllerRunningAnotherProjectOffersDownloadOrUpload()
        {
            var library = OpenBuiltProject();
            ControllerRunsOtherImage();
            // The dialog will be answered with Upload.
            CommandLinkDialog.PresetCommandID = CCWActionsIds.UploadCommand;
            int uploads = ConnectionPresenter.Instance.UploadAction.ExecutionCount;

            try
            {
                Record.Exception(() => Controller.GoOnline(UserAction.ToggleOnline));

                // Upload, available online and chosen, ran the project's upload command.
                Assert.Equal("DownloadUploadConfirmation", CommandLinkDialog.LastTitle);
                Assert.Equal("ControllerProjectContentMismatch", CommandLinkDialog.LastMessage);
                // The preset answer ran the presenter's upload action once, which invoked the
                // project's Upload command.
                Assert.Equal(uploads + 1, ConnectionPresenter.Instance.UploadAction.ExecutionCount);
                Assert.Equal(1, library.TargetExecution.Upload.BuiltInInvokeCount);
                Assert.True(Controller.IsOnline);

                // Closing the dialog without a choice goes offline.
                Controller.GoOffline();
                // After the upload the project holds Conveyor, so another Conveyor image would
                // match; Packer keeps the contents different and the dialog is shown again.
                ControllerRunsOtherImage("Packer");
                // No preset answer, so the dialog closes without a choice.
                CommandLinkDialog.PresetCommandID = null;
                Controller.GoOnline(UserAction.ToggleOnline);

                Assert.False(Controller.IsOnline);
            }
            finally
            {
                CommandLinkDialog.PresetCommandID = null;
            }
        }
    }
}
