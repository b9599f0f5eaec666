/*
 * Constants holding the numeric command, menu, submenu and toolbar identifiers of the package:
 * commands mostly sit in the 0x12xx range, the top-level menu at 0x1000, submenus from 0x2000 and
 * the connection toolbar at 0x3000. Changing a value changes which command or menu any lookup by
 * that number reaches.
 */
namespace SELDALOR.Vsx
{
    /// <summary>
    /// Command and menu identifiers of the VSPackage.
    /// </summary>
    internal static class PkgCmdIDList
    {
        /// <summary>
        /// Hex values run 0x1201 to 0x1209 and continue at 0x1210, so 0x120A to 0x120F are not used
        /// here.
        /// </summary>
        public const uint CmdidBuild = 0x1201;
        public const uint CmdidConnect = 0x1202;
        public const uint CmdidDisconnect = 0x1203;
        public const uint CmdidDownload = 0x1204;
        public const uint CmdidUpload = 0x1205;
        public const uint CmdidControllerChange = 0x1206;
        public const uint CmdidAxisMonitor = 0x1207;
        public const uint CmdidDiagnoseController = 0x1208;
        public const uint CmdidDiagnoseFault = 0x1209;
        public const uint CmdidDiagnoseCommunication = 0x1210; // 12 10 or 4624 
        public const uint CmdidSecureSetPassword = 0x1211;
        public const uint CmdidSecureChangePassword = 0x1212;
        public const uint CmdidSecureClearPassword = 0x1213;
        public const uint CmdidRunModeChange = 0x1214;
        public const uint CmdidRunModedownload = 0x1215;
        public const uint CmdidDataProtection = 0x1216;
        public const uint CmdidSecureCommunicationAccess = 0x1218;
        public const uint CmdidMemoryModuleBackupRestore = 0x1228;

        public const uint DeviceTopLevelMenu = 0x1000;
        public const uint DiagnoseSubMenu = 0x2000;
        public const uint SecureSubMenu = 0x2001;
        /// <summary>
        /// Declared among the menu IDs, yet its value 0x1217 falls inside the command range.
        /// </summary>
        public const uint CmdidCfgPageNavigation = 0x1217;
        public const uint RmdSubMenu = 0x2002;

        /// <summary>
        /// Uses the submenu range value 0x2003, right after RmdSubMenu.
        /// </summary>
        public const uint CmdidControlFlash = 0x2003;
        public const uint CmdIdConnectionToolbarProgramMode = 0x1219;
        public const uint CmdIdConnectionToolbarRunMode = 0x1220;
        public const uint CmdIdConnectionToolbarDiagnoseFault = 0x1221;
        public const uint CmdIdConnectionToolbarConnectToggle = 0x1222;
        public const uint CmdidConfigure = 0x1223;

        public const uint ConnectionToolbarController = 0x3000;

        /// <summary>
        /// Has the same value as DeviceTopLevelMenu, so code keyed only by the number cannot tell
        /// the two apart.
        /// </summary>
        public const uint Micro800ControllerToolbar = 0x1000;

        public const uint CmdidConnectionPath = 0x1224;
        public const uint CmdidFirmwareUpdate = 0x1225;
        /// <summary>
        /// Declared as int while every other identifier here is uint.
        /// </summary>
        public const int CmdidFirmwareReset = 0x1226;
    } 
}
