// Stand-in for the Micro800 controller connection layer (SELDALOR.Micro800Controller): the connected controller and its state, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using ISaGRAF.ISaGRAF5.Internal.Control;
using SELDALOR.CCWShellUtilities;
using SELDALOR.RunModeDownload;

namespace SELDALOR.Micro800Controller
{
    // The controller and its connection. Nothing talks to a device: going online, downloading and
    // uploading only move state around in memory.
    public class ConnectedController
    {
        private bool isOnline;
        private bool building;
        private IIsa5ResourceImageInfo pendingImage;
        private List<ICIPConfigObject> pendingConfigObjects = new List<ICIPConfigObject>();
        private readonly List<ICIPConfigObject> controllerConfigObjects = new List<ICIPConfigObject>();
        private BuildEvents subscribedBuildEvents;
        private DebuggerListener subscribedDebuggerListener;

        public static ConnectedController Instance { get; } = new ConnectedController();

        public event EventHandler IsOnlineChanged;
        public event EventHandler ControllerStateChanged;
        public event EventHandler<ConnectionCompletedEventArgs> ConnectionCompleted;
        public event EventHandler IsBuildBegan;
        public event EventHandler IsBuildModeChanged;
        public event EventHandler PostCrcCheck;
        public event Action SetConfigSolutionToTargetOnProject;
        public event Action StopDebugging;

        // Delegate properties rather than events: src both subscribes (+=) and invokes them.
        // StartDebugging starts as a no-op so invoking it before anyone subscribed is safe.
        public Action<bool> StartDebugging { get; set; } = disconnectIfFailed => { };
        public Action<string> chgConfigSlnToTarget { get; set; }
        public Func<string> GetProjectTargetName { get; set; }

        public bool IsOnline
        {
            get
            {
                return this.isOnline;
            }
            set
            {
                if (this.isOnline != value)
                {
                    this.isOnline = value;
                    this.IsOnlineChanged?.Invoke(this, new OnlineChange(value));
                }
            }
        }

        public bool Building
        {
            get
            {
                return this.building;
            }
            set
            {
                if (this.building != value)
                {
                    this.building = value;
                    if (value)
                    {
                        this.IsBuildBegan?.Invoke(this, EventArgs.Empty);
                    }

                    this.IsBuildModeChanged?.Invoke(this, new BuildChangeArgs(value));
                }
            }
        }

        public string SelectedPath { get; private set; }
        public ConnectionStatus ConnectionStatus { get; set; }
        public ControllerState ControllerState { get; } = new ControllerState();
        public DownloadUploadManager DownloadUploadMgr { get; } = new DownloadUploadManager();
        public CIPProductID ProductID { get; set; }
        public ConfigSolutionsTarget CurrentConfigSolutionTarget { get; set; }

        // The image running in the controller; Download/online change put the project's compiled
        // image (Micro800Utility.GetCompiledImageInfo) here, Upload brings it back.
        public IIsa5ResourceImageInfo RunningImageInfo { get; set; }

        // Configuration objects of the project: those of the device info the package loaded.
        // Download copies them into the controller.
        public IList<ICIPConfigObject> ProjectConfigObjects
        {
            get
            {
                return FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo.Instance.Objects;
            }
        }
        public IList<ICIPConfigObject> ControllerConfigObjects
        {
            get
            {
                return this.controllerConfigObjects;
            }
        }

        public Version ProjectTargetRevision { get; set; }
        public Version ControllerFirmwareRevision { get; set; }

        public bool UncommittedChanges { get; set; }
        public bool DownloadCommsConfigurationSuccess { get; set; }
        public bool UploadFinished { get; set; }
        public bool Debugging { get; set; }
        public bool IsCompilationUpToDate { get; set; }
        // The open project's own dirty flag.
        public bool IsProjectDirty
        {
            get
            {
                return (Micro800Utility.GetMicro800CamProject() as ISaGRAF.Acf.Core.Authoring.IAcfDocument)?.IsDirty == true;
            }
            set
            {
                ((ISaGRAF.Acf.Core.Authoring.IAcfDocument)Micro800Utility.GetMicro800CamProject()).IsDirty = value;
            }
        }
        public bool WasBuiltAfterOpen { get; set; }
        public long TimeOutCounter { get; private set; }
        public bool TimeoutAlertAbandoned { get; private set; }

        public bool IsInDownload
        {
            get
            {
                return this.DownloadUploadMgr.InProgressUserAction == UserAction.Download;
            }
        }

        public bool Uploading
        {
            get
            {
                UserAction action = this.DownloadUploadMgr.InProgressUserAction;
                return action == UserAction.Upload || action == UserAction.CCWBusyUpload;
            }
        }

        internal bool IsBusy
        {
            get
            {
                return this.Building || this.DownloadUploadMgr.InProgressUserAction != UserAction.Undefined;
            }
        }

