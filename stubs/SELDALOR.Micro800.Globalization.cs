// Stand-in for the workbench's resource classes (SELDALOR.Micro800.Globalization): texts and images the package shows.
using System;
using System.Collections.Generic;

namespace SELDALOR.Micro800.Globalization
{
    using static ResourceStandIn;

    // A text resource reads back as its own name; an image or icon resource is a blank placeholder.
    internal static class ResourceStandIn
    {
        public static string Text([System.Runtime.CompilerServices.CallerMemberName] string name = null) => name;

        public static System.Drawing.Image BlankImage() => new System.Drawing.Bitmap(16, 16);

        public static System.Drawing.Icon BlankIcon() => System.Drawing.Icon.FromHandle(new System.Drawing.Bitmap(16, 16).GetHicon());
    }

    public static class ShellAndIFRes
    {
        public static string DeviceCatalogControllersCaption => Text();
        public static string DeviceCatalogNoProjectFoundMessage => Text();
        public static string DiagnoseToolWindowTitleFormat => Text();
        public static System.Drawing.Icon FBDInterrupt => BlankIcon();
        public static System.Drawing.Icon FBDInterruptLocked => BlankIcon();
        public static System.Drawing.Icon FBlocksFolderClose => BlankIcon();
        public static System.Drawing.Icon FBlocksFolderOpen => BlankIcon();
        public static System.Drawing.Icon LDInterrupt => BlankIcon();
        public static System.Drawing.Icon LDInterruptLocked => BlankIcon();
        public static System.Drawing.Image Micro800 => BlankImage();
        public static System.Drawing.Image Micro810 => BlankImage();
        public static System.Drawing.Image Micro820 => BlankImage();
        public static System.Drawing.Image Micro830_10_16pt => BlankImage();
        public static System.Drawing.Image Micro850_24pt => BlankImage();
        public static System.Drawing.Image Micro870_24pt => BlankImage();
        public static string OnlyOneControllerProjectSupportedMessage => Text();
        public static System.Drawing.Icon ProgramsFolderClose => BlankIcon();
        public static System.Drawing.Icon ProgramsFolderOpen => BlankIcon();
        public static string ShellAndIFCancelCaption => Text();
        public static string ShellAndIFCatalogID => Text();
        public static string ShellAndIFControllerRevSelectCaption => Text();
        public static string ShellAndIFHelpCaption => Text();
        public static string ShellAndIFMajorRevCaption => Text();
        public static string ShellAndIFOKCaption => Text();
        public static string ShellAndIFUseLatestRevCaption => Text();
        public static System.Drawing.Icon STInterrupt => BlankIcon();
        public static System.Drawing.Icon STInterruptLocked => BlankIcon();
        public static System.Drawing.Icon UDFunctionClosed => BlankIcon();
        public static System.Drawing.Icon UDFunctionOpen => BlankIcon();
        public static string VAResolverGetResourceFromHabProMessage => Text();
        public static string VAResolverGetVaMessage => Text();
        public static string VAResolverResourceHandleMessage => Text();
        public static string VersionBackUpFailMessage => Text();
        public static string VersionBackUpMessage => Text();
        public static string VersionInitializeFailMessage => Text();
    }

