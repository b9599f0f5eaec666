using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities
{
    public static class CCWBackupDirectory
    {
        public static bool BackupDirectory(string srcDirPath, string dstDirPath) { return default; }
    }

    public class CCWVersionConfigParse
    {
        public static string GetVersion(System.Version projectVersion) { return default; }
        public static bool InitializeVersionInfo() { return default; }
        public static object/*?*/ versionNumHashtable { get; set; } // Isa5DocumentManagerExpress.cs:154
    }

    public static class VersioningUtility
    {
        public static System.Version GetCAMEngineVersion() { return default; }
        public static System.Version GetCAMProjectVersion(string arg0) { return default; }
    }

    public class DteCommandLineFlags
    {
        public static string ControllerPassword { get; set; }
        public static bool IsApplyCommSetting { get; set; }
        public static bool IsCommandExecutedFromCommandLine { get; set; }
        public static bool IsDownloadWithProjectValue { get; set; }
        public static bool IsSwitchToRunModeAfterDownload { get; set; }
    }

    public static class ErrorListWindowUtility
    {
        public static void BringUpErrorListWindow(bool arg0, bool arg1) { }
        public static int GetBuildErrorNumber() { return default; }
        public static int GetBuildWarningNumber() { return default; }
        public static void AddError(object/*?*/ errorListProvider, Microsoft.VisualStudio.Shell.TaskErrorCategory error, Microsoft.VisualStudio.Shell.TaskCategory buildCompile, string message) { } // Isa5DocumentManagerExpress.cs:197
        public static void ClearError(object/*?*/ errorListProvider) { } // ControllerConnectionEventHandler.cs:156
    }

    public static class OutputWindowUtility
    {
        public static void ActivateGeneralOutputPane() { }
        public static void BringUpOutputWindow() { }
        public static void WriteToGeneralOutputPane() { }
        public static void WriteToGeneralOutputPane(string arg0, bool arg1, bool arg2) { }
        public static void RemoveOutputPane(string controllerChangeProjectConversionLabel) { }
        public static void WriteToBuildOutputPane(string arg0) { }
    }

    public static class SolutionItemsUtil
    {
        public static ISaGRAF.Acf.Core.Authoring.IAcfSolution GetAcfSolution() { return default; }
        public static EnvDTE80.Solution2 GetSolution2() { return default; }
        public static bool IsBuildingContext() { return default; }
        public static bool IsDebugging() { return default; }
        public static bool IsDownloading() { return default; }
        public static void RemoveControllerProjectInSolution() { }
        public static void SaveProject() { }
        public static bool BackupSolution(object/*?*/ fullName, out string outputMessage) { outputMessage = default; return default; } // CcwDeviceCatalog.cs:691
        public static void ShowMicro800DeviceWindow(object/*?*/ controllerWindowName) { } // CCWVsxUtilities.cs:511
    }

    public static class MRUItemsUtil
    {
        public static void AddToMRUList(object/*?*/ fullName) { } // CcwDeviceCatalog.cs:689
    }

    public class ProductInfo
    {
        public static string GetCopyright() { return default; }
    }

    public static class DTECommandsUtility
    {
        public static void ExecuteBuild() { }
    }

    public class Micro800ControlFlashWrapper
    {
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice arg0) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice flashableController) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice arg0) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice flashableController) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice arg0) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice flashableController) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice arg0) { }
        public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice flashableController) { }
        public class Micro800ControlFlash { }
    }

    public static class StatusBarUtility
    {
        public static void ClearStatusBar() { }
        public static void OutputToStatusBar(string message) { }
    }
    public enum DeviceContext
    {
        Micro800,
    }
    public interface IFeatureConfigFileManager
    {
        void ExportConfiguration(string temp);
        string GetXMLConfigFilePath();
        void GetFromXMLFile(object/*?*/ arg0); // AnnexedFilePort.cs:213
    }
    public class CCWPostCompileTask
    {
        public static bool ValidateConfiguration(System.IServiceProvider package, bool IsShowingMessageBoxes) { return default; }
        public static bool IsMicro800PrjSuccessful { get; set; }
    }
    public class MainWindowWrapper
    {
        public static object/*?*/ GetMainWindow() { return default; } // Micro800MenuCommandService.cs:442
    }
}