        public bool EnableBuild
        {
            get
            {
                return !this.IsBusy && !this.Debugging;
            }
        }

        public bool EnableDownload
        {
            get
            {
                return !this.IsBusy && !this.Debugging;
            }
        }

        public bool EnableUpload
        {
            get
            {
                return !this.IsBusy && !this.Debugging;
            }
        }

        public bool EnableDebug
        {
            get
            {
                return !this.IsBusy;
            }
        }

        public bool EnableOnlineChange
        {
            get
            {
                return this.IsOnline && this.Debugging && !this.IsBusy;
            }
        }

        public void SetSelectedPath(string connectionPath)
        {
            this.SelectedPath = connectionPath;
        }

        public bool IsConnected()
        {
            return this.IsOnline && !string.IsNullOrEmpty(this.SelectedPath);
        }

        public ConnectionStatus GetConnectionStatus()
        {
            return this.ConnectionStatus;
        }

        // Going online needs a connection path (SetSelectedPath); without one the controller stays
        // offline.
        public void GoOnline(UserAction action)
        {
            if (string.IsNullOrEmpty(this.SelectedPath))
            {
                return;
            }

            this.IsOnline = true;
            this.CurrentConfigSolutionTarget = ConfigSolutionsTarget.OnLine;
            this.SetConfigSolutionToTargetOnProject?.Invoke();
            this.ConnectionCompleted?.Invoke(this, new ConnectionCompletedEventArgs(action));
        }

