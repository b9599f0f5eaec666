/*
 * Document manager that checks a project's stored engine version before loading it. A project
 * newer than the installed engine is refused, and an older or unversioned one is first backed up
 * to a sibling folder, which must succeed. After the base class loads the library, the load is
 * accepted only if one of its devices matches a cached controller template. Private helpers return
 * true to mean "abort the load" and false to continue, and GetProject returns null on every abort.
 */
namespace SELDALOR.Vsx.Standard
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using ISaGRAF.ISaGRAF5.Control.Iec61131;
    using SELDALOR.CCWShellUtilities;
    using SELDALOR.UI.Framework;
    using FenlevioAutomation.ConnectedComponentsWorkbench;
    using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
    using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
    using InfoModelBase = FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;

    /// <summary>
    /// Implementation for Expression Programming Ex Edition.
    /// </summary>
    [System.Runtime.InteropServices.Guid("922b248a-1dae-4e04-858f-12f211e95750")]
    public class Isa5DocumentManagerExpress : ISaGRAF.CCW.Core.Authoring.CcwDocumentManager
    {
        /// <summary>
        /// Passes the host service provider straight to the base manager.
        /// </summary>
        public Isa5DocumentManagerExpress(IServiceProvider host)
            : base(host) 
        { 
        }

        /// <summary>
        /// Create Express Library
        /// </summary>
        /// <param name="provider">Service Provider</param>
        /// <returns>Isa library</returns>
        ///
        public override Isa5Library CreateLibrary(IServiceProvider provider)
        {
            // Returns a new library object on each call rather than a shared one.
            return new SELDALOR.Micro800CamLibrary.Micro800CamLibrary(provider);
        }

        /// <summary>
        /// Loads the project.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The library</returns>
        public override Isa5Library GetProject(FileInfo file)
        {
            // The version check is skipped only when the engine version is unknown (null or
            // 0.0.0); the project then loads with no compatibility check or backup.
            Version camVersion = VersioningUtility.GetCAMEngineVersion();

            // Only Major, Minor and Build are tested for zero; Revision is ignored in the
            // unknown-version test.
            if (camVersion != null && (camVersion.Major != 0 || camVersion.Minor != 0 || camVersion.Build != 0))
            {
                // For a file at A\B\C\D\f the version is read from A\B\C\Controller.acfproj, two
                // folders above the file.
                Version camProjectVersion = VersioningUtility.GetCAMProjectVersion(Path.Combine(Directory.GetParent(file.FullName).Parent.FullName, "Controller.acfproj"));

                // Version compares component by component, so a project at 2.1.0 against an engine
                // at 2.0.5 is refused, while equal versions skip straight to loading.
                if (camProjectVersion != null && camProjectVersion > camVersion)
                {
                    CCWMessageBox.Show(SELDALOR.Micro800.Globalization.GeneralUtilitesRes.GeneralUtilitiesProjectDBVersionTooHighMessage, SELDALOR.Micro800.Globalization.PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                else if (camProjectVersion == null || camProjectVersion < camVersion)
                {
                    // A true result means the backup step failed or could not run, so loading
                    // stops.
                    if (this.GetFormerProjectToBackup(file, camProjectVersion))
                    {
                        return null;
                    }
                }
            }

            // If the base load yields null, the template check below fails and the invalid-device
            // warning is shown.
            Isa5Library library = base.GetProject(file);

            if (!this.IsControllerTemplateExist(library))
            {
                CCWMessageBox.Show(SELDALOR.Micro800.Globalization.GeneralUtilitesRes.GeneralUtilitiesInvalidDevice, SELDALOR.Micro800.Globalization.GeneralUtilitesRes.GeneralUtilitiesConnectedComponentsWorkbench, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
           
            return library;
        }

        /// <summary>
        /// Runs the backup steps in order and stops at the first failure: load the version table,
        /// map the project version (possibly null) to a version string, then copy the project
        /// folder.
        /// </summary>
        private bool GetFormerProjectToBackup(FileInfo file, Version projectVersion)
        {
            if (this.InitializeVersionData())
            {
                return true;
            }

            string versionNum = CCWVersionConfigParse.GetVersion(projectVersion);

            // A blank version string aborts without any dialog from this method.
            if (string.IsNullOrWhiteSpace(versionNum))
            {
                return true;
            }

            if (this.BackUpProjectVersion(file, versionNum))
            {
                return true;
            }

            return false;
        }

        private bool BackUpProjectVersion(FileInfo file, string versionNum)
        {
            DirectoryInfo projectFileDir = Directory.GetParent(file.FullName);

            // Four ancestor folders must exist; otherwise it aborts with no message.
            if (projectFileDir != null && projectFileDir.Parent != null && projectFileDir.Parent.Parent != null && projectFileDir.Parent.Parent.Parent != null)
            {
                // With the file at A\B\C\D\f, folder A\B is copied into A under a name such as
                // B_Backup_<version>.
                string srcDirPath = projectFileDir.Parent.Parent.FullName;
                string dirName = projectFileDir.Parent.Parent.Name;
                string path = projectFileDir.Parent.Parent.Parent.FullName;
                string dstDirPath = this.GetDirPath(path, dirName, versionNum);

                try
                {
                    if (CCWBackupDirectory.BackupDirectory(srcDirPath, dstDirPath))
                    {
                        // On success it returns false below, so the project goes on to load after
                        // the dialog.
                        this.ShowBackUpSuccessDialog(dstDirPath);
                    }
                    else
                    {
                        CCWMessageBox.Show(SELDALOR.Micro800.Globalization.ShellAndIFRes.VersionBackUpFailMessage, SELDALOR.Micro800.Globalization.PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return true;
                    }
                }
                catch
                {
                    CCWMessageBox.Show(SELDALOR.Micro800.Globalization.ShellAndIFRes.VersionBackUpFailMessage, SELDALOR.Micro800.Globalization.PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        private bool InitializeVersionData()
        {
            // The version table is a static shared across loads, so initialization runs only while
            // it is empty.
            if (CCWVersionConfigParse.versionNumHashtable.Count == 0)
            {
                if (!CCWVersionConfigParse.InitializeVersionInfo())
                {
                    CCWMessageBox.Show(SELDALOR.Micro800.Globalization.ShellAndIFRes.VersionInitializeFailMessage, SELDALOR.Micro800.Globalization.PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return true;
                }
            }

            return false;
        }

        private string GetDirPath(string path, string dirName, string versionNum)
        {
            // With dirName B and version 12, it tries B_Backup_12, then B_Backup_12(2),
            // B_Backup_12(3) and so on, until a name is free.
            int backupNumber = 1;
            string backUpDirPath = Path.Combine(path, string.Format(dirName + "_Backup_{0}", versionNum));

            while (Directory.Exists(backUpDirPath))
            {
                backupNumber++;
                backUpDirPath = Path.Combine(path, string.Format(dirName + "_Backup_{0}({1})", versionNum, backupNumber.ToString()));
            }

            return backUpDirPath;
        }

        private void ShowBackUpSuccessDialog(string dirPath)
        {
            string dirName = Path.GetFileName(dirPath);
            string message = string.Format(SELDALOR.Micro800.Globalization.ShellAndIFRes.VersionBackUpMessage, dirName);

            // From the command line no modal dialog is shown; the message goes to the Error List
            // under the Error category and BuildCompile instead.
            if (!DteCommandLineFlags.IsCommandExecutedFromCommandLine)
            {
                CCWMessageBox.Show(message, SELDALOR.Micro800.Globalization.PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            } 
            else 
            {
                FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.ErrorListWindowUtility.AddError(CCWBridgeManager.Instance.ErrorListProvider, Microsoft.VisualStudio.Shell.TaskErrorCategory.Error, Microsoft.VisualStudio.Shell.TaskCategory.BuildCompile, message);
            }
        }

        /// <summary>
        /// Returns true at the first device whose name maps to a CIP product ID with a cached
        /// controller template; a null library, null device list or no match gives false.
        /// </summary>
        private bool IsControllerTemplateExist(Isa5Library proj)
        {
            if (proj != null && proj.DeviceInfos != null)
            {
                foreach (ISaGRAF.Acf.Control.Network.IAcfDeviceInfo device in proj.DeviceInfos)
                {
                    InfoModelBase.CIPProductID cipId = SuperTDB.CIPProductIDFromTargetName(device.Name);
                    if (cipId != null)
                    {
                        if (SuperTDB.Instance.IsControllerTemplateCacheExist(cipId.UniqueKey))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
