/*
 * Gives the partial menu command service class the ids of the controller device command set, as an
 * enum whose members equal PkgCmdIDList values. It also provides a lookup that reaches the shell's
 * IVsProfferCommands service through the DTE object to find a command bar by command group and
 * menu id.
 */
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using System;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// The command ids and the command bar lookup of the Menu Command Service
    /// </summary>
    public partial class Micro800MenuCommandService
    {
        /// <summary>
        /// Command and menu identifiers of the controller device command set, with the values of PkgCmdIDList
        /// </summary>
        internal enum Controller_Device_MenuCommand : uint
        {
            /// <summary>
            /// Each member is an alias of a PkgCmdIDList constant, so casting a member to uint
            /// gives the same number the command table uses. The members named B_CCW_REPLACE_MENU_*
            /// map to submenu, toolbar or control flash ids rather than to the commands around
            /// them.
            /// </summary>
            Tools_Build_CCW = PkgCmdIDList.CmdidBuild,
            PROJECT_ConnectionPath_CCW = PkgCmdIDList.CmdidConnectionPath,
            PLC_Connect_CCW = PkgCmdIDList.CmdidConnect,
            PLC_Disconnect_CCW = PkgCmdIDList.CmdidDisconnect,
            PLC_Download_CCW = PkgCmdIDList.CmdidDownload,
            PLC_Upload = PkgCmdIDList.CmdidUpload,
            B_CCW_REPLACE_MENU_CTX_CONTROLLER_PARENT = PkgCmdIDList.SecureSubMenu,
            PLC_SecureSetPassword_CCW = PkgCmdIDList.CmdidSecureSetPassword,
            PLC_SecureChangePassword_CCW = PkgCmdIDList.CmdidSecureChangePassword,
            PLC_SecureClearPassword_CCW = PkgCmdIDList.CmdidSecureClearPassword,
            PLC_SecureCommunicationAccess_CCW = PkgCmdIDList.CmdidSecureCommunicationAccess,
            B_CCW_REPLACE_MENU_DEVICE_PARENT = PkgCmdIDList.DiagnoseSubMenu,
            B_CCW_REPLACE_MENU_DOC_CTX_DEVICE_PARENT = PkgCmdIDList.RmdSubMenu,
            Diagnostics_DiagnoseController = PkgCmdIDList.CmdidDiagnoseController,
            Diagnostics_DiagnoseFault = PkgCmdIDList.CmdidDiagnoseFault,
            Diagnostics_DiagnoseCommunication = PkgCmdIDList.CmdidDiagnoseCommunication,
            Diagnostics_AxisMonitor = PkgCmdIDList.CmdidAxisMonitor,
            Tools_ChangeController = PkgCmdIDList.CmdidControllerChange,
            Tools_DataProtection = PkgCmdIDList.CmdidDataProtection,
            GoToFeatureNavigation = PkgCmdIDList.CmdidCfgPageNavigation,
            B_CCW_REPLACE_MENU_DOC_CTX_CONTROLLER_PARENT = PkgCmdIDList.ConnectionToolbarController,
            PLC_DisconnectToolBar_CCW = PkgCmdIDList.CmdIdConnectionToolbarConnectToggle,
            PLC_ProgramModeToolBar_CCW = PkgCmdIDList.CmdIdConnectionToolbarProgramMode,
            PLC_RunModeToolBar_CCW = PkgCmdIDList.CmdIdConnectionToolbarRunMode,
            Diagnostics_DiagnoseFaultToolBar_CCW = PkgCmdIDList.CmdIdConnectionToolbarDiagnoseFault,
            ConfigureDeviceMenu = PkgCmdIDList.CmdidConfigure,
            B_CCW_REPLACE_MENU_PROJ_PARENT = PkgCmdIDList.CmdidControlFlash,
            Tools_FirmwareUpdate = PkgCmdIDList.CmdidFirmwareUpdate,
            Tools_FirmwareReset = PkgCmdIDList.CmdidFirmwareReset,
            Tools_BackupRestore = PkgCmdIDList.CmdidMemoryModuleBackupRestore,
        }

        /// <summary>
        /// Casts the DTE object to the COM IOleServiceProvider and asks it for IVsProfferCommands,
        /// passing that interface's GUID as both the service id and the interface id. This only
        /// works where the shell provides DTE as a global service; elsewhere dte is null and the
        /// QueryService call throws. The "as" cast gives null when the object found is not a
        /// CommandBar.
        /// </summary>
        private CommandBar FindCommandBar(Guid guidCmdGroup, uint menuID)
        {
            DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
            IOleServiceProvider serviceProvider = (IOleServiceProvider)dte;
            Guid guidVSService = typeof(IVsProfferCommands).GUID;
            Object ivsProfferCommandsObject;
            serviceProvider.QueryService(ref guidVSService, ref guidVSService, out ivsProfferCommandsObject);
            IVsProfferCommands ivsProfferCommands = (IVsProfferCommands)ivsProfferCommandsObject;

            return ivsProfferCommands.FindCommandBar(IntPtr.Zero, ref guidCmdGroup, menuID) as CommandBar;
        }
    }
}
