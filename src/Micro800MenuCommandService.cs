/*
 * Registers the controller and device commands with the shell's OleMenuCommandService, pairing
 * each with an invoke handler and usually a BeforeQueryStatus handler that recomputes Visible,
 * Enabled and Checked whenever the shell asks. Most query handlers hide their command outside the
 * controller context, then read the connected-controller, connection-presenter and device-metadata
 * singletons, and two helpers gather checks that several items share. Invoke handlers mostly
 * forward to a presenter action or open a window owned by the shell's main window.
 * InitCommandBarObjects caches the connection dropdown's CommandBar objects, which the toolbar
 * queries restyle, and that lookup is re-run whenever a COM property write throws.
 * InitializeCommands must run first, because the toggle query uses the service it stores.
 */
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using SELDALOR.Logger;
using SELDALOR.Micro800.Globalization;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using TorvaZa = FenlevioAutomation;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// This is Menu Command Service supporting Main Menu and Context Menu
    /// </summary>
    public partial class Micro800MenuCommandService
    {
        // The COM Service implemented in Visual Studio
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IOleServiceProvider
        {
            /// <summary>
            /// The GUID on this interface is the IID of the OLE IServiceProvider, so a shell object
            /// cast to it exposes QueryService directly. PreserveSig makes the call return the
            /// HRESULT as its int result instead of turning a failure code into an exception, so a
            /// caller must check it before using obj.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object obj);
        }
        #region PublicNonStatic

        /// <summary>
        /// Singleton getter
        /// </summary>
        public static Micro800MenuCommandService Instance { get; private set; }

        #endregion PublicNonStatic

        #region NonPublicProperty

        /// <summary>
        /// Set by InitializeCommands. ConnectionToolbarConnectToggleQuery calls FindCommand on it,
        /// so that query depends on InitializeCommands having run first.
        /// </summary>
        private OleMenuCommandService MenuService { get; set; }

        #endregion NonPublicProperty

        #region PublicNonStaticProperty

        /// <summary>
        /// Tells whether InitCommandBarObjects has finished its lookup, and the connect toggle
        /// query leaves the CommandBar objects alone while it is false. It is only a completion
        /// flag: true does not mean every cached button was found, because each lookup can return
        /// null.
        /// </summary>
        public bool ConnectionToolbarInitialized
        {
            get { return _connectionToolbarInitialized; }
            set { _connectionToolbarInitialized = value; }
        }

        #endregion PublicNonStaticProperty

        #region PublicNonStaticMethod

        /// <summary>
        /// Initialize Command objects by using the main menu service (Package Menu Service)
        /// </summary>
        /// <param name="menuservice">package parameter</param>
        public void InitializeCommands(OleMenuCommandService menuservice)
        {
            // Stored so the connect toggle query can later look up a command in the same service
            // that owns every command registered here.
            MenuService = menuservice;
            // The device top-level menu is registered directly rather than through the enum. It is shown
            // only in the controller context.
            CommandID commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.DeviceTopLevelMenu);

            var rmc_doc_ctx_ctrler_cmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            // The shell raises BeforeQueryStatus each time it is about to show an item, so
            // visibility follows the current context instead of being fixed at registration.
            rmc_doc_ctx_ctrler_cmd.BeforeQueryStatus += CCWinSupportedDeviceContextQuery;
            // The service keys commands by CommandID, and adding a second command with an ID that
            // is already present throws, so each ID in this method must appear once.
            menuservice.AddCommand(rmc_doc_ctx_ctrler_cmd);
            // Main Menu and Controller Context Menu
            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.Tools_Build_CCW);
            // Build stays visible in the controller context and is enabled only by the
            // controller's EnableBuild flag (see BuildMenuQuery).
            var BuildMenuCmd = new OleMenuCommand(BuildMenuInvoke, commandID);
            BuildMenuCmd.BeforeQueryStatus += BuildMenuQuery;
            menuservice.AddCommand(BuildMenuCmd);

            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.PROJECT_ConnectionPath_CCW);

            var ConnectionPathMenuCmd = new OleMenuCommand(ConnectionPathMenuInvoke, commandID);
            ConnectionPathMenuCmd.BeforeQueryStatus += ConnectionPathMenuQuery;
            menuservice.AddCommand(ConnectionPathMenuCmd);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_Connect_CCW);
            // Connect and Disconnect both invoke ToggleOnlineAction. Their query handlers key
            // visibility on IsOnline in opposite directions, so at most one of the two is visible
            // at a time.
            var online_Connect_CCW = new OleMenuCommand(ConnectionMenuInvoke, commandID);
            online_Connect_CCW.BeforeQueryStatus += ConnectMenuQuery;
            menuservice.AddCommand(online_Connect_CCW);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_Disconnect_CCW);
            var online_DISConnect_CCW = new OleMenuCommand(DisconnectionMenuInvoke, commandID);
            online_DISConnect_CCW.BeforeQueryStatus += DisconnectMenuQuery;
            menuservice.AddCommand(online_DISConnect_CCW);

            commandID =
                 new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                     (int)Controller_Device_MenuCommand.PLC_Download_CCW);
            // Download and Upload also go grey while RmdFacade.IsInRmc reports true.
            var Download_CCW = new OleMenuCommand(DownloadMenuInvoke, commandID);
            Download_CCW.BeforeQueryStatus += DownloadMenuQuery;
            menuservice.AddCommand(Download_CCW);

            commandID =
                 new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                     (int)Controller_Device_MenuCommand.PLC_Upload);
            var Upload_CCW = new OleMenuCommand(UploadMenuInvoke, commandID);
            Upload_CCW.BeforeQueryStatus += UploadMenuQuery;
            menuservice.AddCommand(Upload_CCW);

            // This parent and the device parent registered a few lines below share
            // CCWinControllerContextMenuQuery, so both appear and enable together on the context
            // alone.
            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_CTX_CONTROLLER_PARENT));

            var rmc_ctx_ctrler_cmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            rmc_ctx_ctrler_cmd.BeforeQueryStatus += CCWinControllerContextMenuQuery;
            menuservice.AddCommand(rmc_ctx_ctrler_cmd);
            #region Secure Menu

            // The four secure items below take their visibility from SecureAction.IsAvailable, but
            // each is enabled by its own presenter action plus the shared in-progress gate.
            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_SecureSetPassword_CCW);
            var SecureSetPassword_CCW = new OleMenuCommand(SecureSetPasswordMenuInvoke, commandID);
            SecureSetPassword_CCW.BeforeQueryStatus += SecureSetPasswordMenuQuery;
            menuservice.AddCommand(SecureSetPassword_CCW);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_SecureChangePassword_CCW);
            var SecureChangePassword_CCW = new OleMenuCommand(SecureChangePasswordMenuInvoke, commandID);
            SecureChangePassword_CCW.BeforeQueryStatus += SecureChangePasswordMenuQuery;
            menuservice.AddCommand(SecureChangePassword_CCW);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_SecureClearPassword_CCW);
            var SecureClearPassword_CCW = new OleMenuCommand(SecureClearPasswordMenuInvoke, commandID);
            SecureClearPassword_CCW.BeforeQueryStatus += SecureClearPasswordMenuQuery;
            menuservice.AddCommand(SecureClearPassword_CCW);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_SecureCommunicationAccess_CCW);
            var SecureCommunicationAccess_CCW = new OleMenuCommand(SecureCommunicationAccessMenuInvoke, commandID);
            SecureCommunicationAccess_CCW.BeforeQueryStatus += SecureCommunicationAccessMenuQuery;
            menuservice.AddCommand(SecureCommunicationAccess_CCW);

            #endregion Secure Menu

            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_DEVICE_PARENT));

            var rmc_ctx_device_cmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            rmc_ctx_device_cmd.BeforeQueryStatus += CCWinControllerContextMenuQuery;
            menuservice.AddCommand(rmc_ctx_device_cmd);

            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_DOC_CTX_DEVICE_PARENT));

            // Unlike the other parents, this submenu also needs the feature checks in
            // QueryRmdSubMenuStatus.
            var rmc_doc_ctx_device_cmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            rmc_doc_ctx_device_cmd.BeforeQueryStatus += QueryRmdSubMenuStatus;

            menuservice.AddCommand(rmc_doc_ctx_device_cmd);

            commandID =
                  new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                      (int)Controller_Device_MenuCommand.Diagnostics_DiagnoseController);
            // The three diagnose items require a connected, online controller with Debugging set
            // before they can be enabled.
            var ControllerDiagnoseMenuCmd = new OleMenuCommand(DiagnoseControllerMenuInvoke, commandID);
            ControllerDiagnoseMenuCmd.BeforeQueryStatus += DiagnoseControllerMenuQuery;
            menuservice.AddCommand(ControllerDiagnoseMenuCmd);

            commandID =
                  new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                      (int)Controller_Device_MenuCommand.Diagnostics_DiagnoseFault);
            var FaultDiagnoseMenuCmd = new OleMenuCommand(DiagnoseFaultMenuInvoke, commandID);
            FaultDiagnoseMenuCmd.BeforeQueryStatus += DiagnoseFaultMenuQuery;
            menuservice.AddCommand(FaultDiagnoseMenuCmd);

            commandID =
                  new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                      (int)Controller_Device_MenuCommand.Diagnostics_DiagnoseCommunication);
            var CommunicationDiagnoseMenuCmd = new OleMenuCommand(DiagnoseCommunicationMenuInvoke, commandID);
            CommunicationDiagnoseMenuCmd.BeforeQueryStatus += DiagnoseCommunicationMenuQuery;
            menuservice.AddCommand(CommunicationDiagnoseMenuCmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.Diagnostics_AxisMonitor);
            var AxisMonitorMenuCmd = new OleMenuCommand(AxisMonitorMenuInvoke, commandID);
            AxisMonitorMenuCmd.BeforeQueryStatus += AxisMonitorMenuQuery;
            menuservice.AddCommand(AxisMonitorMenuCmd);

            commandID =
                  new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                      (int)Controller_Device_MenuCommand.Tools_ChangeController);
            var ChangeControllerMenuCmd = new OleMenuCommand(ChangeControllerMenuInvoke, commandID);
            ChangeControllerMenuCmd.BeforeQueryStatus += ChangeControllerMenuQuery;
            menuservice.AddCommand(ChangeControllerMenuCmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.Tools_DataProtection);
            var DataProtectionMenuCmd = new OleMenuCommand(DataProtectionMenuInvoke, commandID);
            DataProtectionMenuCmd.BeforeQueryStatus += DataProtectionMenuQuery;
            menuservice.AddCommand(DataProtectionMenuCmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.GoToFeatureNavigation);
            // A ParametersDescription of "$" tells the shell that the command accepts an argument
            // string, which NavigationMenuInvoke reads from OleMenuCmdEventArgs.InValue. No
            // BeforeQueryStatus handler is attached, so the command keeps OleMenuCommand's default
            // state.
            var NavigationMenuCmd = new OleMenuCommand(NavigationMenuInvoke, commandID);
            NavigationMenuCmd.ParametersDescription = "$";
            menuservice.AddCommand(NavigationMenuCmd);

            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_DOC_CTX_CONTROLLER_PARENT));

            // The connection dropdown parent has no query handler. Its Checked flag is set from
            // ConnectionToolbarConnectToggleQuery, and GetConnectionDropdown finds the popup by
            // this same ID.
            var connectionToolbarParentCmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            menuservice.AddCommand(connectionToolbarParentCmd);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_DisconnectToolBar_CCW);
            // The four toolbar commands below are the buttons that InitCommandBarObjects caches by
            // these IDs. Their query handlers also rewrite captions and pictures on those
            // CommandBar buttons.
            var connectionToolbarConnectToggleMenuCmd = new OleMenuCommand(ConnectionToolbarConnectToggleInvoke, commandID);
            connectionToolbarConnectToggleMenuCmd.BeforeQueryStatus += ConnectionToolbarConnectToggleQuery;
            menuservice.AddCommand(connectionToolbarConnectToggleMenuCmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.PLC_ProgramModeToolBar_CCW);
            var connectionToolbarProgramModeMenuCmd = new OleMenuCommand(ConnectionToolbarProgramModeInvoke, commandID);
            connectionToolbarProgramModeMenuCmd.BeforeQueryStatus += ConnectionToolbarProgramModeQuery;
            menuservice.AddCommand(connectionToolbarProgramModeMenuCmd);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.PLC_RunModeToolBar_CCW);
            var connectionToolbarRunModeMenuCmd = new OleMenuCommand(ConnectionToolbarRunModeInvoke, commandID);
            connectionToolbarRunModeMenuCmd.BeforeQueryStatus += ConnectionToolbarRunModeQuery;
            menuservice.AddCommand(connectionToolbarRunModeMenuCmd);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.Diagnostics_DiagnoseFaultToolBar_CCW);
            var connectionToolbarDiagnoseFaultMenuCmd = new OleMenuCommand(ConnectionToolbarDiagnoseFaultInvoke, commandID);
            connectionToolbarDiagnoseFaultMenuCmd.BeforeQueryStatus += ConnectionToolbarDiagnoseFaultQuery;
            menuservice.AddCommand(connectionToolbarDiagnoseFaultMenuCmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.ConfigureDeviceMenu);
            var configureDeviceMenuCmd = new OleMenuCommand(ConfigureDeviceMenuInvoke, commandID);
            configureDeviceMenuCmd.BeforeQueryStatus += ConfigureDeviceMenuQuery;
            menuservice.AddCommand(configureDeviceMenuCmd);

            // This is the parent of the firmware items. ControlFlashMenuQuery shows it whenever
            // ValidateAndCoerceSecureMenuStatus passes, so with a simulator target it stays
            // visible but disabled.
            commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_PROJ_PARENT));

            var rmc_ctrler_parent_cmd = new OleMenuCommand(DoNothingMenuInvoke, commandID);
            rmc_ctrler_parent_cmd.BeforeQueryStatus += ControlFlashMenuQuery;

            menuservice.AddCommand(rmc_ctrler_parent_cmd);

            commandID =
                    new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)Controller_Device_MenuCommand.Tools_FirmwareUpdate);
            // Firmware update and firmware reset pass false to ValidateAndCoerceSecureMenuStatus,
            // so with a simulator target they are hidden rather than only greyed.
            var FirmwareUpdateMenuCmd = new OleMenuCommand(FirmwareUpdateMenuInvoke, commandID);
            FirmwareUpdateMenuCmd.BeforeQueryStatus += FirmwareUpdateMenuQuery;
            menuservice.AddCommand(FirmwareUpdateMenuCmd);

            commandID =
                  new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                      (int)Controller_Device_MenuCommand.Tools_FirmwareReset);
            var FirmwareResetMenuCmd = new OleMenuCommand(FirmwareResetMenuInvoke, commandID);
            FirmwareResetMenuCmd.BeforeQueryStatus += FirmwareResetMenuQuery;
            menuservice.AddCommand(FirmwareResetMenuCmd);

            commandID =
                   new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                       (int)Controller_Device_MenuCommand.Tools_BackupRestore);
            // Backup/restore is hidden for the device kinds checked in BackupRestoreMenuQuery, and
            // otherwise enabled by the shared gate and the RMD status.
            var backupRestoreMenuCmd = new OleMenuCommand(BackupRestoreMenuInvoke, commandID);
            backupRestoreMenuCmd.BeforeQueryStatus += BackupRestoreMenuQuery;
            menuservice.AddCommand(backupRestoreMenuCmd);
        }

        /// <summary>
        /// Rebuilds the cached dropdown objects from scratch. The flag is cleared and the fields
        /// are nulled first, so if a lookup throws partway the flag stays false and no reference
        /// from an earlier lookup survives past the point of failure. Each
        /// GetConnectionDropdownItem call repeats the popup search, so the toolbar is walked five
        /// times. The toolbar query handlers call this method from their catch blocks.
        /// </summary>
        public void InitCommandBarObjects()
        {
            ConnectionToolbarInitialized = false;
            connectionToolbarPopup = null;
            connectionToolbarConnectButton = null;
            connectionToolbarRunModeButton = null;
            connectionToolbarProgramModeButton = null;
            connectionToolbarDiagnoseFaultButton = null;

            connectionToolbarPopup = GetConnectionDropdown();
            connectionToolbarConnectButton = GetConnectionDropdownItem((uint)Controller_Device_MenuCommand.PLC_DisconnectToolBar_CCW);
            connectionToolbarRunModeButton = GetConnectionDropdownItem((uint)Controller_Device_MenuCommand.PLC_RunModeToolBar_CCW);
            connectionToolbarProgramModeButton = GetConnectionDropdownItem((uint)Controller_Device_MenuCommand.PLC_ProgramModeToolBar_CCW);
            connectionToolbarDiagnoseFaultButton = GetConnectionDropdownItem((uint)Controller_Device_MenuCommand.Diagnostics_DiagnoseFaultToolBar_CCW);

            // The flag is set once all five lookups have returned, even if some of them returned
            // null.
            ConnectionToolbarInitialized = true;
        }

        /// <summary>
        /// Shows and enables the item on the controller context alone. No controller or presenter
        /// state is consulted.
        /// </summary>
        private void CCWinSupportedDeviceContextQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            menu.Visible = Utility.IsMicro800Context();
            menu.Enabled = menu.Visible;
        }

        /// <summary>
        /// This is the invoke handler for parent entries that only host submenus, so clicking them
        /// does nothing.
        /// </summary>
        private void DoNothingMenuInvoke(object sender, EventArgs e)
        {
            //Intentionally do NOTHING Invoke
        }

        /// <summary>
        /// This is the main function to do the Actual Status update of the Main Menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BuildMenuQuery(object sender, System.EventArgs e)
        {
            var menu = sender as OleMenuCommand;
            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            // Inside the context Build is always visible. Only Enabled depends on the controller,
            // and with no controller instance Build is greyed out.
            menu.Visible = true;
            //Make 'Build' disabled(SAGC functionality) unless it is in Program mode
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                menu.Enabled = Micro800Controller.ConnectedController.Instance.EnableBuild;
            }
            else
            {
                menu.Enabled = false;
            }
        }

        /// <summary>
        /// The controller is checked again at invoke time, so a click with no controller instance
        /// does nothing.
        /// </summary>
        private void BuildMenuInvoke(object sender, System.EventArgs e)
        {
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                DTECommandsUtility.ExecuteBuild();
            }
        }

        private void ConnectMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                // Connect is visible only while the controller is offline, and it is hidden as
                // well when there is no controller instance.
                menu.Visible = !Micro800Controller.ConnectedController.Instance.IsOnline;
            }
            else
            {
                menu.Visible = false;
            }

            // Enabled follows Visible and is also cleared while a solution build is in progress.
            menu.Enabled = menu.Visible && (Utility.GetBuildState() != vsBuildState.vsBuildStateInProgress);
        }

        private void ConnectionPathMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            menu.Visible = true;
            // Inside the context the connection path item stays visible. It is enabled only when
            // the controller is offline and no build is running, and with no controller it is
            // greyed out.
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                menu.Enabled = !Micro800Controller.ConnectedController.Instance.IsOnline && (Utility.GetBuildState() != vsBuildState.vsBuildStateInProgress);
            }
            else
            {
                menu.Enabled = false;
            }
        }

        /// <summary>
        /// Invocation of Connection Path menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionPathMenuInvoke(object sender, System.EventArgs e)
        {
            //We need have another model for the plugin to open the Configuration Page Smoothly.
            TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView.ConnectionPathViewModel gotoConfigPageModel = new TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.DeviceView.ConnectionPathViewModel();
            var eventArgs = e as OleMenuCmdEventArgs;
            if (eventArgs != null && eventArgs.InValue != null && !String.IsNullOrWhiteSpace(eventArgs.InValue.ToString()))
            {
                gotoConfigPageModel.ConnectionPath = eventArgs.InValue.ToString();
                return;
            }
            // Shows the connection path window modally. The WindowInteropHelper on the next line
            // gives the WPF window the shell's main window handle as its owner.
            var connectionWindow = new SELDALOR.Micro800DeviceView.ConnectionPathWindow(gotoConfigPageModel);
            WindowInteropHelper helper = new WindowInteropHelper(connectionWindow) { Owner = MainWindowWrapper.GetMainWindow().Handle };
            connectionWindow.ShowModal();
        }

        /// <summary>
        /// Method which defines what happens when the main menu item to connect is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionMenuInvoke(object sender, System.EventArgs e)
        {
            // Nothing happens if the connection presenter singleton has not been created.
            // Otherwise the device window is shown before the online toggle runs.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                Utility.ShowMicro800DeviceWindow();
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        private void DownloadMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            menu.Visible = true;
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                // Download needs the controller's EnableDownload flag, and RmdFacade.IsInRmc must
                // report false.
                menu.Enabled = Micro800Controller.ConnectedController.Instance.EnableDownload && !RunModeDownload.RmdFacade.IsInRmc();
            }
            else
            {
                menu.Enabled = false;
            }
        }

        private void DownloadMenuInvoke(object sender, System.EventArgs e)
        {
            var eventArgs = e as OleMenuCmdEventArgs;
            if (eventArgs != null && eventArgs.InValue != null && !String.IsNullOrWhiteSpace(eventArgs.InValue.ToString()))
            {
                // Any non-blank argument puts the download into command-line mode. The argument is
                // split on spaces with empty entries dropped, so "True false TRUE abc" gives four
                // tokens: run after download true, download with project values false, apply comm
                // settings true, and password "abc". Each token is compared with "True" ignoring
                // case, so any other text reads as false.
                DteCommandLineFlags.IsCommandExecutedFromCommandLine = true;
                var commandLineArgument = eventArgs.InValue.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // With fewer than three tokens, the three mode flags are not assigned here and
                // keep whatever values DteCommandLineFlags already held.
                if (commandLineArgument.Count() >= 3)
                {
                    DteCommandLineFlags.IsSwitchToRunModeAfterDownload = commandLineArgument[0].Equals("True", StringComparison.OrdinalIgnoreCase);
                    DteCommandLineFlags.IsDownloadWithProjectValue = commandLineArgument[1].Equals("True", StringComparison.OrdinalIgnoreCase);
                    DteCommandLineFlags.IsApplyCommSetting = commandLineArgument[2].Equals("True", StringComparison.OrdinalIgnoreCase);
                }
                // The password is taken only from the fourth token and is set to null when there
                // are three tokens or fewer. Any further tokens are ignored.
                DteCommandLineFlags.ControllerPassword = commandLineArgument.Count() >= 4 ? commandLineArgument[3] : null;
            }
            else
            {
                // A plain menu click clears only IsCommandExecutedFromCommandLine. The other
                // DteCommandLineFlags values are left as they were.
                DteCommandLineFlags.IsCommandExecutedFromCommandLine = false;
            }
            // ExecuteDownload takes no arguments, so the static flags set above are how this
            // handler passes on the parsed options.
            SELDALOR.CCWShellUtilities.Micro800Utility.ExecuteDownload();
        }

        /// <summary>
        /// Function of menu invocation called by the main menu item to disconnect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisconnectionMenuInvoke(object sender, System.EventArgs e)
        {
            // This uses the same ToggleOnlineAction as ConnectionMenuInvoke, but it does not open
            // the device window first.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        /// <summary>
        /// Query status for the Disconnect Menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisconnectMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            if (Micro800Controller.ConnectedController.Instance != null)
            {
                // This is the mirror of ConnectMenuQuery: the item is visible only while the
                // controller is online.
                menu.Visible = Micro800Controller.ConnectedController.Instance.IsOnline;
            }
            else
            {
                menu.Visible = false;
            }

            // Enabled needs the shared in-progress gate, which is stricter than the build-only
            // check that Connect uses.
            menu.Enabled = menu.Visible && IsNotUploadNotDownloadNotBuildInProgress();
        }

        private void CCWinControllerContextMenuQuery(object sender, System.EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            // Same rule as CCWinSupportedDeviceContextQuery. It serves both the controller and the
            // device context parents.
            menu.Visible = Utility.IsMicro800Context();
            menu.Enabled = menu.Visible;
        }



        private void ControlFlashMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            // When the helper returns false it has already set the state: hidden outside the
            // context, or visible but disabled for a simulator. Only a true result reaches the
            // unconditional show-and-enable below.
            if (!ValidateAndCoerceSecureMenuStatus(menu))
            {
                return;
            }
            menu.Visible = true;
            menu.Enabled = true;
        }

        private void UploadMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            menu.Visible = true;
            if (Micro800Controller.ConnectedController.Instance != null)
            {
                // Upload needs the controller's EnableUpload flag, and RmdFacade.IsInRmc must
                // report false. With no controller the item is visible but disabled.
                menu.Enabled = (Micro800Controller.ConnectedController.Instance.EnableUpload) && !RunModeDownload.RmdFacade.IsInRmc();
            }
            else
            {
                menu.Enabled = false;
            }
        }

        private void UploadMenuInvoke(object sender, System.EventArgs e)
        {
            SELDALOR.CCWShellUtilities.Micro800Utility.ExecuteUpload(false);
        }

        private void SecureSetPasswordMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu))
            {
                return;
            }

            // Visibility comes from SecureAction and enablement from SetPasswordAction, so the
            // item can be shown but greyed. With no presenter, both are cleared.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                menu.Visible = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SetPasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menu.Visible = false;
                menu.Enabled = false;
            }
        }

        private void SecureSetPasswordMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SetPasswordAction.ExecuteIfAvailable();
            }
        }

        private void SecureChangePasswordMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu))
            {
                return;
            }

            // Same split as set password: SecureAction gives visibility and ChangePasswordAction
            // gives enablement, together with the shared gate.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                menu.Visible = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ChangePasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menu.Visible = false;
                menu.Enabled = false;
            }
        }

        private void SecureChangePasswordMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ChangePasswordAction.ExecuteIfAvailable();
            }
        }

        private void SecureClearPasswordMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu))
            {
                return;
            }

            // Same split again, with ClearPasswordAction deciding enablement.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                menu.Visible = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ClearPasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menu.Visible = false;
                menu.Enabled = false;
            }
        }

        /// <summary>
        /// This is a shared precheck that returns true only when the caller should go on computing
        /// state: the menu is non-null, the code is in the controller context, and
        /// SuperTDB.Instance.IsSimulator is false. On a false result it has already set Visible and
        /// Enabled, so callers just return. The visible argument chooses between showing the item
        /// greyed for a simulator (true, the default) and hiding it (false, which the firmware
        /// items use). Example: for a simulator with visible false, Visible and Enabled both end up
        /// false.
        /// </summary>
        public bool ValidateAndCoerceSecureMenuStatus(OleMenuCommand menu, bool visible = true)
        {
            if (menu == null)
            {
                return false;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return false;
            }
            // This runs after the context test, so the metadata singleton is read only inside the
            // context.
            if (TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsSimulator)
            {
                menu.Visible = visible;
                menu.Enabled = false;
                return false;
            }
            return true;
        }

        private void SecureClearPasswordMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ClearPasswordAction.ExecuteIfAvailable();
            }
        }

        private void SecureCommunicationAccessMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.CommunicationAccessAction.ExecuteIfAvailable();
            }
        }

        private void SecureCommunicationAccessMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            // Unlike the other three secure items, this query does not go through
            // ValidateAndCoerceSecureMenuStatus, so the simulator rule does not apply to
            // communication access.
            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                menu.Visible = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.CommunicationAccessAction.IsAvailable &&
                                    IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menu.Visible = false;
                menu.Enabled = false;
            }
        }

        private void AxisMonitorMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            // The item is hidden and disabled when the device metadata says axis monitoring is
            // unsupported, without reading any connection state.
            menu.Visible = TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsAxisMonitorSupported;
            if (!menu.Visible)
            {
                menu.Enabled = false;
                return;
            }

            // Visible is then recomputed from the connection: it needs a controller instance that
            // is connected and online. Enabled comes separately from the presenter's
            // IsAxisMonitorEnabled, so it can be true while the item is hidden.
            menu.Visible = Micro800Controller.ConnectedController.Instance != null && Micro800Controller.ConnectedController.Instance.IsConnected() && Micro800Controller.ConnectedController.Instance.IsOnline;
            menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null && TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.IsAxisMonitorEnabled();
        }

        private void AxisMonitorMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.AxisMonitorAction.ExecuteIfAvailable();
            }
        }

        private void DiagnoseControllerMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            // Visible needs a connected, online controller. Enabled needs the presenter's
            // ControllerDiagnoseAction, the shared gate and the controller's Debugging flag.
            menu.Visible = Micro800Controller.ConnectedController.Instance.IsConnected() && Micro800Controller.ConnectedController.Instance.IsOnline;
            menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ControllerDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress() && (Micro800Controller.ConnectedController.Instance.Debugging);
        }

        private void DiagnoseControllerMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ControllerDiagnoseAction.ExecuteIfAvailable();
            }
        }

        private void DiagnoseFaultMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            // Same rule as diagnose controller, with FaultDiagnoseAction deciding availability.
            menu.Visible = Micro800Controller.ConnectedController.Instance.IsConnected() && Micro800Controller.ConnectedController.Instance.IsOnline;
            menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.FaultDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress() && (Micro800Controller.ConnectedController.Instance.Debugging);
        }

        private void DiagnoseFaultMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.FaultDiagnoseAction.ExecuteIfAvailable();
            }
        }

        private void DiagnoseCommunicationMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }

            // The first gate is IsCommunicationDiagnoseAvailable. When it is false the item is
            // hidden without reading the controller.
            menu.Visible = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.CommonDiagnoseFunction.IsCommunicationDiagnoseAvailable();
            if (!menu.Visible)
            {
                menu.Enabled = false;
                return;
            }

            menu.Visible = Micro800Controller.ConnectedController.Instance.IsConnected() && Micro800Controller.ConnectedController.Instance.IsOnline;
            menu.Enabled = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.NetworkDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress() && (Micro800Controller.ConnectedController.Instance.Debugging);

            // The simulator check runs last and overrides the Enabled value computed above. The
            // visibility computed above is kept.
            if (TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsSimulator)
            {
                menu.Enabled = false;
            }
        }

        private void DiagnoseCommunicationMenuInvoke(object sender, System.EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.NetworkDiagnoseAction.ExecuteIfAvailable();
            }
        }

        private void QueryRmdSubMenuStatus(object sender, EventArgs e)
        {
            OleMenuCommand menu = sender as OleMenuCommand;
            if (menu == null)
            {
                return;
            }

            // All three conditions must hold, and Enabled mirrors Visible. Because &&
            // short-circuits, the RmdFacade checks run only inside the controller context.
            menu.Visible = Utility.IsMicro800Context()
                            && RunModeDownload.RmdFacade.IsRmdFeatureExistingInDevice()
                            && RunModeDownload.RmdFacade.IsDeveloperEdition();
            menu.Enabled = menu.Visible;
        }

        private void ChangeControllerMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            menu.Visible = true;

            // If the target controller is 810, we do not need to show the change controller menu
            if (TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsMicro810)
            {
                // This return leaves Enabled untouched, so it keeps whatever value the command
                // last had.
                menu.Visible = false;
                return;
            }

            // Without write permission the item is visible but disabled.
            if (!ShellInterop.Permission.HasWritePermissions())
            {
                menu.Enabled = false;
                return;
            }
            // Otherwise the item is enabled only when the controller is offline, not debugging, no
            // build is running, and the RMD status querier reports that it is not in RMD.
            menu.Enabled = !SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnline &&
                            !SELDALOR.Micro800Controller.ConnectedController.Instance.Debugging &&
                            (Utility.GetBuildState() != vsBuildState.vsBuildStateInProgress) &&
                            !RunModeDownload.RmdFacade.GetRmdStatusQuerier().IsInRmd();
        }

        private void ChangeControllerMenuInvoke(object sender, System.EventArgs e)
        {
            TorvaZa.ConnectedComponentsWorkbench.ControllerChange.ControllerChangeManager.Instance.ExecuteChangeControllerCommand();
        }

        private void DataProtectionMenuQuery(object sender, System.EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            menu.Visible = true;
            menu.Enabled = true;

            // Enabled has already been set to true. When data protection is unsupported, only
            // Visible is cleared.
            if (!TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsDataProtectionSupported)
            {
                menu.Visible = false;
                return;
            }
        }

        private void DataProtectionMenuInvoke(object sender, System.EventArgs e)
        {
            new TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI.DataProtectionPageCreator().ShowDataProtectionWindow();
        }

        /// <summary>
        /// This Menu Command handler is fired For the CCWNavigation to the Feature Page (GoTo Feature Page)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationMenuInvoke(object sender, System.EventArgs e)
        {
            var eventArgs = e as OleMenuCmdEventArgs;

            // The argument comes from the "$" ParametersDescription given at registration. A
            // missing or blank argument ends the call without changing the selection or showing
            // any window.
            if (eventArgs == null)
            {
                return;
            }
            string pageNum = eventArgs.InValue == null ? null : eventArgs.InValue.ToString();
            if (string.IsNullOrWhiteSpace(pageNum))
            {
                return;
            }
            // The raw argument string is passed unchanged as the new value of
            // FeatureSelectionProp, and the device window is shown after the selection changes.
            TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SelectionPresenter.Instance.ChangeValue(TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SelectionPresenter.Instance.FeatureSelectionProp, pageNum);
            Utility.ShowMicro800DeviceWindow();
        }

        private void ConnectionToolbarConnectToggleQuery(object sender, System.EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            // The item starts visible but disabled, and every early return below leaves it in that
            // state.
            menu.Enabled = false;
            menu.Visible = true;

            //Update Hover text of command
            CommandID commandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)(
                 Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_DOC_CTX_CONTROLLER_PARENT));
            // Looks up the dropdown parent command registered in InitializeCommands so its Checked
            // flag can mirror the online state. A null result is tolerated by the checks further
            // down.
            MenuCommand cmdListMicroMenu = MenuService.FindCommand(commandID);

            // Until InitCommandBarObjects has completed, only the command state above is set and
            // the CommandBar objects are not touched.
            if (!ConnectionToolbarInitialized)
            {
                return;
            }

            // Writing the disconnected captions also serves as a probe. If a cached COM object is
            // unusable, or is null, the write throws, the catch rebuilds the cache, and the method
            // gives up only when the popup or the connect button still cannot be found.
            try
            {
                connectionToolbarPopup.Caption = ControllerStatusRes.ConnectionToolbarDisconnectedCaption;
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarConnectCaption;
            }
            catch (Exception)
            {
                InitCommandBarObjects();
                if (connectionToolbarPopup == null || connectionToolbarConnectButton == null)
                {
                    return;
                }
            }

            // The default look is disconnected, and it stays that way outside the context or when
            // there is no controller instance.
            connectionToolbarConnectButton.Picture = picConnectionToolbarDisconnected;
            connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToConnectCaption;

            if (!Utility.IsMicro800Context())
            {
                return;
            }

            if (Micro800Controller.ConnectedController.Instance == null)
            {
                return;
            }

            if (Micro800Controller.ConnectedController.Instance.IsOnline)
            {
                if (cmdListMicroMenu != null)
                {
                    cmdListMicroMenu.Checked = true;
                }

                // When online, the popup says connected and the button offers to disconnect.
                connectionToolbarPopup.Caption = ControllerStatusRes.ConnectionToolbarConnectedCaption;
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarDisconnectCaption;
                connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToDisconnectCaption;

                var identifiedValueList = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.MajorFaultStatusProp.ValueRange;
                SELDALOR.UI.Framework.IdentifiedValue identifiedValue = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.GetValue(TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.MajorFaultStatusProp);
                // If the presenter returns no fault value, the button keeps the disconnected
                // picture set above even though the captions say connected.
                if (identifiedValue != null)
                {
                    // The value's payload is cast to MajorFaultState. Only FAULT selects the
                    // faulted picture, and every other state shows the connected picture.
                    if ((TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState)identifiedValue.Value == TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState.FAULT)
                    {
                        connectionToolbarConnectButton.Picture = picConnectionToolbarFaulted;
                    }
                    else
                    {
                        connectionToolbarConnectButton.Picture = picConnectionToolbarConnected;
                    }
                }

                // Online, the toggle needs the full shared gate. In the offline branch it needs
                // only that no build is running.
                menu.Enabled = menu.Visible && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                if (cmdListMicroMenu != null)
                {
                    cmdListMicroMenu.Checked = false;
                }
                connectionToolbarPopup.Caption = ControllerStatusRes.ConnectionToolbarDisconnectedCaption;
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarConnectCaption;
                connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToConnectCaption;
                connectionToolbarConnectButton.Picture = picConnectionToolbarDisconnected;
                menu.Enabled = menu.Visible && (Utility.GetBuildState() != vsBuildState.vsBuildStateInProgress);
            }
        }

        private void ConnectionToolbarProgramModeInvoke(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            // The presenter's SoftSwitchProp.ValueRange is indexed directly, so it needs at least
            // one entry here and two for the run mode invoke.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                //In ICA, Mode changing perspective, Program mode Identified Value is in the FRONT of the list, and run mode Identified Value is in the BACK of the list.
                //Complex to RELY on order of list to determine identifiedValue, however could not find any consistant value at this time.
                var identifiedValueList = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SoftSwitchProp.ValueRange;
                //Program Mode
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ChangeValue(identifiedValueList[0], this);
            }
        }

        private void ConnectionToolbarProgramModeQuery(object sender, System.EventArgs e)
        {
            // Both mode queries go through ConnectionToolbarRemoteModeQuery, and the constant
            // picks which cached button and caption it updates.
            ConnectionToolbarRemoteModeQuery(sender as OleMenuCommand, PROGRAM_MODE);
        }

        private void ConnectionToolbarRunModeInvoke(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                //In ICA, Mode changing perspective, Program mode Identified Value is in the FRONT of the list, and run mode Identified Value is in the BACK of the list.
                //Complex to RELY on order of list to determine identifiedValue, however could not find any consistant value at this time.
                var identifiedValueList = TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.SoftSwitchProp.ValueRange;
                //Run Mode
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ChangeValue(identifiedValueList[1], this);
            }
        }

        private void ConnectionToolbarRunModeQuery(object sender, System.EventArgs e)
        {
            ConnectionToolbarRemoteModeQuery(sender as OleMenuCommand, RUN_MODE);
        }

        /// <summary>
        /// Sets the state of one mode button. The button starts hidden and disabled, and it becomes
        /// visible only inside the context with an online controller and a presenter present. The
        /// Checked flag then marks the mode the controller is not currently in.
        /// </summary>
        private void ConnectionToolbarRemoteModeQuery(OleMenuCommand menuItem, int remoteMode)
        {
            if (menuItem == null)
            {
                return;
            }
            menuItem.Enabled = false;
            menuItem.Visible = false;

            if (!Utility.IsMicro800Context())
            {
                return;
            }

            if (Micro800Controller.ConnectedController.Instance == null)
            {
                return;
            }

            if (!Micro800Controller.ConnectedController.Instance.IsOnline)
            {
                return;
            }

            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance == null)
            {
                return;
            }

            menuItem.Visible = true;

            // Enabled is raised only when the controller's mechanical switch position is RUN. In
            // any other position the button stays visible but disabled.
            if (Micro800Controller.ConnectedController.Instance.ControllerState.CurrentMechSWPosition == TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.MechSwitchPosition.RUN)
            {
                menuItem.Enabled = menuItem.Visible && IsNotUploadNotDownloadNotBuildInProgress();
            }

            CommandBarButton menuToolbarButton = null;
            string captionStr = string.Empty;

            // Any value other than RUN_MODE is treated as program mode.
            if (remoteMode == RUN_MODE)
            {
                menuToolbarButton = connectionToolbarRunModeButton;
                captionStr = ControllerStatusRes.ConnectionToolbarRunModeCaption;
            }
            else
            {
                menuToolbarButton = connectionToolbarProgramModeButton;
                captionStr = ControllerStatusRes.ConnectionToolbarProgramModeCaption;
            }

            // The cached button can be null if InitCommandBarObjects has not run or did not find
            // it. In that case the Visible and Enabled values above stand, but Checked is not
            // updated.
            if (menuToolbarButton == null)
            {
                return;
            }
            // Like in the toggle query, the caption write is a probe. On a throw the cache is
            // rebuilt and the local reference is read again from the refreshed field.
            try
            {
                menuToolbarButton.Caption = captionStr;
            }
            catch (Exception)
            {
                InitCommandBarObjects();
                //Fix of 30908- handling exception when the exception occured first time after connect only. After this buttons are resurrected.
                if (remoteMode == RUN_MODE)
                {
                    menuToolbarButton = connectionToolbarRunModeButton;
                }
                else
                {
                    menuToolbarButton = connectionToolbarProgramModeButton;
                }
                if (menuToolbarButton == null)
                {
                    return;
                }
            }
            // This runs after a successful write too, so the caption is written twice on that
            // path.
            menuToolbarButton.Caption = captionStr;
            // Checked marks the mode the controller is not in. Example: with the controller in
            // PROGRAM, the RUN button gets Checked true and the PROGRAM button gets Checked false.
            // Any mode other than RUN or PROGRAM clears Checked and disables the button.
            TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode currentControllerMode = Micro800Controller.ConnectedController.Instance.GetCurrentControllerMode();

            //As the CommandButton(we used) don't support radio button style, we have to enable/disable the command by ourselves.
            if ((currentControllerMode == TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode.PROGRAM && remoteMode == RUN_MODE) ||
                (currentControllerMode == TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode.RUN && remoteMode == PROGRAM_MODE))
            {
                menuItem.Checked = true;
            }
            else if ((currentControllerMode == TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode.RUN && remoteMode == RUN_MODE) ||
                (currentControllerMode == TorvaZa.ConnectedComponentsWorkbench.InfoModelBase.ControllerMode.PROGRAM && remoteMode == PROGRAM_MODE))
            {
                menuItem.Checked = false;
            }
            else
            {
                menuItem.Checked = false;
                // This overrides any Enabled value set from the switch position above.
                menuItem.Enabled = false;
            }
        }

        private void ConnectionToolbarDiagnoseFaultInvoke(object sender, EventArgs e)
        {
            // This runs the same FaultDiagnoseAction as the menu DiagnoseFault item.
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.FaultDiagnoseAction.ExecuteIfAvailable();
            }
        }

        private void ConnectionToolbarDiagnoseFaultQuery(object sender, System.EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            menu.Enabled = false;
            menu.Visible = false;

            if (!Utility.IsMicro800Context())
            {
                return;
            }

            if (Micro800Controller.ConnectedController.Instance == null)
            {
                return;
            }

            if (!Micro800Controller.ConnectedController.Instance.IsOnline)
            {
                return;
            }

            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance == null)
            {
                return;
            }

            // Visible whenever the controller is online and a presenter exists. Unlike the menu
            // DiagnoseFault item, it does not need FaultDiagnoseAction.IsAvailable or Debugging to
            // be enabled.
            menu.Visible = true;
            menu.Enabled = menu.Visible && IsNotUploadNotDownloadNotBuildInProgress();

            if (connectionToolbarDiagnoseFaultButton == null)
            {
                return;
            }

            // The same probe pattern again: a throw rebuilds the cache, and the method gives up
            // only if the button is still missing.
            try
            {
                connectionToolbarDiagnoseFaultButton.Caption = ControllerStatusRes.ConnectionToolbarDiagnoseFaultCaption;
            }
            catch (Exception)
            {
                InitCommandBarObjects();
                if (connectionToolbarDiagnoseFaultButton == null)
                {
                    return;
                }
            }
            // The picture and caption are set on every query, so a rebuilt button gets them back
            // straight away.
            connectionToolbarDiagnoseFaultButton.Picture = picConnectionToolbarDiagnoseFault;
            connectionToolbarDiagnoseFaultButton.Caption = ControllerStatusRes.ConnectionToolbarDiagnoseFaultCaption;
        }

        private void FirmwareUpdateMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu, false))
            {
                return;
            }

            menu.Visible = true;
            // Enabled needs no build, no debugging and no download according to SolutionItemsUtil,
            // and RmdFacade.IsInRmc must report false.
            menu.Enabled = !SolutionItemsUtil.IsBuildingContext() && !SolutionItemsUtil.IsDebugging() && !SolutionItemsUtil.IsDownloading() && !RunModeDownload.RmdFacade.IsInRmc();
        }

        private void FirmwareUpdateMenuInvoke(object sender, System.EventArgs e)
        {
            // The firmware service is fetched from the global service provider, and the click does
            // nothing if it is not available. A FlashableController is built from the project
            // controller's vendor ID, product code and device type, wrapped for the service, and
            // the window opens with the stored connection path.
            var firmwareService = Package.GetGlobalService(typeof(SELDALOR.ControlFlash.SFirmwareUpdateService)) as SELDALOR.ControlFlash.IFirmwareUpdateService;
            if (firmwareService != null)
            {
                var ProductID = TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo.Instance.Controller.ProductID;
                SELDALOR.ControlFlash.IFlashableDevice flashableController = new SELDALOR.Micro800Controller.FlashableController(ProductID.VendorID, ProductID.ProductCode, ProductID.DeviceType);
                Micro800ControlFlashWrapper.Micro800ControlFlash controlFlashWrapper = new Micro800ControlFlashWrapper.Micro800ControlFlash(flashableController);
                firmwareService.ControlFlashWrapper = controlFlashWrapper;
                firmwareService.OpenFirmwareUpdateWindow(TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DevicePreferenceManager.Instance.DevicePreferences.Micro800ConnectionPath, flashableController, true);
            }
        }

        private void FirmwareResetMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu, false))
            {
                return;
            }

            menu.Visible = true;
            // Same enable rule as firmware update, reached through the fully qualified
            // SolutionItemsUtil.
            menu.Enabled = !TorvaZa.ConnectedComponentsWorkbench.CCWUtilities.SolutionItemsUtil.IsBuildingContext() && !TorvaZa.ConnectedComponentsWorkbench.CCWUtilities.SolutionItemsUtil.IsDebugging() && !TorvaZa.ConnectedComponentsWorkbench.CCWUtilities.SolutionItemsUtil.IsDownloading() && !RunModeDownload.RmdFacade.IsInRmc();
        }

        private void FirmwareResetMenuInvoke(object sender, System.EventArgs e)
        {
            var firmwareService = Package.GetGlobalService(typeof(SELDALOR.ControlFlash.SFirmwareUpdateService)) as SELDALOR.ControlFlash.IFirmwareUpdateService;
            if (firmwareService != null)
            {
                var ProductID = TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo.Instance.Controller.ProductID;
                SELDALOR.ControlFlash.IFactoryResettableDevice factoryResettableController = new SELDALOR.Micro800Controller.FlashableController(ProductID.VendorID, ProductID.ProductCode, ProductID.DeviceType);
                // One FlashableController object serves both roles. It is typed as
                // IFactoryResettableDevice for the reset window and cast to IFlashableDevice for
                // the wrapper, so the class must implement both interfaces or the cast throws
                // InvalidCastException.
                SELDALOR.ControlFlash.IControlFlashWrapper controlFlashWrapper = new Micro800ControlFlashWrapper.Micro800ControlFlash((SELDALOR.ControlFlash.IFlashableDevice)factoryResettableController);
                firmwareService.ControlFlashWrapper = controlFlashWrapper;
                firmwareService.OpenFirmwareResetWindow(TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DevicePreferenceManager.Instance.DevicePreferences.Micro800ConnectionPath, factoryResettableController, true);
            }
        }

        private void ConfigureDeviceMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!Utility.IsMicro800Context())
            {
                menu.Visible = false;
                menu.Enabled = false;
                return;
            }
            // Shown and enabled on the context alone.
            menu.Visible = true;
            menu.Enabled = true;
        }

        private void BackupRestoreMenuQuery(object sender, EventArgs e)
        {
            var menu = sender as OleMenuCommand;

            if (menu == null)
            {
                return;
            }

            if (!ValidateAndCoerceSecureMenuStatus(menu))
            {
                return;
            }
            //Hide for micro810, 820
            if (TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsMicro810 || TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB.Instance.IsMicro820)
            {
                menu.Visible = false;
                return;
            }
            menu.Visible = true;
            // Enabled needs the shared gate, and the RMD status querier must report that it is not
            // in RMD.
            menu.Enabled = IsNotUploadNotDownloadNotBuildInProgress() && !RunModeDownload.RmdFacade.GetRmdStatusQuerier().IsInRmd();
        }

        private void BackupRestoreMenuInvoke(object sender, System.EventArgs e)
        {
            try
            {
                // The view model is filled before the window is created and bound to it. Any
                // exception, including one raised while the dialog is open, is logged by message
                // only and does not propagate.
                var viewModel = new TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SDCard.BackupRestoreWindowViewModel();
                viewModel.UpdateDataObjects();
                var connectionWindow = new TorvaZa.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.SDCardUI.BackupRestoreWindow() { DataContext = viewModel };
                // The helper gives the WPF window the shell's main window handle as its owner
                // before ShowDialog blocks.
                WindowInteropHelper helper = new WindowInteropHelper(connectionWindow) { Owner = MainWindowWrapper.GetMainWindow().Handle };
                connectionWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }

        private void ConfigureDeviceMenuInvoke(object sender, System.EventArgs e)
        {
            // Only brings up the device window. No controller or connection state is checked.
            Utility.ShowMicro800DeviceWindow();
        }

        /// <summary>
        /// This is the handler fired while communicating with the Hardware Controller using the 'Connect' button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionToolbarConnectToggleInvoke(object sender, EventArgs e)
        {
            if (TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance != null)
            {
                // Same sequence as ConnectionMenuInvoke: show the device window, then toggle the
                // online state.
                Utility.ShowMicro800DeviceWindow();
                TorvaZa.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        #endregion PublicNonStaticMethod

        #region NonPublicNonStaticMethod

        /// <summary>
        /// Singleton constructeur
        /// </summary>
        public Micro800MenuCommandService()
        {
        }

        /// <summary>
        /// Static constructeur init singleton
        /// </summary>
        static Micro800MenuCommandService()
        {
            // Runs once, before the type is first used. The logger is keyed to this class through
            // reflection, and Instance is created eagerly afterwards, which also converts the four
            // toolbar pictures.
            _logger = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Instance = new Micro800MenuCommandService();
        }

        /// <summary>
        /// Checks for build and download operations against the active controller
        /// </summary>
        /// <returns>returns if upload and download enabled</returns>
        private bool IsNotUploadNotDownloadNotBuildInProgress()
        {
            // Returns false when there is no controller. Debugging counts as meeting both the
            // download and the upload condition. Example: EnableDownload true, EnableUpload false
            // and Debugging false gives false; with Debugging true it gives true, as long as no
            // build is running.
            var bNotBuilding = Utility.GetBuildState() != vsBuildState.vsBuildStateInProgress;

            if (SELDALOR.Micro800Controller.ConnectedController.Instance == null) { return false; }
            var bDownload = SELDALOR.Micro800Controller.ConnectedController.Instance.EnableDownload || SELDALOR.Micro800Controller.ConnectedController.Instance.Debugging;
            var bUpload = SELDALOR.Micro800Controller.ConnectedController.Instance.EnableUpload || SELDALOR.Micro800Controller.ConnectedController.Instance.Debugging;

            return (bDownload && bUpload && bNotBuilding);
        }

        /// <summary>
        /// PRIVATE METHOD
        /// To get the shell's main menu (command bar) that we will add our new menu item
        /// </summary>
        private CommandBarPopup GetConnectionDropdown()
        {
            CommandBar commandBar = FindCommandBar(GuidList.GuidTargetExecutionCmdSet, (uint)0x00001000); //Simple Execution

            DTE dte = (DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE));


            // Each control is mapped back to its command GUID and ID through
            // DTE.Commands.CommandInfo. The first control matching the controller command set and
            // the dropdown parent ID is returned as a popup, and the result is null if no control
            // matches or the match is not a popup.
            foreach (CommandBarControl item in commandBar.Controls)
            {
                string GuidString;
                int lCmdIndex;
                dte.Commands.CommandInfo(item, out GuidString, out lCmdIndex);

                if (new Guid(GuidString) == GuidList.GuidControllerDeviceMenuCmdSet)
                {
                    if (lCmdIndex == (long)Controller_Device_MenuCommand.B_CCW_REPLACE_MENU_DOC_CTX_CONTROLLER_PARENT)
                    {
                        return item as CommandBarPopup;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// PRIVATE METHOD
        /// To get the dropdown menu in  the shell's main menu (command bar) where our new menu item will be added
        /// </summary>
        private CommandBarButton GetConnectionDropdownItem(uint commandID)
        {
            CommandBar commandBar = FindCommandBar(GuidList.GuidTargetExecutionCmdSet, (uint)0x00001000); //Simple Execution
            // The search runs inside the popup that GetConnectionDropdown returns, so every call
            // repeats that outer search.
            CommandBarPopup popup = GetConnectionDropdown();

            if (popup != null)
            {
                DTE dte = (DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE));


                foreach (CommandBarControl item in popup.Controls)
                {
                    string GuidString;
                    int lCmdIndex;
                    dte.Commands.CommandInfo(item, out GuidString, out lCmdIndex);

                    if (new Guid(GuidString) == GuidList.GuidControllerDeviceMenuCmdSet)
                    {
                        // Returns the first control in the popup with a matching GUID and ID. The
                        // result is null if that control is not a CommandBarButton, and null is
                        // also returned when the popup or the button is missing.
                        if (lCmdIndex == commandID)
                        {
                            return item as CommandBarButton;
                        }
                    }
                }
            }


            return null;
        }

        #endregion NonPublicNonStaticMethod

        #region NonPublicNonStatic

        /// <summary>
        /// Live COM CommandBar objects cached by InitCommandBarObjects. They can stop working,
        /// which the query handlers detect when a property write throws.
        /// </summary>
        private CommandBarPopup connectionToolbarPopup;
        private CommandBarButton connectionToolbarConnectButton;
        private CommandBarButton connectionToolbarRunModeButton;
        private CommandBarButton connectionToolbarProgramModeButton;
        private CommandBarButton connectionToolbarDiagnoseFaultButton;

        private bool _connectionToolbarInitialized;

        /// <summary>
        /// The pictures are converted once per instance from the package's image resources and
        /// reused for every Picture assignment.
        /// </summary>
        private stdole.StdPicture picConnectionToolbarDisconnected = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Disconnected);
        private stdole.StdPicture picConnectionToolbarConnected = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Connected);
        private stdole.StdPicture picConnectionToolbarDiagnoseFault = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.DiagnoseFault);
        private stdole.StdPicture picConnectionToolbarFaulted = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Faulted);

        #endregion NonPublicNonStatic

        #region NonPublicNonStatic

        /// <summary>
        /// These only choose the button and caption in ConnectionToolbarRemoteModeQuery. The mode
        /// invokes index ValueRange with their own literals instead.
        /// </summary>
        private const int PROGRAM_MODE = 0;
        private const int RUN_MODE = 1;

        /// <summary>
        /// Static, so the static constructor can set it before Instance exists.
        /// BackupRestoreMenuInvoke logs through it.
        /// </summary>
        private static CCWLogger _logger;

        #endregion NonPublicNonStatic
    }
}
