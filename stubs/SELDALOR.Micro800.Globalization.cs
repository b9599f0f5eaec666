// Stand-in for the workbench's resource classes (SELDALOR.Micro800.Globalization): texts and images the package shows.
using System;

namespace SELDALOR.Micro800.Globalization
{
    using static ResourceStandIn;

    /// <summary>
    /// Stand-in for the workbench's localized resources: a text resource reads back as its own name,
    /// and an image or icon resource is a blank placeholder.
    /// </summary>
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

    public class HabProImport
    {
        public static string HabProInvoke => Text();
        public class str_AsPlcRD { }
        public class str_HabPlcVD { }
        public class str_AsPlcRD { }
        public class str_HabPlcVD { }
        public class str_AsPlcRD { }
        public class str_HabPlcVD { }
        public class str_AsPlcRD { }
        public class str_HabPlcVD { }
        public class HabProInvoke { }
    }
}