        public void GoOffline()
        {
            if (this.Debugging)
            {
                this.Debugging = false;
                this.StopDebugging?.Invoke();
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;
            this.CurrentConfigSolutionTarget = ConfigSolutionsTarget.OffLine;
            this.IsOnline = false;
        }

        public ControllerMode GetCurrentControllerMode()
        {
            return this.ControllerState.Mode;
        }

        // Remote mode change (program/run); only possible while online.
        public void ChangeControllerMode(ControllerMode mode)
        {
            if (!this.IsOnline || this.ControllerState.Mode == mode)
            {
                return;
            }

            this.ControllerState.Mode = mode;
            this.ControllerStateChanged?.Invoke(this, new ControllerStateChange(this.ControllerState));
        }

        public void Download()
        {
            if (!this.IsOnline)
            {
                this.GoOnline(UserAction.Download);
            }

            if (!this.IsOnline)
            {
                return;
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.Download;
            this.pendingImage = Micro800Utility.GetCompiledImageInfo();
            this.pendingConfigObjects = this.ProjectConfigObjects.ToList();
        }

        public void FinishDownload()
        {
            if (this.DownloadUploadMgr.InProgressUserAction != UserAction.Download)
            {
                return;
            }

            if (!this.DownloadUploadMgr.IsDownloadFailed)
            {
                this.RunningImageInfo = this.pendingImage;
                this.controllerConfigObjects.Clear();
                this.controllerConfigObjects.AddRange(this.pendingConfigObjects);
                this.UncommittedChanges = false;
                this.ControllerState.IsResourceStarted = this.RunningImageInfo != null;
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;
        }

        public void Upload()
        {
            if (!this.IsOnline)
            {
                this.GoOnline(UserAction.Upload);
            }

            if (!this.IsOnline)
            {
                return;
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.Upload;
        }

        // A successful upload makes the project a copy of what the controller holds.
        public void FinishUpload(bool uploadFailed, bool isDiscoverOperation)
        {
            if (!uploadFailed && this.Uploading)
            {
                Micro800Utility.CompiledImageInfo = this.RunningImageInfo;
                this.ProjectConfigObjects.Clear();
                foreach (ICIPConfigObject configObject in this.controllerConfigObjects)
                {
                    this.ProjectConfigObjects.Add(configObject);
                }

                this.ProjectTargetRevision = this.ControllerFirmwareRevision;
                this.IsProjectDirty = false;
                this.UploadFinished = true;
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;
        }

        public void StartOnlineChange()
        {
            if (!this.IsOnline)
            {
                return;
            }

            this.DownloadUploadMgr.InProgressUserAction = UserAction.OnlineChange;
            this.pendingImage = Micro800Utility.GetCompiledImageInfo();
        }

        // An online change writes the edits into the running image; they stay uncommitted.
        public void FinishOnlineChange()
        {
            if (this.DownloadUploadMgr.InProgressUserAction != UserAction.OnlineChange)
            {
                return;
            }

            this.RunningImageInfo = this.pendingImage;
            this.UncommittedChanges = true;
            this.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;
        }

        public bool HasUncommittedChanges()
        {
            return this.UncommittedChanges;
        }

        public void UploadSystemStatus()
        {
            // No device: the status already held in ControllerState is current.
        }

        // Reading an object needs the connection: offline there is nothing to read.
        public ICIPConfigObject UploadCipObject(Guid configObjectGuid, bool reportErrors)
        {
            if (!this.IsOnline)
            {
                return null;
            }

            return this.controllerConfigObjects.FirstOrDefault(configObject => configObject.GetGuid() == configObjectGuid);
        }

        public bool IsRevisionMatchWithController()
        {
            return this.ProjectTargetRevision?.Major == this.ControllerFirmwareRevision?.Major;
        }

        public bool IsCrcMatchWithController(out bool isCrcMatched)
        {
            isCrcMatched = object.Equals(Micro800Utility.GetCompiledImageInfo(), this.RunningImageInfo);
            this.PostCrcCheck?.Invoke(this, EventArgs.Empty);
            return isCrcMatched;
        }

        public bool IsConfigMatchWithController(out IList<ICIPConfigObject> cipMismatches, out IList<ICIPConfigObject> cipProjectBinariesForDownload)
        {
            cipMismatches = this.ProjectConfigObjects.Where(configObject => !this.controllerConfigObjects.Contains(configObject)).ToList();
            cipProjectBinariesForDownload = cipMismatches.ToList();
            return cipMismatches.Count == 0;
        }

        public bool IsContentMatchWithController()
        {
            bool isVersionMatched;
            IList<ICIPConfigObject> cipMismatches;
            IList<ICIPConfigObject> cipProjectBinariesForDownload;
            return this.IsContentMatchWithController(out isVersionMatched, out cipMismatches, out cipProjectBinariesForDownload);
        }

        public bool IsContentMatchWithController(out bool isVersionMatched, out IList<ICIPConfigObject> cipMismatches, out IList<ICIPConfigObject> cipProjectBinariesForDownload)
        {
            isVersionMatched = object.Equals(this.ProjectTargetRevision, this.ControllerFirmwareRevision);
            bool imageMatched = object.Equals(Micro800Utility.GetCompiledImageInfo(), this.RunningImageInfo);
            bool configMatched = this.IsConfigMatchWithController(out cipMismatches, out cipProjectBinariesForDownload);
            return imageMatched && configMatched;
        }

        // Adds the time a comparison took (microseconds) to the connection timeout budget.
        public void TimeOutCounterIncrement(long elapsedMicroseconds)
        {
            this.TimeOutCounter += elapsedMicroseconds;
        }

        public void AbandonDisplayTimeoutAlert()
        {
            this.TimeoutAlertAbandoned = true;
        }

        public void InitializeEvents(BuildEvents buildEvents, DebuggerListener debuggerListener)
        {
            this.UnInitializeEvents(this.subscribedBuildEvents, this.subscribedDebuggerListener);
            this.subscribedBuildEvents = buildEvents;
            this.subscribedDebuggerListener = debuggerListener;
            if (buildEvents != null)
            {
                buildEvents.OnBuildBegin += this.HandleBuildBegin;
                buildEvents.OnBuildDone += this.HandleBuildDone;
            }

            if (debuggerListener != null)
            {
                debuggerListener.DebuggingChanged += this.HandleDebuggingChanged;
            }
        }

        public void UnInitializeEvents(BuildEvents buildEvents, DebuggerListener debuggerListener)
        {
            if (buildEvents != null)
            {
                buildEvents.OnBuildBegin -= this.HandleBuildBegin;
                buildEvents.OnBuildDone -= this.HandleBuildDone;
            }

            if (debuggerListener != null)
            {
                debuggerListener.DebuggingChanged -= this.HandleDebuggingChanged;
            }

            if (buildEvents == this.subscribedBuildEvents)
            {
                this.subscribedBuildEvents = null;
            }

            if (debuggerListener == this.subscribedDebuggerListener)
            {
                this.subscribedDebuggerListener = null;
            }
        }

        private void HandleBuildBegin(vsBuildScope scope, vsBuildAction action)
        {
            this.Building = true;
        }

        private void HandleBuildDone(vsBuildScope scope, vsBuildAction action)
        {
            this.WasBuiltAfterOpen = true;
            this.Building = false;
        }

        private void HandleDebuggingChanged(object sender, EventArgs e)
        {
            DebuggerListener listener = sender as DebuggerListener;
            if (listener != null)
            {
                this.Debugging = listener.IsDebugging;
            }
        }

        public class ConnectionCompletedEventArgs : EventArgs
        {
            public ConnectionCompletedEventArgs(UserAction currentAction)
            {
                this.CurrentAction = currentAction;
            }

            public UserAction CurrentAction { get; }
        }
    }

    // Live state of the controller as read by the menus.
    public class ControllerState
    {
        public ControllerMode Mode { get; set; }
        public MechSwitchPosition CurrentMechSWPosition { get; set; }
        public bool IsResourceStarted { get; set; }
    }

    // The operation (download, upload, online change) the controller is busy with.
    public class DownloadUploadManager
    {
        public UserAction InProgressUserAction { get; set; }
        public bool IsDownloadFailed { get; set; }
        public string DownloadFailureMessage { get; set; }
        public bool IsOutOfBoxUpload { get; private set; }
        public bool IsUserOkay { get; private set; }

        public void SetOutOfBoxUpload()
        {
            this.IsOutOfBoxUpload = true;
        }

        public void SetUserOkay()
        {
            this.IsUserOkay = true;
        }
    }

    public interface IControllerStateChange
    {
        ControllerMode Mode { get; }
        bool IsResourceStarted { get; }
    }

    // Arguments of ConnectedController.ControllerStateChanged.
    public class ControllerStateChange : EventArgs, IControllerStateChange
    {
        public ControllerStateChange(ControllerState state)
        {
            this.Mode = state.Mode;
            this.IsResourceStarted = state.IsResourceStarted;
        }

        public ControllerMode Mode { get; }
        public bool IsResourceStarted { get; }
    }

    // Arguments of ConnectedController.IsOnlineChanged.
    public class OnlineChange : EventArgs
    {
        public OnlineChange(bool isOnline)
        {
            this.IsOnline = isOnline;
        }

        public bool IsOnline { get; }
    }

    public class ControllerStateChangedEventArgs : EventArgs
    {
        public ControllerStateChangedEventArgs(IControllerStateChange controllerStateChange)
        {
            this.StateChange = controllerStateChange;
        }

        public IControllerStateChange StateChange { get; }
    }

    public class OnlineStateChangeEventArgs : EventArgs
    {
        public OnlineStateChangeEventArgs(bool isOnline)
        {
            this.IsOnline = isOnline;
        }

        public bool IsOnline { get; }
    }

    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(string projectPath)
        {
            this.ProjectPath = projectPath;
        }

        public string ProjectPath { get; }
    }

    public class BuildChangeArgs : EventArgs
    {
        public BuildChangeArgs(bool isBuilding)
        {
            this.IsBuilding = isBuilding;
        }

        public bool IsBuilding { get; }
    }

    // Permission to own the controller connection (one owner at a time) and the comm server.
    public class CCWControllerConnectionManager : IDisposable
    {
        public static CCWControllerConnectionManager Instance { get; } = new CCWControllerConnectionManager();

        // Set by a host to simulate another owner holding the connection.
        public bool IsPermissionHeldElsewhere { get; set; }
        public bool HasConnPermission { get; private set; }
        public bool IsCommServerStopped { get; private set; }

        public bool RequestConnPermission()
        {
            if (this.IsPermissionHeldElsewhere)
            {
                return false;
            }

            this.HasConnPermission = true;
            return true;
        }

        public void ReleaseConnPermission()
        {
            this.HasConnPermission = false;
        }

        public void StopCommServerProcess()
        {
            this.IsCommServerStopped = true;
        }

        public void Dispose()
        {
            this.ReleaseConnPermission();
        }
    }

    public enum ConnectionStatus
    {
        Normal,
        CommsConfigurationChanged,
    }

    public interface IMicro800Controller
    {
        MajorMinorRevision FWOSRevision { get; }
        CIPProductID ProductID { get; }
        string ProductFamilyName { get; }
        string UserName { get; set; }
        bool IsMicro810();
    }

    // The controller a project is made for: its product, firmware and the name the user gave it.
    public class Micro800Controller : IMicro800Controller
    {
        public Micro800Controller(CIPProductID productID)
        {
            this.ProductID = productID;
            this.FWOSRevision = productID.Revision;
            this.ProductFamilyName = productID.DisplayName ?? productID.Name;
        }

        public MajorMinorRevision FWOSRevision { get; }

        public CIPProductID ProductID { get; }

        public string ProductFamilyName { get; }

        public string UserName { get; set; }

        // The device database tells which family the open product belongs to.
        public bool IsMicro810()
        {
            return FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsMicro810;
        }
    }

    public class FlashableController : SELDALOR.ControlFlash.IFlashableDevice, SELDALOR.ControlFlash.IFactoryResettableDevice
    {
        public FlashableController(ushort vendorID, ushort productCode, ushort deviceType)
        {
            this.VendorID = vendorID;
            this.ProductCode = productCode;
            this.DeviceType = deviceType;
        }

        public ushort VendorID { get; }
        public ushort ProductCode { get; }
        public ushort DeviceType { get; }
    }

    public enum UserAction
    {
        Undefined,
        CCWBusyUpload,
        ClearFault,
        ClearFaultAndGoToRunMode,
        CommandDebug,
        Download,
        GoToRunMode,
        OnlineChange,
        Reset,
        ToggleOnline,
        Upload,
        UploadData,
    }
}
