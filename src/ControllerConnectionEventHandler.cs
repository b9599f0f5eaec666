/*
 * Coordinates the download, upload and online-change operations of the Micro800 project's target
 * execution service with the workbench's own controller workflow. The three Initialize methods
 * install custom invoke and query actions and subscribe Before/After handlers, and the
 * UnInitialize methods remove them again. Each Before handler prepares the workbench (status bar,
 * output windows, builds, warning prompts), starts the matching operation on the
 * ConnectedController singleton, and clears CustomInvoke only when the controller is online with
 * that same action in progress. Each After handler finishes the operation on the controller,
 * installs a fresh custom invoke action for the next run, and then decides whether to start
 * debugging, go offline or report failure. A named, process-specific manual-reset event is reset
 * at the start of each download and set again whenever download handling ends, so a waiter can
 * tell when the download has finished.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using SELDALOR.CCWShellUtilities;
using SELDALOR.ControlInfoCollector;
using SELDALOR.Logger;
using SELDALOR.Micro800.Globalization;
using SELDALOR.Micro800Controller;
using SELDALOR.ShellExtensions;
using SELDALOR.UI.Framework;
using RA.UDC.Utilities.Message;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.VsxBase.Shell;
using ISaGRAF.CCW.ClientBase.ControllerInfoProvider;
using ISaGRAF.CCW.UI.Framework.TargetInfoProvider;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.ISaGRAF5.DeviceManagement.Internal;
using ISaGRAF.Workbench.Aam.CCW;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SELDALOR.RunModeDownload;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using System.Windows.Forms;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// Holds no controller state of its own apart from the download-complete event; all connection,
    /// build and download state is read from singletons such as ConnectedController, RmdFacade and
    /// DteCommandLineFlags.
    /// </summary>
    public class ControllerConnectionEventHandler : IDisposable
    {
        /// <summary>
        /// One logger for the whole class, keyed by the declaring type found through reflection.
        /// </summary>
        private static readonly CCWLogger Logger = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Named manual-reset event, created unsignaled; it stays signaled until the next
        /// HandleBeforeDownload resets it, so a late waiter still sees a finished download.
        /// </summary>
        private readonly EventWaitHandle downloadCompleteEventWaitHandle;
        /// <summary>
        /// Set once Dispose(bool) has run, so repeated Dispose calls do nothing.
        /// </summary>
        private bool disposed;

        public ControllerConnectionEventHandler()
        {
            // The name includes the current process id, so each workbench process gets its own
            // event and separate processes do not signal each other's waits.
            string downloadEventName = "DownloadCompleteEvent_" + Process.GetCurrentProcess().Id;
            this.downloadCompleteEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, downloadEventName);
        }

        #region Methods

        /// <summary>
        /// Does nothing if the project does not expose IIsa5TargetExecution; otherwise replaces any
        /// earlier custom actions with new instances.
        /// </summary>
        public void InitializeDownloadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                targetExecution.Download.CustomInvoke = new DownloadInvokeAction();

                targetExecution.Download.CustomQuery = new DownloadQueryAction();
                // Removing before adding keeps exactly one subscription when this is called more
                // than once, because delegates to the same instance method compare equal.
                targetExecution.Download.BeforeInvoke -= new EventHandler(this.HandleBeforeDownload);
                targetExecution.Download.BeforeInvoke += new EventHandler(this.HandleBeforeDownload);
                targetExecution.Download.AfterInvoke -= new EventHandler(this.HandleAfterDownload);
                targetExecution.Download.AfterInvoke += new EventHandler(this.HandleAfterDownload);
            }
        }

        /// <summary>
        /// Same pattern as InitializeDownloadEvents, applied to the upload operation.
        /// </summary>
        public void InitializeUploadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                targetExecution.Upload.CustomInvoke = new UploadInvokeAction();
                targetExecution.Upload.CustomQuery = new UploadQueryAction();
                targetExecution.Upload.BeforeInvoke -= new EventHandler(this.HandleBeforeUpload);
                targetExecution.Upload.BeforeInvoke += new EventHandler(this.HandleBeforeUpload);
                targetExecution.Upload.AfterInvoke -= new EventHandler(this.HandleAfterUpload);
                targetExecution.Upload.AfterInvoke += new EventHandler(this.HandleAfterUpload);
            }
        }

        /// <summary>
        /// Same pattern as InitializeDownloadEvents, applied to the online-change operation.
        /// </summary>
        public void InitializeOnlineChangeEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                targetExecution.OnlineChange.CustomInvoke = new OnlineChangeInvokeAction();
                targetExecution.OnlineChange.CustomQuery = new OnlineChangeQueryAction();
                targetExecution.OnlineChange.BeforeInvoke -= new EventHandler(this.HandleBeforeOnlineChange);
                targetExecution.OnlineChange.BeforeInvoke += new EventHandler(this.HandleBeforeOnlineChange);
                targetExecution.OnlineChange.AfterInvoke -= new EventHandler(this.HandleAfterOnlineChange);
                targetExecution.OnlineChange.AfterInvoke += new EventHandler(this.HandleAfterOnlineChange);
            }
        }

        /// <summary>
        /// Reverses InitializeDownloadEvents; removing a handler that was never added is harmless,
        /// so this can run before any initialization.
        /// </summary>
        public void UnInitializeDownloadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                // Both custom actions are set to null rather than removed, so the service no
                // longer holds the objects created at initialization.
                targetExecution.Download.CustomInvoke = null;
                targetExecution.Download.CustomQuery = null;
                targetExecution.Download.BeforeInvoke -= new EventHandler(this.HandleBeforeDownload);
                targetExecution.Download.AfterInvoke -= new EventHandler(this.HandleAfterDownload);
            }
        }

        public void UnInitializeUploadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                targetExecution.Upload.CustomInvoke = null;
                targetExecution.Upload.CustomQuery = null;
                targetExecution.Upload.BeforeInvoke -= new EventHandler(this.HandleBeforeUpload);
                targetExecution.Upload.AfterInvoke -= new EventHandler(this.HandleAfterUpload);
            }
        }

        public void UnInitializeOnlineChangeEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution targetExecution = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;

            if (targetExecution != null)
            {
                targetExecution.OnlineChange.CustomInvoke = null;
                targetExecution.OnlineChange.CustomQuery = null;
                targetExecution.OnlineChange.BeforeInvoke -= new EventHandler(this.HandleBeforeOnlineChange);
                targetExecution.OnlineChange.AfterInvoke -= new EventHandler(this.HandleAfterOnlineChange);
            }
        }

        #region Handle Download Events

        /// <summary>
        /// Entry point for a download; it rebuilds the project when needed and then hands the build
        /// outcome to the overload below, which makes the go/no-go decision.
        /// </summary>
        private void HandleBeforeDownload(object sender, EventArgs e)
        {
            StatusBarUtility.ClearStatusBar();
            if (this.downloadCompleteEventWaitHandle != null)
            {
                // Reset first so that waiters block for this download and not a previous one;
                // every exit path of the download handling sets it again.
                this.downloadCompleteEventWaitHandle.Reset();
            }
            ErrorListWindowUtility.ClearError(CCWBridgeManager.Instance.ErrorListProvider);

            // Null when the event arguments are of another type; the download path only
            // dereferences it when the controller fails to go online.
            AcfCamProjectMenuCommandEventArgs acfCam = e as AcfCamProjectMenuCommandEventArgs;

            Utility.ShowMicro800DeviceWindow();

            // Defaults mean "no build happened here": the overload then checks build errors itself
            // and treats the build result as successful.
            bool needBuildMicro800Prj = true;
            bool micro800PrjBuildResult = true;
            // For example, a dirty project makes IsProjectNeedBuild true, so the project is
            // cleaned and rebuilt, and the result comes from CCWPostCompileTask rather than from a
            // second error check.
            if (IsProjectNeedBuild())
            {
                // The static download flag is set before the clean and build that follow, so those
                // steps run with it already true.
                CommitIsProjectInDownloadBridgeObj();
                Micro800Utility.CleanMicro800Project(true);
                StatusBarUtility.OutputToStatusBar(PresentationAndUIRes.BuildProjectStatusBarBuildStartedMessage);
                Micro800Utility.BuildMicro800Project(true);
                // Marks that a build has just been done, so the overload relies on the build
                // result instead of re-checking errors.
                needBuildMicro800Prj = false;
                micro800PrjBuildResult = CCWPostCompileTask.IsMicro800PrjSuccessful;
                StatusBarUtility.OutputToStatusBar(micro800PrjBuildResult? PresentationAndUIRes.BuildProjectStatusBarBuildSuccessedMessage : PresentationAndUIRes.BuildProjectStatusBarBuildFailedMessage);
            }

            this.HandleBeforeDownload(needBuildMicro800Prj, micro800PrjBuildResult, acfCam);
        }

        /// <summary>
        /// Stops the download when compilation is stale, when no build ran here and errors exist,
        /// or when the build just run failed; in each of those cases it disconnects, reports the
        /// build error and signals the completion event.
        /// </summary>
        private void HandleBeforeDownload(bool needBuildMicro800Prj, bool micro800PrjBuildResult, AcfCamProjectMenuCommandEventArgs args)
        {
            if (!ConnectedController.Instance.IsCompilationUpToDate
                || (needBuildMicro800Prj && this.HasBuildErrors())
                || (!micro800PrjBuildResult))
            {
                DisconnectIfConnected();

                this.OutputUnsuccessfulDownloadMessage(PresentationAndUIRes.PreDownload_Message_BuildError);
                ErrorListWindowUtility.BringUpErrorListWindow(true, true);

                // Signaled here because no After handler will follow this aborted download, and a
                // waiter would otherwise block.
                this.downloadCompleteEventWaitHandle.Set();
                return;
            }

            // Asks about build warnings and, if accepted, starts the controller download; a
            // failure recorded on the arguments also ends the wait.
            this.ReadyToDownloadDeviceConfig(args);
            if (null != args && args.Failed)
            {
                this.downloadCompleteEventWaitHandle.Set();
            }
        }

        /// <summary>
        /// Runs after the target execution service finishes a download; it completes the controller
        /// workflow, reinstalls the custom invoke action, and then either starts debugging or
        /// reports the failure.
        /// </summary>
        private void HandleAfterDownload(object sender, EventArgs e)
        {
            Logger.Debug("SELDALOR.Vsx: Download After Execution: entering callback");
            CCWModuleKeeper.Instance.OnAfterDownload();

            Logger.Debug("SELDALOR.Vsx: Download After Execution: resuming workflow");
            ConnectedController.Instance.FinishDownload();

            // A missing target execution service is treated as an error here, unlike
            // ProceedDownloadIsaGrafConfig, which only logs it.
            IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (targetExecution == null)
            {
                throw new ArgumentNullException();
            }

            // A fresh action replaces the null that ProceedDownloadIsaGrafConfig may have set, so
            // the next download starts from the initialized state.
            targetExecution.Download.CustomInvoke = new DownloadInvokeAction();

            Logger.DebugFormat("SELDALOR.Vsx: Download After Execution: returning");

            // Read before IsDownloadSuccess so that both branches use the flag as it stood when
            // the download ended.
            bool isExecutedByEnterRmc = RmdFacade.GetRmdStatusQuerier().IsExecuteUploadDownloadByEnterRmc();

            // IsDownloadSuccess uploads system status from the controller before deciding, so this
            // call also talks to the device.
            if (this.IsDownloadSuccess())
            {
                // The project changed while the download was running, so the controller no longer
                // matches it; debugging is not started and the connection is dropped.
                if (ConnectedController.Instance.IsProjectDirty)
                {
                    // Dialogs are shown only in interactive sessions; command-line runs get no
                    // message box.
                    if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
                    {
                        CCWMessageBox.Show(PresentationAndUIRes.ProjectModifiedDuringDownloadMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Disconnect to prevent making the controller dirty due to a possible redownload
                    // after starting debug mode
                    DisconnectIfConnected();
                }
                else
                {
                    // A download started by entering run-mode change only clears that flag and
                    // does not start debugging; otherwise debugging starts and the connection
                    // drops if debugging cannot start.
                    if (isExecutedByEnterRmc)
                    {
                        RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
                    }
                    else
                    {
                        this.ExecuteDebug(true);
                    }

                    this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.DownloadAction);
                }
            }
            else
            {
                // Workround for RmdInHardProgramMode in APD: RmdInHardProgramModeIssueBugInApd001, which will trigger
                // a real download to controller, so call Reset to clear IsExecuteDownlodingByEnterRmc flag.
                if (DownloadedSuccessByRmcInHardProgramMode(isExecutedByEnterRmc))
                {
                    RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
                }

                // Uses the manager's own failure message when it recorded a failure, and a generic
                // "unable to continue" message otherwise.
                if (ConnectedController.Instance.DownloadUploadMgr.IsDownloadFailed)
                {
                    if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
                    {
                        CCWMessageBox.ShowWarning(ConnectedController.Instance.DownloadUploadMgr.DownloadFailureMessage, PresentationAndUIRes.ConnectedComponentsCaption);
                    }
                }
                else
                {
                    if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
                    {
                        CCWMessageBox.Show(
                            string.Format(ControllerStatusRes.OperationUnableContinueMessage,
                            ControllerStatusRes.DownloadUploadManagerUserActionNameDownloadCaption,
                            ControllerStatusRes.DownloadISaGRAFErrorMessage),
                            PresentationAndUIRes.ConnectedComponentsCaption,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }

                // Every failed download ends offline, whatever the reason.
                ConnectedController.Instance.GoOffline();
                this.WriteDownloadUploadResultToStatusBar(false, PresentationAndUIRes.DownloadAction);
            }
            OutputWindowUtility.ActivateGeneralOutputPane();
            OutputWindowUtility.BringUpOutputWindow();

            // The command-line flag applies to one download only; it is cleared here so later
            // interactive operations show their dialogs again.
            DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
            // Signals the end of a download that reached the After stage, on both the success and
            // the failure paths.
            this.downloadCompleteEventWaitHandle.Set();
        }
        #endregion Handle Download Events

        #region Handle Upload Events

        /// <summary>
        /// Starts the controller upload and leaves CustomInvoke cleared only when the controller is
        /// online with Upload in progress.
        /// </summary>
        private void HandleBeforeUpload(object sender, EventArgs e)
        {
            StatusBarUtility.ClearStatusBar();
            AcfCamProjectMenuCommandEventArgs acfCam = e as AcfCamProjectMenuCommandEventArgs;

            Utility.ShowMicro800DeviceWindow();

            Logger.DebugFormat("SELDALOR.Vsx: Upload Before Execution: entering callback");
            OutputWindowUtility.BringUpOutputWindow();
            CCWModuleKeeper.Instance.OnBeforeUpload();
            ConnectedController.Instance.Upload();

            // An offline controller after Upload() means the upload could not start; the failure
            // is recorded on the arguments, which must be of the expected type or an exception is
            // thrown.
            if (!ConnectedController.Instance.IsOnline)
            {
                if (acfCam == null)
                {
                    throw new ArgumentNullException();
                }

                acfCam.Failed = true;
            }
            else
            {
                IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
                // The online check repeats the one above; the branch depends on the in-progress
                // action being Upload.
                if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.Upload)
                {
                    if (targetExecution == null)
                    {
                        throw new ArgumentNullException();
                    }

                    // Cleared here and reinstalled by HandleAfterUpload, so this state lasts only
                    // for the current upload.
                    targetExecution.Upload.CustomInvoke = null;
                }
                else
                {
                    Logger.Debug("SELDALOR.Vsx: Upload Before Execution: Cancelling the ISaGRAF upload.");
                }
                Logger.DebugFormat("SELDALOR.Vsx: Upload Before Execution: returning");
            }
        }

        /// <summary>
        /// Completes an upload, regenerates derived files, and then chooses between redownload,
        /// debugging and going offline based on the controller's firmware revision and on whether
        /// the projects match.
        /// </summary>
        private void HandleAfterUpload(object sender, EventArgs e)
        {
            Logger.Debug("SELDALOR.Vsx: Upload After Execution: entering callback");
            CCWModuleKeeper.Instance.OnAfterUpload();

            Logger.Debug("SELDALOR.Vsx: Upload After Execution: resuming workflow");

            AcfCamProjectMenuCommandEventArgs acfCam = e as AcfCamProjectMenuCommandEventArgs;
            bool uploadFailed = false;
            bool isDiscoverOperation = false;
            bool isOutofBoxUpload = false;

            if (acfCam != null)
            {
                // Starts from the failure state reported by the service; a missing embedded file
                // is then reclassified below.
                uploadFailed = acfCam.Failed;

                // Only the first failure reason is checked; when it is a missing embedded file the
                // upload counts as an out-of-box upload, not a failure.
                if (acfCam.Failed
                    && acfCam.FailureReasons.FirstOrDefault() is Isa5MissingEmbeddedFileException)
                {
                    uploadFailed = false;
                    ConnectedController.Instance.DownloadUploadMgr.SetOutOfBoxUpload();
                    isOutofBoxUpload = true;
                }

                if (acfCam.InValue != null)
                {
                    // Case-insensitive, so "discover" or "DISCOVER" also mark a discover
                    // operation.
                    isDiscoverOperation = acfCam.InValue.ToString().Equals("Discover", StringComparison.OrdinalIgnoreCase);
                }
            }

            // Unlike the other After handlers, a missing service is only logged here and the
            // upload workflow continues.
            IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (targetExecution != null)
            {
                targetExecution.Upload.CustomInvoke = new UploadInvokeAction();
            }
            else
            {
                Logger.Debug("SELDALOR.Vsx: Target Execution is null");
            }

            // Must run after the failure state is final, because the out-of-box reclassification
            // above changes the value passed in.
            ConnectedController.Instance.FinishUpload(uploadFailed, isDiscoverOperation);

            // Out-of-box uploads warn, go offline and report success, then return before the
            // output window is brought up at the end of this method.
            if (isOutofBoxUpload)
            {
                CCWMessageBox.ShowWarning(ControllerStatusRes.ControllerOutOfBoxUpload, PresentationAndUIRes.ConnectedComponentsCaption);
                ConnectedController.Instance.GoOffline();
                this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                return;
            }
            else
            {
                // Start Generate Micro820ModbusMapping file
                Micro800BuildTask modbusMappingBuildTask = new ModbusMappingBuildTask();
                // The three build tasks run in a fixed order after each upload that is not
                // out-of-box, including failed ones.
                modbusMappingBuildTask.Execute();

                // Start Generate Micro820Datalog file
                Micro800BuildTask datalogBuildTask = new DatalogBuildTask();
                datalogBuildTask.Execute();

                // Start Generate Micro800Recipe file
                Micro800BuildTask recipeBuildTask = new RecipeBuildTask();
                recipeBuildTask.Execute();

                Logger.Debug("SELDALOR.Vsx: Upload After Execution: returning");

                // If it is version mismatched project, show error message.
                ICcwControllerInfo offlineProjectInfo;
                ICcwControllerInfo uploadedProjectInfo;

                // The revision comparison runs only after a failed upload, and the error names the
                // offline and the uploaded major target revisions.
                if (uploadFailed && this.IsOfflineProjectVersionMismatchWithUploadedProject(out offlineProjectInfo, out uploadedProjectInfo))
                {
                    CCWMessageBox.ShowError(
                        string.Format(
                            ControllerStatusRes.UploadProjectVersionDifferentError,
                            offlineProjectInfo.MajorTargetRevision,
                            uploadedProjectInfo.MajorTargetRevision),
                        ControllerStatusRes.UploadProjectVersionDifferentError_Caption);
                }

                IVsWindowFrame frame = Utility.GetToolWindow<DeviceWindow>(CcwVsxPackage.Instance, false);
                if (frame != null)
                {
                    int pfShown;
                    // A non-zero pfShown means the device window is already on screen; Show is
                    // then called to bring it forward, and a hidden window stays hidden.
                    frame.IsOnScreen(out pfShown);
                    if (pfShown != 0)
                    {
                        frame.Show();
                    }
                }

                // Nothing below runs if the controller is already offline, so no upload result
                // reaches the status bar in that case.
                if (ConnectedController.Instance.IsOnline)
                {
                    if (uploadFailed)
                    {
                        ConnectedController.Instance.GoOffline();
                        this.WriteDownloadUploadResultToStatusBar(false, PresentationAndUIRes.UploadAction);
                    }
                    else if (ConnectedController.Instance.ProductID.Revision.MajorRev < 7)
                    {
                        if (!ConnectedController.Instance.IsRevisionMatchWithController() || !ConnectedController.Instance.IsContentMatchWithController())
                        {
                            // On acceptance the project is cleaned without the download flag and
                            // downloaded again; declining goes offline but still reports the
                            // upload as succeeded.
                            if (this.IsUserAcceptRedownloadAfterUpload())
                            {
                                FeatureMatrixProxy.RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
                                Micro800Utility.CleanMicro800Project(false);
                                Micro800Utility.ExecuteDownload();
                            }
                            else
                            {
                                ConnectedController.Instance.GoOffline();
                                this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                            }
                        }
                        else
                        {
                            // Even when revision and content match, a pending rebuild means the
                            // controller project differs from the local one, so the user is warned
                            // and disconnected instead of debugging.
                            if (RmdFacade.IsRebuildNeededIsaGraf())
                            {
                                CCWMessageBox.ShowWarning(PresentationAndUIRes.ControllerProjectContentMismatch, PresentationAndUIRes.ConnectedComponentsCaption);
                                DisconnectIfConnected();
                            }
                            else
                            {
                                this.ExecuteDebug(true);
                            }
                            this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                        }
                    }
                    else
                    {
                        // The run-mode-change flag is cleared before the CRC check but the value
                        // read first still decides whether debugging starts.
                        bool isExecutedByEnterRmc = RmdFacade.GetRmdStatusQuerier().IsExecuteUploadDownloadByEnterRmc();
                        if (isExecutedByEnterRmc)
                        {
                            RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
                        }

                        // CheckCrcBeforeStartDebugForUpload runs first, so a mismatch warning and
                        // disconnect happen even for uploads started by run-mode change.
                        if (this.CheckCrcBeforeStartDebugForUpload() && !isExecutedByEnterRmc)
                        {
                            this.ExecuteDebug(true);
                        }
                        this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                    }
                }
            }
            OutputWindowUtility.ActivateGeneralOutputPane();
            OutputWindowUtility.BringUpOutputWindow();
        }

        #endregion Handle Upload Events

        #region Handle OnlineChange
        /// <summary>
        /// Prepares an online change: rebuilds if the project is stale or dirty, confirms warnings,
        /// makes sure the controller is online, and then starts the change on the controller.
        /// </summary>
        private void HandleBeforeOnlineChange(object sender, EventArgs e)
        {
            Logger.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: entering callback");
            StatusBarUtility.ClearStatusBar();
            OutputWindowUtility.BringUpOutputWindow();

            if (!ConnectedController.Instance.IsCompilationUpToDate || ConnectedController.Instance.IsProjectDirty)
            {
                // After the build, compilation must be up to date; a dirty flag alone does not
                // block the change once the build has run.
                Micro800Utility.BuildMicro800Project(true);

                if (!ConnectedController.Instance.IsCompilationUpToDate)
                {
                    // Reuses the download error output, so the message goes to the general pane
                    // and, when interactive, a dialog.
                    this.OutputUnsuccessfulDownloadMessage(PresentationAndUIRes.PreOnlineChange_Message_BuildError);
                    ErrorListWindowUtility.BringUpErrorListWindow(true, true);

                    return;
                }
            }

            if (!this.IsUserAcceptBuildWarnings())
            {
                OutputWindowUtility.WriteToBuildOutputPane(PresentationAndUIRes.PreOnlineChange_Message_Aborted + "\n");
                return;
            }

            // Connects only when offline, so an existing connection is reused for the change.
            if (!ConnectedController.Instance.IsOnline)
            {
                ConnectedController.Instance.GoOnline(UserAction.OnlineChange);
            }

            ConnectedController.Instance.StartOnlineChange();

            IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            // Same rule as for download and upload: CustomInvoke is cleared only when the
            // controller is online with OnlineChange in progress.
            if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.OnlineChange)
            {
                if (targetExecution == null)
                {
                    throw new ArgumentNullException();
                }

                targetExecution.OnlineChange.CustomInvoke = null;
            }
            else
            {
                Logger.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: cancelling online change");
            }

            Logger.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: returning");
        }

        /// <summary>
        /// Finishes the online change on the controller and reinstalls the custom invoke action for
        /// the next change; it throws if the target execution service is missing.
        /// </summary>
        private void HandleAfterOnlineChange(object sender, EventArgs e)
        {
            Logger.Debug("SELDALOR.Vsx: OnlineChange After Execution: entering callback");
            Logger.Debug("SELDALOR.Vsx: OnlineChange After Execution: resuming workflow");

            ConnectedController.Instance.FinishOnlineChange();

            IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (targetExecution == null)
            {
                throw new ArgumentNullException();
            }
            targetExecution.OnlineChange.CustomInvoke = new OnlineChangeInvokeAction();
            Logger.Debug("SELDALOR.Vsx: HandleAfterOnlineChange: returning");
        }
        #endregion // Handle OnlineChange

        #region Download

        /// <summary>
        /// True if any one of the five conditions holds; HasBuildErrors is evaluated last and only
        /// when the cheaper flags are all false.
        /// </summary>
        private bool IsProjectNeedBuild()
        {
            if (ConnectedController.Instance.IsProjectDirty
                || !ConnectedController.Instance.IsCompilationUpToDate
                || !ConnectedController.Instance.WasBuiltAfterOpen
                || RmdFacade.IsRebuildNeededIsaGraf()
                || this.HasBuildErrors())
            {
                return true;
            }
            return false;
        }

        private bool HasBuildErrors()
        {
            // An invalid device configuration counts as a build error even when the error list is
            // empty.
            return !this.IsDeviceConfigValid() || ErrorListWindowUtility.GetBuildErrorNumber() > 0;
        }

        private bool IsDeviceConfigValid()
        {
            // Validates with this handler as the caller and the second argument set to true.
            return CCWPostCompileTask.ValidateConfiguration(this, true);
        }

        /// <summary>
        /// Static flag on the pre-compile task; only the download path in this class sets it.
        /// </summary>
        private static void CommitIsProjectInDownloadBridgeObj()
        {
            CCWPreCompileTask.IsProjectInDownloadTask = true;
        }

        /// <summary>
        /// The toggle runs only when a connection presenter exists and the controller is online, so
        /// from that state it moves the controller away from online; otherwise nothing happens.
        /// </summary>
        private static void DisconnectIfConnected()
        {
            if (ConnectionPresenter.Instance != null && ConnectedController.Instance.IsOnline)
            {
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        /// <summary>
        /// Declining the build warnings aborts the download with a message and disconnect, and
        /// leaves the arguments unchanged.
        /// </summary>
        private void ReadyToDownloadDeviceConfig(AcfCamProjectMenuCommandEventArgs args)
        {
            if (!this.IsUserAcceptBuildWarnings())
            {
                OutputWindowUtility.WriteToGeneralOutputPane(PresentationAndUIRes.PreDownload_Message_Aborted + "\n");
                DisconnectIfConnected();
                return;
            }

            DownloadDeviceConfig(args);
        }

        /// <summary>
        /// With no warnings it returns true without asking; in command-line runs the answer
        /// defaults to Yes, so warnings never block a batch download or online change.
        /// </summary>
        private bool IsUserAcceptBuildWarnings()
        {
            if (ErrorListWindowUtility.GetBuildWarningNumber() == 0)
            {
                return true;
            }

            DialogResult answer = DialogResult.Yes;
            if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
            {
                answer = CCWMessageBox.Show(
                          GeneralUtilitesRes.GeneralUtilitiesBuildWarningMsg,
                          PresentationAndUIRes.ConnectedComponentsCaption,
                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }
            return answer == DialogResult.Yes;
        }

        /// <summary>
        /// Starts the controller download; if the controller is not online afterwards the arguments
        /// are marked failed, otherwise CustomInvoke is cleared when the download is actually in
        /// progress.
        /// </summary>
        private void DownloadDeviceConfig(AcfCamProjectMenuCommandEventArgs args)
        {
            Logger.DebugFormat("SELDALOR.Vsx: Download Before Execution: entering callback");
            OutputWindowUtility.BringUpOutputWindow();
            CCWModuleKeeper.Instance.OnBeforeDownload();
            ConnectedController.Instance.Download();

            if (!ConnectedController.Instance.IsOnline)
            {
                // Assumes non-null arguments, which holds when the event came with
                // AcfCamProjectMenuCommandEventArgs.
                args.Failed = true;
            }
            else
            {
                if (this.CanIsaGrafConfigDownload())
                {
                    this.ProceedDownloadIsaGrafConfig();
                }
                else
                {
                    Logger.Debug("SELDALOR.Vsx: Download Before Execution: Cancelling the ISaGRAF download.");
                }
                Logger.DebugFormat("SELDALOR.Vsx: Download Before Execution: returning");
            }
         }

        /// <summary>
        /// Both conditions must be true: online and with Download as the in-progress action.
        /// </summary>
        private bool CanIsaGrafConfigDownload()
        {
            bool isDownloading = ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.Download;
            return ConnectedController.Instance.IsOnline & isDownloading;
        }

        /// <summary>
        /// Clears the custom download invoke for the current download; HandleAfterDownload installs
        /// a new one afterwards.
        /// </summary>
        private void ProceedDownloadIsaGrafConfig()
        {
            IIsa5TargetExecution targetExecution = Micro800Utility.GetMicro800CamProject().GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (targetExecution == null)
            {
                // Logs and returns instead of throwing, so a missing service leaves the custom
                // invoke in place.
                Logger.ErrorFormat("Can not get Target Execution in function: ProceedDownloadIsaGrafConfig()");
                return;
            }
            targetExecution.Download.CustomInvoke = null;
        }

        /// <summary>
        /// Shared by download and online change; the output pane always gets the formatted message,
        /// and the dialog appears only in interactive sessions.
        /// </summary>
        private void OutputUnsuccessfulDownloadMessage(string message)
        {
            OutputWindowUtility.WriteToGeneralOutputPane((string.Format(PresentationAndUIRes.ErrorOutputMessageFormat, message) + "\n"));

            // SCBDWO-1374 Error Dialog was not appearing in a batch Re-Build + Download
            if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
            {
                CCWMessageBox.Show(message, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion Download

        /// <summary>
        /// Starts debugging only when the controller allows it; with disconnectIfFailed true, any
        /// case where debugging did not start, including EnableDebug false, ends in a disconnect.
        /// </summary>
        public void ExecuteDebug(bool disconnectIfFailed)
        {
            bool isDebugging = false;

            Utility.ShowMicro800DeviceWindow();

            if (ConnectedController.Instance.EnableDebug)
            {
                // Access constraints on the debug feature matrix are removed before debugging
                // starts.
                FeatureMatrixProxy.LocalFeatureMatrixForDebug.RemoveAccessConstraints();
                Utility.StartDebugging();
                // The result is read back after starting rather than assumed, so a debugger that
                // did not start is detected.
                isDebugging = Utility.IsDebugging();
            }

            if (isDebugging)
            {
                OutputWindowUtility.ActivateGeneralOutputPane();
            }

            if (!isDebugging & disconnectIfFailed)
            {
                DisconnectIfConnected();
            }
        }

        /// <summary>
        /// The same format string serves download and upload; the action text fills its
        /// placeholder.
        /// </summary>
        private void WriteDownloadUploadResultToStatusBar(bool operationSucceeded, string action)
        {
            string message = String.Format(operationSucceeded ? PresentationAndUIRes.DownloadUploadSucceeded : PresentationAndUIRes.DownloadUploadFailed, action);
            StatusBarUtility.OutputToStatusBar(message);
        }

        /// <summary>
        /// True only for a run-mode-change download that left the controller offline while its
        /// resource is running.
        /// </summary>
        private bool DownloadedSuccessByRmcInHardProgramMode(bool isExecutedByEnterRmc)
        {
            return isExecutedByEnterRmc && !ConnectedController.Instance.IsOnline && ConnectedController.Instance.ControllerState.IsResourceStarted;
        }

        // It is ok for controller FW version >= 7
        public bool CheckCrcBeforeStartDebugForUpload()
        {
            // Any one of four conditions blocks debugging: a revision or content mismatch,
            // uncommitted changes, or a pending rebuild.
            if (!ConnectedController.Instance.IsRevisionMatchWithController() || !ConnectedController.Instance.IsContentMatchWithController() ||
                ConnectedController.Instance.HasUncommittedChanges() || RmdFacade.IsRebuildNeededIsaGraf())
            {
                CCWMessageBox.ShowWarning(PresentationAndUIRes.ControllerProjectContentMismatch, PresentationAndUIRes.ConnectedComponentsCaption);
                DisconnectIfConnected();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides success by querying the controller after the download, not from the download
        /// call itself; a missing controller counts as failure.
        /// </summary>
        private bool IsDownloadSuccess()
        {
            ConnectedController controller = ConnectedController.Instance;
            if (controller == null)
            {
                return false;
            }

            // Need to upload isystem config to get fault code and check bridge comms
            controller.UploadSystemStatus();

            // A non-default connection status short-circuits the remaining checks and uses the
            // comms-configuration download result alone.
            if (controller.GetConnectionStatus() != default(ConnectionStatus))
            {
                return controller.DownloadCommsConfigurationSuccess;
            }

            // The IO configuration must upload as an IOConfig object; any other result, including
            // null, counts as failure.
            if (!(controller.UploadCipObject(SuperTDBConstants.GUID_IOConfig, false) is IOConfig))
            {
                return false;
            }

            // A download that leaves the resource stopped counts as failed, even if no error was
            // recorded.
            if (!controller.ControllerState.IsResourceStarted)
            {
                return false;
            }

            if (controller.DownloadUploadMgr.IsDownloadFailed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always shows the dialog, with no command-line default; only OK counts as acceptance.
        /// </summary>
        private bool IsUserAcceptRedownloadAfterUpload()
        {
            DialogResult result = CCWMessageBox.Show(
                GeneralUtilitesRes.GeneralUtilitiesRedownloadConfirmation,
                PresentationAndUIRes.ConnectedComponentsCaption,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);

            return result == DialogResult.OK;
        }

        /// <summary>
        /// Both out values start as null and stay null when either provider service is unavailable,
        /// so callers must read them only when this returns true.
        /// </summary>
        private bool IsOfflineProjectVersionMismatchWithUploadedProject(out ICcwControllerInfo offlineProjectInfo, out ICcwControllerInfo uploadedProjectInfo)
        {
            offlineProjectInfo = null;
            uploadedProjectInfo = null;

            ICcwLocalControllerInfoProvider localControllerInfoProvider = Package.GetGlobalService(typeof(SCcwLocalControllerInfoProvider)) as ICcwLocalControllerInfoProvider;
            ICcwImportControllerInfoProvider importControllerInfoProvider = Package.GetGlobalService(typeof(SCcwImportControllerInfoProvider)) as ICcwImportControllerInfoProvider;

            if (importControllerInfoProvider != null && localControllerInfoProvider != null)
            {
                IAcfResource resource = Micro800Utility.GetMicro800Resource();
                // With no resource, or a resource whose parent is not an IAcfConfiguration, null
                // is passed as the configuration.
                IAcfConfiguration config = (resource != null) ? resource.Parent as IAcfConfiguration : null; 

                offlineProjectInfo = localControllerInfoProvider.GetLocalControllerInfo(config);
                uploadedProjectInfo = importControllerInfoProvider.GetLastImportControllerInfo();

                if (offlineProjectInfo != null && uploadedProjectInfo != null)
                {
                    // Compares the revision strings ignoring case, so "V10" and "v10" match; if
                    // either info object is null there is no mismatch.
                    if (!offlineProjectInfo.MajorTargetRevision.Equals(uploadedProjectInfo.MajorTargetRevision, StringComparison.OrdinalIgnoreCase))
                    {
                       return true;
                    }
                }
            }
            return false;
        }
        #region IDisposable Members
        /// <summary>
        /// Releases the event handle once and suppresses finalization; the class declares no
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by the disposed flag so the handle is disposed at most once; the handle is
        /// released only when called from Dispose.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (!this.disposed)
            {
                if (isDisposing)
                {
                    if (this.downloadCompleteEventWaitHandle != null)
                    {
                        this.downloadCompleteEventWaitHandle.Dispose();
                    }
                }

                this.disposed = true;
            }
        }
        #endregion

        #endregion // Methods
    }
}