    public static class PresentationAndUIRes
    {
        public static string BuildProjectStatusBarBuildFailedMessage => Text();
        public static string BuildProjectStatusBarBuildStartedMessage => Text();
        public static string BuildProjectStatusBarBuildSuccessedMessage => Text();
        public static string ChangedCipMotion => Text();
        public static string ChangedControllerNameDescription => Text();
        public static string ChangedDatalog => Text();
        public static string ChangedDataProtection => Text();
        public static string ChangedExpansionIO => Text();
        public static string ChangedFeedbackMotion => Text();
        public static string ChangedHSC => Text();
        public static string ChangedIOConfig => Text();
        public static string ChangedLogicOrMemoryConfiguration => Text();
        public static string ChangedModbusMapping => Text();
        public static string ChangedModbusTCPENIPFaultLog => Text();
        public static string ChangedPluginExpansion => Text();
        public static string ChangedPowerupBehavior820 => Text();
        public static string ChangedPowerupBehavior850 => Text();
        public static string ChangedRealTimeClock => Text();
        public static string ChangedRecipe => Text();
        public static string ChangedTrimpot => Text();
        public static string CloseProjectActionMessage => Text();
        public static string CloseProjectActionTitle => Text();
        public static string ComponentControllerCaption => Text();
        public static string ConfigurationDifferentCaption => Text();
        public static string ConnectedComponentsCaption => Text();
        public static string ConnectionConfigAxisMonitorCaption => Text();
        public static string ConnectToDeviceActionTitle => Text();
        public static string ControllerChangeProjectConversionLabel => Text();
        public static string ControllerProjectContentMismatch => Text();
        public static string DownloadAction => Text();
        public static string DownloadCurrentProject => Text();
        public static string DownloadUploadConfirmation => Text();
        public static string DownloadUploadFailed => Text();
        public static string DownloadUploadSucceeded => Text();
        public static string ErrorOutputMessageFormat => Text();
        public static string PreDownload_Message_Aborted => Text();
        public static string PreDownload_Message_BuildError => Text();
        public static string PreOnlineChange_Message_Aborted => Text();
        public static string PreOnlineChange_Message_BuildError => Text();
        public static string ProjectModifiedDuringDownloadMessage => Text();
        public static string RmcActionNameEnterRmc => Text();
        public static string RmcUncommittedChangesMessage => Text();
        public static string RmcUntestedChangesMessage => Text();
        public static string UploadAction => Text();
        public static string UploadProjectOverwrite => Text();
    }

    public static class GeneralUtilitesRes
    {
        public static string ControllerConnectionPermissionExceptionMessage => Text();
        public static string GeneralUtilitiesBuildWarningMsg => Text();
        public static string GeneralUtilitiesConnectedComponentsWorkbench => Text();
        public static string GeneralUtilitiesFileAccessException => Text();
        public static string GeneralUtilitiesInvalidDevice => Text();
        public static string GeneralUtilitiesInvalidFileFormatException => Text();
        public static string GeneralUtilitiesProjectDBVersionTooHighMessage => Text();
        public static string GeneralUtilitiesRedownloadConfirmation => Text();
        public static string GeneralUtilitiesTypeVersionExceptionConfigObj => Text();
        public static string GeneralUtilitiesTypeVersionExceptionManifest => Text();
    }

    public static class ControllerStatusRes
    {
        public static string ConnectionToolbarClickToConnectCaption => Text();
        public static string ConnectionToolbarClickToDisconnectCaption => Text();
        public static string ConnectionToolbarConnectCaption => Text();
        public static string ConnectionToolbarConnectedCaption => Text();
        public static string ConnectionToolbarDiagnoseFaultCaption => Text();
        public static string ConnectionToolbarDisconnectCaption => Text();
        public static string ConnectionToolbarDisconnectedCaption => Text();
        public static string ConnectionToolbarProgramModeCaption => Text();
        public static string ConnectionToolbarRunModeCaption => Text();
        public static string ControllerOutOfBoxUpload => Text();
        public static string DownloadISaGRAFErrorMessage => Text();
        public static string DownloadUploadManagerUserActionNameDownloadCaption => Text();
        public static string OperationUnableContinueMessage => Text();
        public static string UploadActionDisallowedError3 => Text();
        public static string UploadActionDisallowedError4 => Text();
        public static string UploadProjectVersionDifferentError => Text();
        public static string UploadProjectVersionDifferentError_Caption => Text();
        public static string VersionMismatchWithController => Text();
        public static string VersionMismatchWithControllerCaption => Text();
    }

    // Stand-in for the native project-database library: an in-memory table of databases
    // (path -> resources -> variables with addresses) that code fills with AddResource/AddVariable.
    // Handles are IntPtr values indexing into the table, 1-based; IntPtr.Zero means none.
    public static class HabProImport
    {
        public static class HabProInvoke
        {
            public struct str_AsPlcRD
            {
                public string szResourceName;
            }

