using System;

namespace SELDALOR.Micro800Controller
{
    public class ConnectedController
    {
        public SELDALOR.Micro800Controller.ConnectionStatus GetConnectionStatus() { return default; }
        public void UploadSystemStatus() { }
        public bool DownloadCommsConfigurationSuccess { get; set; }
        public static SELDALOR.Micro800Controller.ConnectedController Instance { get; set; }
        public bool IsOnline { get; set; }
        public ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo RunningImageInfo { get; set; }
        public bool UploadFinished { get; set; }
        public SELDALOR.Micro800Controller.UserAction CurrentAction { get; set; }
        public SELDALOR.Micro800Controller.UserAction CurrentAction { get; set; }
        public SELDALOR.Micro800Controller.UserAction CurrentAction { get; set; }
        public SELDALOR.Micro800Controller.UserAction CurrentAction { get; set; }
        public class ConnectionCompletedEventArgs { }
        public event System.EventHandler ControllerStateChanged;
        public event System.EventHandler IsOnlineChanged;
        public void AbandonDisplayTimeoutAlert() { }
        public void Download() { }
        public void FinishDownload() { }
        public void FinishOnlineChange() { }
        public void FinishUpload(bool uploadFailed, bool isDiscoverOperation) { }
        public FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode GetCurrentControllerMode() { return default; }
        public void GoOffline() { }
        public void GoOnline(SELDALOR.Micro800Controller.UserAction commandDebug) { }
        public bool HasUncommittedChanges() { return default; }
        public void InitializeEvents(EnvDTE.BuildEvents buildEvents, SELDALOR.RunModeDownload.DebuggerListener instance) { }
        public bool IsConfigMatchWithController(out System.Collections.Generic.IList<FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.ICIPConfigObject> cipMismatches, out System.Collections.Generic.IList<FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.ICIPConfigObject> cipProjectBinariesForDownload) { cipMismatches = default; cipProjectBinariesForDownload = default; return default; }
        public bool IsConnected() { return default; }
        public bool IsContentMatchWithController() { return default; }
        public bool IsContentMatchWithController(out bool isVersionMatched, out System.Collections.Generic.IList<FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.ICIPConfigObject> cipMismatches, out System.Collections.Generic.IList<FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.ICIPConfigObject> cipProjectBinariesForDownload) { isVersionMatched = default; cipMismatches = default; cipProjectBinariesForDownload = default; return default; }
        public bool IsCrcMatchWithController(out bool isCrcMatched) { isCrcMatched = default; return default; }
        public bool IsRevisionMatchWithController() { return default; }
        public void SetSelectedPath(string connectionPath) { }
        public void StartDebugging(bool arg0) { }
        public void StartOnlineChange() { }
        public void TimeOutCounterIncrement(object result) { }
        public void UnInitializeEvents(EnvDTE.BuildEvents buildEvents, SELDALOR.RunModeDownload.DebuggerListener instance) { }
        public void Upload() { }
        public object/*?*/ UploadCipObject(System.Guid gUID_IOConfig, bool arg1) { return default; } // ControllerConnectionEventHandler.cs:818
        public bool Building { get; set; }
        public object/*?*/ chgConfigSlnToTarget { get; set; } // CcwVsxPackage.cs:456
        public object/*?*/ ControllerState { get; set; } // Micro800MenuCommandService.cs:1224
        public FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.ConfigSolutionsTarget CurrentConfigSolutionTarget { get; set; }
        public bool Debugging { get; set; }
        public object/*?*/ DownloadUploadMgr { get; set; } // ControllerConnectionEventHandler.cs:276
        public bool EnableBuild { get; set; }
        public bool EnableDebug { get; set; }
        public bool EnableDownload { get; set; }
        public bool EnableOnlineChange { get; set; }
        public bool EnableUpload { get; set; }
        public object/*?*/ GetProjectTargetName { get; set; } // CcwVsxPackage.cs:460
        public bool IsCompilationUpToDate { get; set; }
        public bool IsInDownload { get; set; }
        public bool IsProjectDirty { get; set; }
        public object/*?*/ ProductID { get; set; } // ControllerConnectionEventHandler.cs:468
        public bool Uploading { get; set; }
        public bool WasBuiltAfterOpen { get; set; }
        public event System.EventHandler<SELDALOR.Micro800Controller.ConnectedController.ConnectionCompletedEventArgs> ConnectionCompleted;
        public event System.EventHandler IsBuildBegan;
        public event System.EventHandler IsBuildModeChanged;
        public event System.EventHandler PostCrcCheck;
        public event System.Action SetConfigSolutionToTargetOnProject;
        public event System.Action<bool> StartDebugging;
        public event System.Action StopDebugging;
    }

    public class ControllerStateChangedEventArgs : EventArgs
    {
        public ControllerStateChangedEventArgs(SELDALOR.Micro800Controller.IControllerStateChange controllerStateChange) { }
    }

    public class OnlineStateChangeEventArgs : EventArgs
    {
        public OnlineStateChangeEventArgs(bool isOnline) { }
    }

    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(string projectPath) { }
    }
    public class BuildChangeArgs
    {
        public bool IsBuilding { get; set; }
    }

    public class CCWControllerConnectionManager
    {
        public static SELDALOR.Micro800Controller.CCWControllerConnectionManager Instance { get; set; }
        public void Dispose() { }
        public void ReleaseConnPermission() { }
        public bool RequestConnPermission() { return default; }
        public void StopCommServerProcess() { }
    }

    public enum ConnectionStatus
    {
    }

    public interface IControllerStateChange
    {
    }

    public interface IMicro800Controller
    {
        object/*?*/ FWOSRevision { get; set; } // CCWModuleKeeper.cs:653
        bool IsMicro810();
        object/*?*/ ProductID { get; set; } // Micro800MenuCommandService.cs:1374
    }

    public class FlashableController
    {
        public FlashableController(object/*?*/ vendorID, object/*?*/ productCode, object/*?*/ deviceType) { } // Micro800MenuCommandService.cs:1375
    }

    public class OnlineChange
    {
        public bool IsOnline { get; set; }
    }
    public enum UserAction
    {
        CCWBusyUpload,
        ClearFault,
        ClearFaultAndGoToRunMode,
        CommandDebug,
        Download,
        GoToRunMode,
        OnlineChange,
        Reset,
        ToggleOnline,
        Undefined,
        Upload,
        UploadData,
    }
}
