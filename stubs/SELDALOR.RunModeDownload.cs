using System;

namespace SELDALOR.RunModeDownload
{
    public enum RmcPendingChangesType
    {
        Matched,
        Uncommitted,
        Unmatched,
    }

    public class RmdModeChangedEventArgs : EventArgs
    {
    }
    public class DebuggerListener
    {
        public static SELDALOR.RunModeDownload.DebuggerListener Instance { get; set; }
    }

    public class RmcStateMgr
    {
        public void EnterRmc(bool arg0) { }
    }

    public enum RmdEventTypes
    {
        ModeChanged,
    }

    public static class RmdFacade
    {
        public static void ExitRmcMode(bool arg0, bool arg1) { }
        public static void InitializeVariableReferenceCount() { }
        public static bool IsDeveloperEdition() { return default; }
        public static bool IsInRmc() { return default; }
        public static bool IsInterruptPou(ISaGRAF.Acf.Control.IAcfPou arg0) { return default; }
        public static bool IsRebuildNeededIsaGraf() { return default; }
        public static bool IsRmdFeatureExistingInDevice() { return default; }
        public static void ResetIsExecuteDownlodingByEnterRmc() { }
        public static void UnmarkLocalVariableInCurrentProject() { }
        public static void UpdateRmdModeButtonByEdition() { }
        public static void UpdateVariableRmdRestrictState(bool arg0, bool arg1) { }
        public static void VariablePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) { }
        public static string BuildPendingChangeMessage(string closeProjectActionMessage, SELDALOR.Micro800Controller.ConnectedController connController, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo previousCompiledImageInfo, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo currentCompiledImageInfo, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo runningImageInfo) { return default; }
        public static bool DoesAnyVariableMatched(System.Collections.Generic.List<ISaGRAF.Acf.Control.IAcfVariable> arg0, object/*?*/ isMarkedVariable) { return default; } // OptimusProgramNode.cs:150
        public static object/*?*/ GetExecutableTask(SELDALOR.RunModeDownload.TaskTypes invalidCaseTask) { return default; } // CcwVsxPackage.cs:751
        public static object/*?*/ GetRmdStatusQuerier() { return default; } // DownloadQueryAction.cs:35
        public static SELDALOR.RunModeDownload.RmcPendingChangesType HaveRmcPendingChanges(SELDALOR.Micro800Controller.ConnectedController ctrl, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo previousCompiledImageInfo, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo currentCompiledImageInfo, ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo runningImageInfo) { return default; }
        public static void Subscribe<T>(SELDALOR.RunModeDownload.RmdEventTypes modeChanged, object/*?*/ onRmdModeChanged) { } // OptimusControllerNode.cs:517
        public static void UpdateRmdModeButtonStatus(object/*?*/ arg0) { } // CcwVsxPackage.cs:707
    }

    public class RmdFeature
    {
        public RmdFeature(object/*?*/ arg0, ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix localFeatureMatrix) { } // CcwVsxPackage.cs:358
    }

    public class RmdModeFeature
    {
        public RmdModeFeature(object/*?*/ arg0, ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix localFeatureMatrix) { } // CcwVsxPackage.cs:359
    }
    public enum TaskTypes
    {
        InvalidCaseTask,
    }
}