            public struct str_HabPlcVD
            {
                public uint ulAddr;
            }

            private sealed class Database
            {
                public readonly List<Resource> Resources = new List<Resource>();
            }

            private sealed class Resource
            {
                public Database Owner;
                public string Name;
                public readonly Dictionary<string, uint> Variables = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            }

            private static readonly object sync = new object();
            private static readonly Dictionary<string, Database> databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
            private static readonly List<Database> openedDatabases = new List<Database>();
            private static readonly List<Resource> resources = new List<Resource>();

            // Adds a resource to the database at the given path (creating the database), if it is not there yet.
            public static void AddResource(string databasePath, string resourceName)
            {
                lock (sync)
                {
                    FindOrAddResource(databasePath, resourceName);
                }
            }

            // Adds or replaces a variable of a resource, creating the database and resource as needed.
            public static void AddVariable(string databasePath, string resourceName, string variableName, uint address)
            {
                lock (sync)
                {
                    FindOrAddResource(databasePath, resourceName).Variables[variableName] = address;
                }
            }

            public static IntPtr hplcOpen(string databasePath)
            {
                lock (sync)
                {
                    Database database;
                    if (databasePath == null || !databases.TryGetValue(databasePath, out database))
                    {
                        return IntPtr.Zero;
                    }

                    openedDatabases.Add(database);
                    return new IntPtr(openedDatabases.Count);
                }
            }

            public static IntPtr hplcGetFirstRes(IntPtr projectHandle)
            {
                lock (sync)
                {
                    Database database = Lookup(openedDatabases, projectHandle);
                    if (database == null || database.Resources.Count == 0)
                    {
                        return IntPtr.Zero;
                    }

                    return HandleOf(database.Resources[0]);
                }
            }

            public static IntPtr hplcGetNextRes(IntPtr resourceHandle)
            {
                lock (sync)
                {
                    Resource resource = Lookup(resources, resourceHandle);
                    if (resource == null)
                    {
                        return IntPtr.Zero;
                    }

                    List<Resource> siblings = resource.Owner.Resources;
                    int next = siblings.IndexOf(resource) + 1;
                    return next < siblings.Count ? HandleOf(siblings[next]) : IntPtr.Zero;
                }
            }

            public static bool asGetResDescription(IntPtr resourceHandle, ref str_AsPlcRD description)
            {
                lock (sync)
                {
                    Resource resource = Lookup(resources, resourceHandle);
                    if (resource == null)
                    {
                        return false;
                    }

                    description.szResourceName = resource.Name;
                    return true;
                }
            }

            public static bool hplcGetVarDescription(IntPtr resourceHandle, string variableName, ref str_HabPlcVD description)
            {
                lock (sync)
                {
                    Resource resource = Lookup(resources, resourceHandle);
                    uint address;
                    if (resource == null || variableName == null || !resource.Variables.TryGetValue(variableName, out address))
                    {
                        return false;
                    }

                    description.ulAddr = address;
                    return true;
                }
            }

            private static Resource FindOrAddResource(string databasePath, string resourceName)
            {
                Database database;
                if (!databases.TryGetValue(databasePath, out database))
                {
                    database = new Database();
                    databases.Add(databasePath, database);
                }

                Resource resource = database.Resources.Find(r => string.Equals(r.Name, resourceName, StringComparison.OrdinalIgnoreCase));
                if (resource == null)
                {
                    resource = new Resource { Owner = database, Name = resourceName };
                    database.Resources.Add(resource);
                    resources.Add(resource);
                }

                return resource;
            }

            private static IntPtr HandleOf(Resource resource)
            {
                return new IntPtr(resources.IndexOf(resource) + 1);
            }

            private static T Lookup<T>(List<T> table, IntPtr handle) where T : class
            {
                long index = handle.ToInt64() - 1;
                return index >= 0 && index < table.Count ? table[(int)index] : null;
            }
        }
    }
}
