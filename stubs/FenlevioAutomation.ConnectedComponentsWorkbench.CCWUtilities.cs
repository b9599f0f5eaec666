// Stand-in for the workbench's shell helpers (FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities): output, status bar, error list and solution helpers that keep what they are given in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities
{
    public static class CCWBackupDirectory
    {
        // Copies the whole folder tree; false when the source folder does not exist.
        public static bool BackupDirectory(string srcDirPath, string dstDirPath)
        {
            if (string.IsNullOrEmpty(srcDirPath) || string.IsNullOrEmpty(dstDirPath) || !Directory.Exists(srcDirPath))
            {
                return false;
            }

            Directory.CreateDirectory(dstDirPath);
            foreach (string file in Directory.GetFiles(srcDirPath))
            {
                File.Copy(file, Path.Combine(dstDirPath, Path.GetFileName(file)), true);
            }

            foreach (string dir in Directory.GetDirectories(srcDirPath))
            {
                if (!BackupDirectory(dir, Path.Combine(dstDirPath, Path.GetFileName(dir))))
                {
                    return false;
                }
            }

            return true;
        }
    }

    // Maps a project version (its string form) to the version number used for backup folders.
    public class CCWVersionConfigParse
    {
        public static Hashtable versionNumHashtable { get; } = new Hashtable();

        public static void AddVersion(Version projectVersion, string versionNum)
        {
            versionNumHashtable[projectVersion.ToString()] = versionNum;
        }

        // Nothing is read from disk: the table counts as initialized when it holds entries.
        public static bool InitializeVersionInfo()
        {
            return versionNumHashtable.Count > 0;
        }

        public static string GetVersion(Version projectVersion)
        {
            return projectVersion == null ? null : versionNumHashtable[projectVersion.ToString()] as string;
        }
    }

    public static class VersioningUtility
    {
        private static readonly Dictionary<string, Version> projectVersions = new Dictionary<string, Version>(StringComparer.OrdinalIgnoreCase);

        public static Version CAMEngineVersion { get; set; }

        public static Version GetCAMEngineVersion()
        {
            return CAMEngineVersion;
        }

        public static void SetCAMProjectVersion(string projectFilePath, Version version)
        {
            projectVersions[projectFilePath] = version;
        }

        // Null when no version was recorded for the project file.
        public static Version GetCAMProjectVersion(string projectFilePath)
        {
            Version version;
            return projectFilePath != null && projectVersions.TryGetValue(projectFilePath, out version) ? version : null;
        }
    }

    public class DteCommandLineFlags
    {
        public static string ControllerPassword { get; set; }

        public static bool IsApplyCommSetting { get; set; }

        public static bool IsCommandExecutedFromCommandLine { get; set; }

        public static bool IsDownloadWithProjectValue { get; set; }

        public static bool IsSwitchToRunModeAfterDownload { get; set; }
    }

    public class ErrorListEntry
    {
        public ErrorListEntry(TaskErrorCategory errorCategory, TaskCategory taskCategory, string message)
        {
            this.ErrorCategory = errorCategory;
            this.TaskCategory = taskCategory;
            this.Message = message;
        }

        public TaskErrorCategory ErrorCategory { get; }

        public TaskCategory TaskCategory { get; }

        public string Message { get; }
    }

    // Keeps the error list entries in memory; nothing is shown.
    public static class ErrorListWindowUtility
    {
        public static List<ErrorListEntry> Entries { get; } = new List<ErrorListEntry>();

        public static int BringUpCount { get; private set; }

        public static void BringUpErrorListWindow(bool showErrors, bool showWarnings)
        {
            BringUpCount++;
        }

        public static int GetBuildErrorNumber()
        {
            return Entries.Count(entry => entry.ErrorCategory == TaskErrorCategory.Error);
        }

        public static int GetBuildWarningNumber()
        {
            return Entries.Count(entry => entry.ErrorCategory == TaskErrorCategory.Warning);
        }

        public static void AddError(ErrorListProvider errorListProvider, TaskErrorCategory errorCategory, TaskCategory taskCategory, string message)
        {
            Entries.Add(new ErrorListEntry(errorCategory, taskCategory, message));
        }

        public static void ClearError(ErrorListProvider errorListProvider)
        {
            Entries.Clear();
        }
    }

    // Keeps the texts written to each pane; nothing is shown.
    public static class OutputWindowUtility
    {
        public static List<string> GeneralPaneTexts { get; } = new List<string>();

        public static List<string> BuildPaneTexts { get; } = new List<string>();

        public static List<string> RemovedPanes { get; } = new List<string>();

        public static bool IsGeneralPaneActive { get; private set; }

        public static bool IsOutputWindowShown { get; private set; }

        public static void ActivateGeneralOutputPane()
        {
            IsGeneralPaneActive = true;
        }

        public static void BringUpOutputWindow()
        {
            IsOutputWindowShown = true;
        }

        public static void WriteToGeneralOutputPane(string message = "", bool clearPane = false, bool activatePane = true)
        {
            if (clearPane)
            {
                GeneralPaneTexts.Clear();
            }

            GeneralPaneTexts.Add(message);
            if (activatePane)
            {
                IsGeneralPaneActive = true;
            }
        }

        public static void WriteToBuildOutputPane(string message)
        {
            BuildPaneTexts.Add(message);
        }

        public static void RemoveOutputPane(string paneName)
        {
            RemovedPanes.Add(paneName);
        }
    }

    // Solution state the shell would report; the host (or a test) sets it.
    public static class SolutionItemsUtil
    {
        public static ISaGRAF.Acf.Core.Authoring.IAcfSolution AcfSolution { get; set; }

        public static EnvDTE80.Solution2 Solution2 { get; set; }

        public static bool IsBuilding { get; set; }

        public static bool IsInDebugging { get; set; }

        public static bool IsInDownloading { get; set; }

        public static int SaveCount { get; private set; }

        public static bool IsControllerProjectRemoved { get; private set; }

        public static string ShownDeviceWindowName { get; private set; }

        public static ISaGRAF.Acf.Core.Authoring.IAcfSolution GetAcfSolution()
        {
            return AcfSolution;
        }

        public static EnvDTE80.Solution2 GetSolution2()
        {
            return Solution2;
        }

        public static bool IsBuildingContext()
        {
            return IsBuilding;
        }

        public static bool IsDebugging()
        {
            return IsInDebugging;
        }

        public static bool IsDownloading()
        {
            return IsInDownloading;
        }

        public static void RemoveControllerProjectInSolution()
        {
            IsControllerProjectRemoved = true;
        }

        public static void SaveProject()
        {
            SaveCount++;
        }

        // Copies the folder holding the solution file into a sibling "<folder>_Backup" folder.
        public static bool BackupSolution(string solutionFullName, out string outputMessage)
        {
            string solutionDir = string.IsNullOrEmpty(solutionFullName) ? null : Path.GetDirectoryName(solutionFullName);
            if (string.IsNullOrEmpty(solutionDir) || !Directory.Exists(solutionDir))
            {
                outputMessage = string.Format("Solution folder of '{0}' was not found; no backup was made.", solutionFullName);
                return false;
            }

            string backupDir = solutionDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + "_Backup";
            bool copied = CCWBackupDirectory.BackupDirectory(solutionDir, backupDir);
            outputMessage = copied
                ? string.Format("Solution backed up to '{0}'.", backupDir)
                : string.Format("Backup of '{0}' failed.", solutionDir);
            return copied;
        }

        public static void ShowMicro800DeviceWindow(string controllerWindowName)
        {
            ShownDeviceWindowName = controllerWindowName;
        }
    }

    // Most recently used solutions, newest first, without duplicates.
    public static class MRUItemsUtil
    {
        public static List<string> MRUList { get; } = new List<string>();

        public static void AddToMRUList(string fullName)
        {
            MRUList.RemoveAll(item => string.Equals(item, fullName, StringComparison.OrdinalIgnoreCase));
            MRUList.Insert(0, fullName);
        }
    }

    public class ProductInfo
    {
        public static string Copyright { get; set; }

        public static string GetCopyright()
        {
            return Copyright;
        }
    }

    public static class DTECommandsUtility
    {
        public static int BuildCount { get; private set; }

        public static void ExecuteBuild()
        {
            BuildCount++;
        }
    }

    public static class Micro800ControlFlashWrapper
    {
        // Wraps the device that the firmware update works on.
        public class Micro800ControlFlash : SELDALOR.ControlFlash.IControlFlashWrapper
        {
            public Micro800ControlFlash(SELDALOR.ControlFlash.IFlashableDevice flashableDevice)
            {
                this.FlashableDevice = flashableDevice;
            }

            public SELDALOR.ControlFlash.IFlashableDevice FlashableDevice { get; }
        }
    }

    // Keeps the status bar text; nothing is shown.
    public static class StatusBarUtility
    {
        public static List<string> Messages { get; } = new List<string>();

        public static string CurrentText { get; private set; }

        public static void ClearStatusBar()
        {
            CurrentText = null;
        }

        public static void OutputToStatusBar(string message)
        {
            CurrentText = message;
            Messages.Add(message);
        }
    }

    public enum DeviceContext
    {
        // Default: no device context known yet.
        NotSupported,
        Micro800,
    }

    public interface IFeatureConfigFileManager
    {
        void ExportConfiguration(string filePath);

        string GetXMLConfigFilePath();

        // A null path reloads from GetXMLConfigFilePath().
        void GetFromXMLFile(string filePath);
    }

    public static class MainWindowWrapper
    {
        public static IntPtr MainWindowHandle { get; set; }

        public static System.Windows.Forms.IWin32Window GetMainWindow()
        {
            return new WindowHandle(MainWindowHandle);
        }

        private class WindowHandle : System.Windows.Forms.IWin32Window
        {
            public WindowHandle(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
