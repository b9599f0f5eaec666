/*
 * Hosts the Visual Studio package that ties a Micro800 controller workflow into the shell: it
 * registers menu and toolbar commands, tree-node styles and services, and reacts to solution,
 * project, build, connection and selection events. Most menu commands pair an invoke handler with
 * a BeforeQueryStatus handler, and most query handlers first check CurrentDeviceContext, which
 * SelectionChanged refreshes from the tree selection. When a Micro800 project is added,
 * HandleProjectCollectionChanged initializes the shared device info and hooks before/after
 * handlers onto the library's download, upload and online-change operations; removing the project
 * undoes this. Those handlers drive the ConnectedController and ConnectionPresenter singletons and
 * wait for a watched server process to exit. They then decide whether to start debugging, go
 * offline or download again. An idle-loop handler and build-mode events toggle two local feature
 * matrices that gate debug and build access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using ISaGRAF.Acf;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.DataImport;
using ISaGRAF.Acf.ProjectType;
using ISaGRAF.Acf.ProjectType.Authoring;
using ISaGRAF.Acf.ProjectType.Nodes;
using ISaGRAF.Acf.VsxBase.Project;
using ISaGRAF.Acf.VsxBase.Shell;
using ISaGRAF.Acf.VsxBase.Utility;
using ISaGRAF.ISaGRAF5;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.ISaGRAF5.Nodes;
using ISaGRAF.CCW.ClientBase.ControllerInfoProvider;

using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800Controller;
using FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.ArchiveManagerUI;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using Micro800DeviceDetailsDataModel = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using Micro800DeviceDetailsMetadata = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using Micro800DeviceDetailsFeaturePages = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using SELDALOR.ShellInterop;
using SELDALOR.RunModeDownload;
using SELDALOR.RunModeDownload.StateMachine;
using SELDALOR.RunModeDownload.VariableMarker;
using SELDALOR.Logger;
using SELDALOR.Micro800.Globalization;
using SELDALOR.Micro800Controller;
using SELDALOR.UI.Framework;
using SELDALOR.CommsUtility;
using SELDALOR.CatalogService;
using SELDALOR.IOFramework;
using SELDALOR.FeatureMatrix;
using SELDALOR.Micro800Feature;
using SELDALOR.CustomControls;
using SELDALOR.Vsx.Nodes;

namespace SELDALOR.Vsx
{
    // Shell registration attributes. The two ProvideAutoLoad entries load the package for the
    // given UI contexts without any user command. The three tool windows are single-instance MDI
    // documents marked Transient, so the shell does not reopen them on the next start. The two
    // ProvideService entries name the types that RegisterServices creates and adds to the
    // package's service container.
    [ProvideAutoLoad("ADFC4E66-0397-11D1-9F4E-00A0C911004F")]
    [ProvideAutoLoad("93694FA0-0397-11d1-9F4E-00A0C911004F")]

    [Guid("0620fc9e-3fd3-45a2-9d47-c1174b0ade2b")]
    [ProvideService(typeof(Standard.Isa5DocumentManagerExpress))]

    #region tool windows attributes
    [ProvideToolWindow(typeof(DeviceWindow), Style = VsDockStyle.MDI, Transient = true, MultiInstances = false)]
    [ProvideToolWindow(typeof(MotionDiagnosticToolWindow), Style = VsDockStyle.MDI, Transient = true, MultiInstances = false)]
    [ProvideToolWindow(typeof(DiagnosticToolWindow), Style = VsDockStyle.MDI, Transient = true, MultiInstances = false)]
    #endregion

    #region Register for ITreeNode

    [AcfTreeNodeType(typeof(ProjectNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusControllerNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(ResourceNodeTypeExample), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(ResLibNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusProgramsNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusProgramNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(FunctionsNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(FunctionNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusFunctionBlocksNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(FunctionBlockNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(DataTypeNodeType), AcfCamProjectType = typeof(Micro800CamLibrary))]
    
    #endregion

    #region Register SAcfDocumentManager

    [AcfDocumentManager(typeof(Standard.Isa5DocumentManagerExpress), Int32.MaxValue)]

    #endregion

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides
    /// the implementation of the IVsPackage interface and uses the registration attributes
    /// defined in the framework to register itself and its components with the shell.
    /// </summary>
    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is
    // a package.
    [PackageRegistration(UseManagedResourcesOnly = true)]

    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]

    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [AcfPort(typeof(AnnexedFilePort))]
    [Microsoft.VisualStudio.Shell.ProvideService(typeof(AnnexedFilePort))]
    [CcwCatalogService(typeof(CCWDeviceCatalog), 1)]
    [CcwCatalogService(typeof(CCWModuleCatalog), 10)]
    public sealed class CCWVsxPackage
        : Package, IVsShellPropertyEvents
    {
        // Runs when the shell creates the package, before Initialize and before any service is
        // available. Logging is configured first because InitializeOnce and every later step write
        // through logger_. InitializeOnce throws if a second package object is constructed in the
        // same process. The Application.Idle handler is attached here, ahead of Initialize.
        public  CCWVsxPackage()
        {
            InitializeLogger();
            logger_.Info(string.Format(CultureInfo.CurrentCulture, "Entering c'tor for: {0}", this.ToString()));
            InitializeOnce();
            InitializeIdleLoop();
        }

        #region Initialization

        // Completes setup once the shell has sited the package, so GetService calls work from here
        // on. The feature matrices are built before base.Initialize. The ISa5 package is then
        // loaded through IVsShell, services and node styles are registered, and the solution,
        // selection, build and shell-property listeners are attached. Commands are added last.
        protected override void Initialize()
        {
            logger_.Info(string.Format(CultureInfo.CurrentCulture, "Entering Initialize of: {0}", this.ToString()));
            InitializeFeatureMatrix();
            base.Initialize();

            // LoadPackage makes the shell load the package with this GUID now. The IVsPackage it
            // returns is not used, and the step is skipped when IVsShell cannot be obtained.
            Guid isaPkgGuid = Isa5Vsct.guidISa5Pkg;
            IVsPackage isaPkg;
            IVsShell vsShell = GetService(typeof(IVsShell)) as IVsShell;
            if(vsShell != null)
            {
                vsShell.LoadPackage(ref isaPkgGuid, out isaPkg);
            }
            RegisterServices();

            InitializeStyles();

            // Project add and remove notifications drive HandleProjectCollectionChanged, which
            // sets up or tears down the Micro800 device info and the operation handlers. The cast
            // assumes the Projects collection implements INotifyCollectionChanged.
            IAcfSolution solution = GetService(typeof(IAcfSolution)) as IAcfSolution;
            if (solution != null)
            {
                ((INotifyCollectionChanged)solution.Projects).CollectionChanged += HandleProjectCollectionChanged;
            }
           

          
            InitializeSolutionListener();

            configSlnTrgtChangeListener = new ControllerTargetChangeListener(this, ConnectedController.Instance);
            // Starts listening for tree-node selection. Dispose stops it through
            // SubscribeAcfTreeNodeListener(false).
            SubscribeAcfTreeNodeListener(true);

            // Build start and end notifications reach OnBuildModeChanged, which locks the build
            // feature matrix while a build runs.
            ConnectedController.Instance.IsBuildModeChanged += OnBuildModeChanged;

            IVsShell shellService = GetService(typeof(SVsShell)) as IVsShell;
            if (null != shellService)
            {
                // The cookie is kept in shellCookie so that OnShellPropertyChange can unadvise
                // later. ThrowOnFailure turns a failing HRESULT into an exception here.
                ErrorHandler.ThrowOnFailure(shellService.AdviseShellPropertyChanges(this, out shellCookie));
            }

            // Commands are registered last. InitializeCommands also resets CurrentDeviceContext to
            // NotSupported, so context-checking queries hide their items until SelectionChanged
            // reports a real context.
            InitializeCommands();
        }

        // Shell property sink. Only the one property ID with a false value triggers work: the
        // connection toolbar controls are looked up, the sink is unadvised, and the cookie is set
        // to VSCOOKIE_NIL so the lookup is not repeated. The method returns S_OK for every
        // property, including ones it ignores.
        public int OnShellPropertyChange(int propid, object var)
        {
            // Check for the appropriate Prop Id and value that
            // signifies shell initialization completion.
            const int ShellInitComplete = -9014; // __VSSPROPID.VSSPROPID_Zombie
            if ((ShellInitComplete == propid) && (false == (bool)var))
            {
                // Ensure the package command handler is created, 
                // then activate in-proc package.
                InitCommandBarObjects();
                IVsShell shellService = GetService(typeof(SVsShell)) as IVsShell;
                if (null != shellService)
                {
                    ErrorHandler.ThrowOnFailure(shellService.UnadviseShellPropertyChanges(shellCookie));
                }
                // Marks the cookie as no longer valid once the advise has been released.
                shellCookie = (uint)Microsoft.VisualStudio.VSConstants.VSCOOKIE_NIL;
            }
            return VSConstants.S_OK;
        }

        // Registers the package's commands with the OleMenuCommandService. Each block builds a
        // CommandID from a command-set GUID and a PkgCmdIDList value and attaches an invoke
        // handler. Most blocks also attach a BeforeQueryStatus handler, which sets Visible,
        // Enabled and sometimes Checked each time the shell refreshes command state. Blocks that
        // host submenus use DoNothingMenuInvoke, so only their query handler affects them.
        private void InitializeCommands()
        {
            // Starting as NotSupported keeps every context-checking item hidden until
            // SelectionChanged sets the real context from the tree selection.
            CurrentDeviceContext = DeviceContext.NotSupported;
            OleMenuCommandService mcs = (OleMenuCommandService)GetService(typeof(IMenuCommandService));

            #region Programs folder context menu
            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxMenuMicro);
                // This menu uses IsDeviceSupported, so it appears for managed devices as well as
                // Micro800, unlike the Micro800-only commands that follow.
                OleMenuCommand menuItem = new OleMenuCommand(DoNothingMenuInvoke, menuCommandID);
                menuItem.BeforeQueryStatus += CCWinSupportedDeviceContextQuery;

                mcs.AddCommand(menuItem);
            }
            #endregion

            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdBuild);
                OleMenuCommand menuItem = new OleMenuCommand(BuildMenuInvoke, menuCommandID);
                // Build is enabled from ConnectedController.EnableBuild and is shown only in the
                // Micro800 context.
                menuItem.BeforeQueryStatus += BuildMenuQuery;

                mcs.AddCommand(menuItem);
            }
            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdConnect);
                OleMenuCommand menuItem = new OleMenuCommand(ConnectionMenuInvoke, menuCommandID);
                // Connect and Disconnect are separate commands whose query handlers show them in
                // opposite online states.
                menuItem.BeforeQueryStatus += ConnectMenuQuery;

                mcs.AddCommand(menuItem);
            }
            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdDisconnect);
                OleMenuCommand menuItem = new OleMenuCommand(DisconnectionMenuInvoke, menuCommandID);
                menuItem.BeforeQueryStatus += DisconnectMenuQuery;

                mcs.AddCommand(menuItem);
            }
            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdDownload);
                // Download and Upload are also disabled while RmdFacade reports that Rmc is
                // active.
                OleMenuCommand menuItem = new OleMenuCommand(DownloadMenuInvoke, menuCommandID);
                menuItem.BeforeQueryStatus += DownloadMenuQuery;

                mcs.AddCommand(menuItem);
            }
            {
                CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdUpload);
                OleMenuCommand menuItem = new OleMenuCommand(UploadMenuInvoke, menuCommandID);
                menuItem.BeforeQueryStatus += UploadMenuQuery;

                mcs.AddCommand(menuItem);
            }

            #region Controller context menu
            {
                #region  guidControllerDeviceMenu.ControllerContextTopMenu
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxMenuController);
                    OleMenuCommand menuItem = new OleMenuCommand(DoNothingMenuInvoke, menuCommandID);
                    // The top-level controller context menu shares its query handler with the
                    // diagnostic submenu host below; both depend only on the Micro800 context.
                    menuItem.BeforeQueryStatus += CCWinControllerContextMenuQuery;

                    mcs.AddCommand(menuItem);
                }
                #endregion



                #region  guidControllerDeviceMenu.ControllerContextSubMessageMenu
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxSecureSetPassword);
                        OleMenuCommand menuItem = new OleMenuCommand(SecureSetPasswordMenuInvoke, menuCommandID);
                        // All four secure commands take their visibility from SecureAction and
                        // their enabled state from their own presenter action.
                        menuItem.BeforeQueryStatus += SecureSetPasswordMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                  
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxSecureChangePassword);
                        OleMenuCommand menuItem = new OleMenuCommand(SecureChangePasswordMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += SecureChangePasswordMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxSecureClearPassword);
                        OleMenuCommand menuItem = new OleMenuCommand(SecureClearPasswordMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += SecureClearPasswordMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    // Secure Communication Access
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxSecureCommunicationAccess);
                        OleMenuCommand menuItem = new OleMenuCommand(SecureCommunicationAccessMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += SecureCommunicationAccessMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
              

                }
                #endregion

                #region  guidControllerDeviceMenu.ControllerContextSubMenu
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxDiagnosticSubMenu);
                        OleMenuCommand menuItem = new OleMenuCommand(DoNothingMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += CCWinControllerContextMenuQuery;

                        mcs.AddCommand(menuItem);
                    }

                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxRmdSubMenu);
                        OleMenuCommand menuItem = new OleMenuCommand(DoNothingMenuInvoke, menuCommandID);
                        // The Rmd submenu host has its own query, which also needs the device
                        // feature and the developer edition.
                        menuItem.BeforeQueryStatus += QueryRmdSubMenuStatus;

                        mcs.AddCommand(menuItem);
                    }
                }
                #endregion


                #region guidControllerDeviceMenu.ControllerContextMenuOnline
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxDiagnoseController);
                        OleMenuCommand menuItem = new OleMenuCommand(DiagnoseControllerMenuInvoke, menuCommandID);
                        // The online diagnose commands and the axis monitor are visible only while
                        // the controller is connected and online.
                        menuItem.BeforeQueryStatus += DiagnoseControllerMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxDiagnoseFault);
                        OleMenuCommand menuItem = new OleMenuCommand(DiagnoseFaultMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += DiagnoseFaultMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxDiagnoseCommunication);
                        OleMenuCommand menuItem = new OleMenuCommand(DiagnoseCommunicationMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += DiagnoseCommunicationMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxCreateCustomMonitor);
                        OleMenuCommand menuItem = new OleMenuCommand(AxisMonitorMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += AxisMonitorMenuQuery;

                        mcs.AddCommand(menuItem);
                    }

                }
                #endregion

                #region guidControllerDeviceMenu.ControllerContextMenuWithFilePath
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdCtxChangeMicro800Controller);
                        OleMenuCommand menuItem = new OleMenuCommand(ChangeControllerMenuInvoke, menuCommandID);
                        // Change-controller availability also depends on write permission and on
                        // the number of running instances.
                        menuItem.BeforeQueryStatus += ChangeControllerMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                }
                #endregion


                #region guidControllerDeviceMenu.ControllerContextTopDetailMenu
                {
                   
                   
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdDataProtection);
                        OleMenuCommand menuItem = new OleMenuCommand(DataProtectionMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += DataProtectionMenuQuery;

                        mcs.AddCommand(menuItem);
                    }



                }
                #endregion
            }
            #endregion



            #region Project context menu
            {
                #region guidProjectVersionControlCmdSet
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidProjectVersionControlCmdSet, (int)PkgCmdIDList.cmdIdArchiveManager);
                        // Archive, export and import are project-level commands and do not check
                        // CurrentDeviceContext.
                        OleMenuCommand menuItem = new OleMenuCommand(ArchiveManagerMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += ArchiveProjectMenuQuery;

                        mcs.AddCommand(menuItem);
                    }

                }
                #endregion
                #region guidImportExportCmdSet
                {
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidImportExportCmdSet, (int)PkgCmdIDList.cmdIdExportProject);
                        OleMenuCommand menuItem = new OleMenuCommand(ExportProjectrMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += ExportProjectMenuQuery;

                        mcs.AddCommand(menuItem);
                    }
                    {
                        CommandID menuCommandID = new CommandID(GuidList.GuidImportExportCmdSet, (int)PkgCmdIDList.cmdIdImportProject);
                        OleMenuCommand menuItem = new OleMenuCommand(ImportProjectMenuInvoke, menuCommandID);
                        menuItem.BeforeQueryStatus += ImportProjectMenuQuery;

                        mcs.AddCommand(menuItem);
                    }


                }
                #endregion
            }
            #endregion

            #region guidControllerDeviceMenu.NavigationMenu
            {
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)PkgCmdIDList.cmdIdNavigation);
                    OleMenuCommand menuItem = new OleMenuCommand(NavigationMenuInvoke, menuCommandID);
                    // ParametersDescription "$" lets the command accept a free-form argument
                    // string, which NavigationMenuInvoke reads from OleMenuCmdEventArgs.InValue.
                    // No query handler is attached, so the command keeps its default status.
                    menuItem.ParametersDescription = "$";
                    mcs.AddCommand(menuItem);
                }

            }
            #endregion  

            #region guidControllerDeviceMenu.Toolbar
            {
                #region General commands
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdToolbar);
                    // This command is the dropdown host on the connection toolbar.
                    // GetConnectionDropdown finds its control by this ID, and
                    // ConnectionToolbarConnectToggleQuery sets its Checked state from the online
                    // status.
                    OleMenuCommand menuItem = new OleMenuCommand(DoNothingMenuInvoke, menuCommandID);
                    mcs.AddCommand(menuItem);
                }
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdConnectToggle);
                    // The four connection toolbar commands below keep their cached
                    // CommandBarButton captions and pictures current from inside their query
                    // handlers.
                    OleMenuCommand menuItem = new OleMenuCommand(ConnectionToolbarConnectToggleInvoke, menuCommandID);
                    menuItem.BeforeQueryStatus += ConnectionToolbarConnectToggleQuery;

                    mcs.AddCommand(menuItem);
                }
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdProgramMode);
                    OleMenuCommand menuItem = new OleMenuCommand(ConnectionToolbarProgramModeInvoke, menuCommandID);
                    menuItem.BeforeQueryStatus += ConnectionToolbarProgramModeQuery;

                    mcs.AddCommand(menuItem);
                }
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdRunMode);
                    OleMenuCommand menuItem = new OleMenuCommand(ConnectionToolbarRunModeInvoke, menuCommandID);
                    menuItem.BeforeQueryStatus += ConnectionToolbarRunModeQuery;

                    mcs.AddCommand(menuItem);
                }
                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdDiagnoseFault);
                    OleMenuCommand menuItem = new OleMenuCommand(ConnectionToolbarDiagnoseFaultInvoke, menuCommandID);
                    menuItem.BeforeQueryStatus += ConnectionToolbarDiagnoseFaultQuery;

                    mcs.AddCommand(menuItem);
                }
                #endregion

                {
                    CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet,
                        (int)PkgCmdIDList.cmdIdConfigureDevice);
                    // The configure-device command only needs the Micro800 context; it has no
                    // online or build condition.
                    OleMenuCommand menuItem = new OleMenuCommand(ConfigureDeviceMenuInvoke, menuCommandID);
                    menuItem.BeforeQueryStatus += ConfigureDeviceMenuQuery;

                    mcs.AddCommand(menuItem);
                }
            }
            #endregion
        }

        // Clears the five cached command-bar fields and looks them up again. Any control that
        // cannot be found stays null, and the toolbar query handlers test for null before using
        // their field. Each GetConnectionDropdownItem call searches for the dropdown again, so one
        // refresh walks the toolbar five times.
        private void InitCommandBarObjects()
        {
            connectionToolbarPopup = null;
            connectionToolbarConnectButton = null;
            connectionToolbarRunModeButton = null;
            connectionToolbarProgramModeButton = null;
            connectionToolbarDiagnoseFaultButton = null;
            connectionToolbarPopup = GetConnectionDropdown();
            connectionToolbarConnectButton = GetConnectionDropdownItem(PkgCmdIDList.cmdIdConnectToggle);
            connectionToolbarRunModeButton = GetConnectionDropdownItem(PkgCmdIDList.cmdIdRunMode);
            connectionToolbarProgramModeButton = GetConnectionDropdownItem(PkgCmdIDList.cmdIdProgramMode);
            connectionToolbarDiagnoseFaultButton = GetConnectionDropdownItem(PkgCmdIDList.cmdIdDiagnoseFault);
        }
        // Shows and enables the item exactly when the context is Micro800; the connection state
        // plays no part.
        void ConfigureDeviceMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;
                menuItem.Enabled = true;
            }
        }

        void ConfigureDeviceMenuInvoke(object sender, EventArgs e)
        {
            // Opens the Micro800 tool window through the shell utilities whatever the connection
            // state.
            CcwShellUtils.BringUpMicro800ToolWindow();
        }

        // Shows the device window first and then runs ToggleOnlineAction, but only if that action
        // reports it is available. Nothing happens when ConnectionPresenter has no instance.
        void ConnectionToolbarConnectToggleInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ShowMicro800DeviceWindow();
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }
        // Updates the connection toolbar's dropdown caption and the button's caption, tooltip and
        // picture from the online and fault state, and checks the dropdown host command while
        // online. Online, the item is enabled only when no upload, download or build is running;
        // offline, only a running build disables it. Example: online with MajorFaultState.Faulted
        // gives the faulted picture and the disconnect caption, while offline gives the
        // disconnected picture and the connect caption.
        void ConnectionToolbarConnectToggleQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            #region Do this first so we can bail out later
            menuItem.Enabled = false;
            menuItem.Visible = true;

            OleMenuCommandService mcs = (OleMenuCommandService)this.GetService(typeof(IMenuCommandService));
            CommandID menuCommandID = new CommandID(GuidList.GuidControllerDeviceMenuCmdSet, (int)PkgCmdIDList.cmdIdToolbar);
            // FindCommand returns null when the command is not registered, and the Checked updates
            // below are skipped in that case.
            MenuCommand originalConnectItem = mcs.FindCommand(menuCommandID);

            if (connectionToolbarPopup == null || connectionToolbarConnectButton == null)
            {
                return;
            }

            // The caption write also tests whether the cached COM control can still be used. If it
            // throws, the controls are looked up again, and the handler stops only if they are
            // still missing.
            try
            {
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarConnectCaption;
            }
            catch (Exception)
            {
                // After the refresh, the fields are null if the dropdown can no longer be found.
                InitCommandBarObjects();
                if (connectionToolbarPopup == null || connectionToolbarConnectButton == null)
                {
                    return;
                }
            }
            // The disconnected look is applied before the context checks, so a non-Micro800
            // context or a missing controller leaves the button looking disconnected.
            connectionToolbarConnectButton.Picture = this.picConnectionToolbarDisconnected;
            connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToConnectCaption;

            if (!IsMicro800Context())
            {
                return; //menuItem is disabled, bail out
            }

            if (ConnectedController.Instance == null)
            {
                return; //menuItem is disabled, bail out
            }
            #endregion
            if (ConnectedController.Instance.IsOnline)
            {
                #region Connected: (Disconnect) All
                if (originalConnectItem != null)
                { // Connected to show in menu context checkbox
                    originalConnectItem.Checked = true;
                }

                connectionToolbarPopup.Caption = ControllerStatusRes.ConnectionToolbarConnectedCaption;
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarDisconnectCaption;
                connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToDisconnectCaption;

                // When the presenter has no fault value, the picture stays the disconnected one
                // set above, even though the caption already says connected.
                IdentifiedValue faultStatus = ConnectionPresenter.Instance.GetValue(ConnectionPresenter.Instance.MajorFaultStatusProp);

                if (faultStatus != null)
                {
                    if ((ConnectionPresenter.MajorFaultState)faultStatus.Value == ConnectionPresenter.MajorFaultState.Faulted)
                    {
                        // Connected and faulted
                        connectionToolbarConnectButton.Picture = this.picConnectionToolbarFaulted;
                    }
                    else
                    {
                        // Connected and not faulted
                        connectionToolbarConnectButton.Picture = this.picConnectionToolbarConnected;
                    }
                }
                // Visible was set to true above, so this reduces to
                // IsNotUploadNotDownloadNotBuildInProgress().
                menuItem.Enabled = menuItem.Visible && IsNotUploadNotDownloadNotBuildInProgress();
                #endregion
            }
            else
            {
                #region Disconnected: (Enable) Connect
                if (originalConnectItem != null)
                { // Disconnected so show in menu context checkbox
                    originalConnectItem.Checked = false;
                }
                connectionToolbarPopup.Caption = ControllerStatusRes.ConnectionToolbarDisconnectedCaption;
                connectionToolbarConnectButton.Caption = ControllerStatusRes.ConnectionToolbarConnectCaption;
                connectionToolbarConnectButton.TooltipText = ControllerStatusRes.ConnectionToolbarClickToConnectCaption;
                connectionToolbarConnectButton.Picture = this.picConnectionToolbarDisconnected;
                // Offline, only a running build blocks connecting; upload and download state are
                // not consulted.
                menuItem.Enabled = menuItem.Visible && Utility.GetBuildState() != EnvDTE.vsBuildState.vsBuildStateInProgress;
                #endregion
            }
        }
        // Index 0 of SoftSwitchProp.ValueRange is used as the program value and index 1, in the
        // run handler, as the run value. Both match PROGRAM_MODE and RUN_MODE, so the order of
        // ValueRange has to stay in step with these indexes. An empty range would make the indexer
        // throw.
        void ConnectionToolbarProgramModeInvoke(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                IList<IdentifiedValue> availableValues = ConnectionPresenter.Instance.SoftSwitchProp.ValueRange;
                ConnectionPresenter.Instance.ChangeValue(availableValues[0], this);
            }
        }
        // The program and run buttons share ConnectionToolbarRemoteModeQuery and differ only in
        // the mode constant passed.
        void ConnectionToolbarProgramModeQuery(object sender, EventArgs e)
        {
            this.ConnectionToolbarRemoteModeQuery(sender as OleMenuCommand, PROGRAM_MODE);
        }
        void ConnectionToolbarRunModeInvoke(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                var availableValues = ConnectionPresenter.Instance.SoftSwitchProp.ValueRange;
                ConnectionPresenter.Instance.ChangeValue(availableValues[1], this);
            }
        }
        void ConnectionToolbarRunModeQuery(object sender, EventArgs e)
        {
            this.ConnectionToolbarRemoteModeQuery(sender as OleMenuCommand, RUN_MODE);
        }
        // Starts hidden and disabled. The item becomes visible only for an online Micro800
        // controller with a presenter, and enabled only when the key switch is in RUN and nothing
        // is busy. It then updates the matching toolbar button's caption and sets Checked.
        // Example: in REMOTE_RUN the Run item is checked and the Program item unchecked but still
        // enabled. Any mode other than REMOTE_RUN or REMOTE_PROG leaves both items unchecked and
        // disabled.
        void ConnectionToolbarRemoteModeQuery(OleMenuCommand menuItem, int remoteMode)
        {
            if (menuItem == null)
            {
                return;
            }

            menuItem.Enabled = false;
            menuItem.Visible = false;

            if (!IsMicro800Context())
            {
                return; //menuItem is disabled, bail out
            }

            if (ConnectedController.Instance == null)
            {
                return; //menuItem is disabled, bail out
            }

            if (!ConnectedController.Instance.IsOnline)
            {
                return; //menuItem is disabled, bail out
            }

            if (ConnectionPresenter.Instance == null)
            {
                return; //menuItem is disabled, bail out
            }

            menuItem.Visible = true;
            // The key switch position is read before the enable decision; in any position other
            // than RUN, Enabled stays false from the start of the method.
            MechSwitchPosition mechSwitchPositon = ConnectedController.Instance.ControllerState.CurrentMechSWPosition;

            // The remote mode buttons are enabled only when the mechanical key switch is in RUN,
            // plus the usual upload/download/build check. In any other position they stay visible
            // but disabled.
            if (mechSwitchPositon == MechSwitchPosition.RUN)
            {
                menuItem.Enabled = menuItem.Visible && IsNotUploadNotDownloadNotBuildInProgress();
            }

            // Picks the cached button and caption for the requested mode. Any value other than
            // RUN_MODE is treated as program mode.
            CommandBarButton remoteModeButton = null;
            string remoteModeCaption = string.Empty;
            if (remoteMode == RUN_MODE)
            {
                remoteModeButton = connectionToolbarRunModeButton;
                remoteModeCaption = ControllerStatusRes.ConnectionToolbarRunModeCaption;
            }
            else
            {
                remoteModeButton = connectionToolbarProgramModeButton;
                remoteModeCaption = ControllerStatusRes.ConnectionToolbarProgramModeCaption;
            }

            if (remoteModeButton == null)
            {
                return; //Didn't setup in InitCommandBarObjects, bail out
            }

            // As in the connect query, a failing caption write triggers a fresh lookup, and the
            // button is chosen again from the refreshed fields.
            try
            {
                remoteModeButton.Caption = remoteModeCaption;
            }
            catch (Exception)
            {
                this.InitCommandBarObjects();
                if (remoteMode == RUN_MODE)
                {
                    remoteModeButton = connectionToolbarRunModeButton;
                }
                else
                {
                    remoteModeButton = connectionToolbarProgramModeButton;
                }
                if (remoteModeButton == null)
                {
                    return;
                }
            }
            remoteModeButton.Caption = remoteModeCaption;

            // GetCurrentControllerMode is compared with the button's mode to decide Checked; the
            // final else branch also overrides the Enabled value set earlier.
            ControllerMode controllerMode = ConnectedController.Instance.GetCurrentControllerMode();
            if ((controllerMode == ControllerMode.REMOTE_RUN && remoteMode == RUN_MODE)
                || (controllerMode == ControllerMode.REMOTE_PROG && remoteMode == PROGRAM_MODE))
            {
                #region current mode is remote prog or remote run -- checked
                menuItem.Checked = true;
                #endregion
            }
            else if ((controllerMode == ControllerMode.REMOTE_PROG && remoteMode == RUN_MODE)
                     || (controllerMode == ControllerMode.REMOTE_RUN && remoteMode == PROGRAM_MODE))
            {
                #region current mode is remote run or remote prog -- not checked
                menuItem.Checked = false;
                #endregion
            }
            else
            {
                #region current mode is unknown (power-up, startup, or halt fault -- not checked and disabled
                menuItem.Checked = false;
                menuItem.Enabled = false;
                #endregion
            }
        }
        // Runs FaultDiagnoseAction only if the action reports it is available and a presenter
        // exists.
        void ConnectionToolbarDiagnoseFaultInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.FaultDiagnoseAction.ExecuteIfAvailable();
            }
        }
        // Shown only for an online Micro800 controller with a presenter, and enabled when no
        // upload, download or build is running. Unlike the mode buttons, the key switch position
        // is ignored. The cached toolbar button then gets its picture and caption, with the same
        // look-up-again fallback if the button has gone stale.
        void ConnectionToolbarDiagnoseFaultQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            #region Do this first so we can bail out
            menuItem.Enabled = false;
            menuItem.Visible = false;

            if (!IsMicro800Context())
            {
                return; //menuItem is disabled, bail out
            }

            if (ConnectedController.Instance == null)
            {
                return; //menuItem is disabled, bail out
            }

            if (!ConnectedController.Instance.IsOnline)
            {
                return; //menuItem is disabled, bail out
            }

            if (ConnectionPresenter.Instance == null)
            {
                return; //menuItem is disabled, bail out
            }

            menuItem.Visible = true;
            menuItem.Enabled = menuItem.Visible && IsNotUploadNotDownloadNotBuildInProgress();

            if (connectionToolbarDiagnoseFaultButton == null)
            {
                return; //Didn't setup in InitCommandBarObjects, bail out
            }

            try
            {
                connectionToolbarDiagnoseFaultButton.Caption = ControllerStatusRes.ConnectionToolbarDiagnoseFaultCaption;
            }
            catch (Exception)
            {
                this.InitCommandBarObjects();
                if (connectionToolbarDiagnoseFaultButton == null)
                {
                    return;
                }
            }
            connectionToolbarDiagnoseFaultButton.Picture = this.picConnectionToolbarDiagnoseFault;
            connectionToolbarDiagnoseFaultButton.Caption = ControllerStatusRes.ConnectionToolbarDiagnoseFaultCaption;
            #endregion
        }
        // Finds a command bar by command-group GUID and menu ID through IVsProfferCommands. That
        // interface is obtained by querying the DTE object as an OLE service provider, with the
        // same GUID used as both service and interface ID. The result is null when the object
        // found is not a CommandBar.
        Microsoft.VisualStudio.CommandBars.CommandBar FindCommandBar(Guid guidCmdGroup, uint menuID)
        {
            EnvDTE.DTE dte = (EnvDTE.DTE)this.GetService(typeof(EnvDTE.DTE));
            CommandBars commandBars = (CommandBars)dte.CommandBars;
            Microsoft.VisualStudio.CommandBars.CommandBar menuBar = commandBars["MenuBar"];

            CCWVsxPackage.IOleServiceProvider serviceProvider = (CCWVsxPackage.IOleServiceProvider)dte;
            Guid guidVSService = typeof(EnvDTE.IVsProfferCommands).GUID;
            Object ivsProfferCommandsObject;
            // QueryService is declared with PreserveSig, so a failing HRESULT comes back as an int
            // instead of being thrown.
            serviceProvider.QueryService(ref guidVSService, ref guidVSService, out ivsProfferCommandsObject);
            EnvDTE.IVsProfferCommands ivsProfferCommands = (EnvDTE.IVsProfferCommands)ivsProfferCommandsObject;

            return ivsProfferCommands.FindCommandBar(
                IntPtr.Zero, ref guidCmdGroup, menuID) as Microsoft.VisualStudio.CommandBars.CommandBar;
        }
        // Walks the controls of the toolbar identified by GuidTargetExecutionCmdSet and menu ID
        // 4096u. For each control it asks DTE for the command GUID and ID and returns the first
        // control that belongs to the controller device command set with cmdIdToolbar, cast to
        // CommandBarPopup. It returns null when no control matches or when the match is not a
        // popup.
        private CommandBarPopup GetConnectionDropdown()
        {
            CommandBar controlsToolbar = FindCommandBar(GuidList.GuidTargetExecutionCmdSet,
                4096u);
            EnvDTE.DTE dte = (EnvDTE.DTE)Package.GetGlobalService(typeof(EnvDTE.DTE));
            foreach (CommandBarControl commandBarControl in controlsToolbar.Controls)
            {
                String strGuid;
                Int32 commandId;

                // CommandInfo returns the command-set GUID as a string, so it is parsed before
                // being compared with the GUID constant.
                dte.Commands.CommandInfo(commandBarControl, out strGuid, out commandId);
                Guid cmdSetUsed = new Guid(strGuid);

                if ((cmdSetUsed == GuidList.GuidControllerDeviceMenuCmdSet) && (commandId == PkgCmdIDList.cmdIdToolbar))
                {
                    return commandBarControl as CommandBarPopup;
                }
            }
            return null;
        }
        // Looks up the dropdown on every call and scans its child controls for the given ID in the
        // controller device command set. Returns null when either the dropdown or the button
        // cannot be found.
        private CommandBarButton GetConnectionDropdownItem(uint commandID)
        {
            CommandBar controlsToolbar = FindCommandBar(GuidList.GuidTargetExecutionCmdSet,
                4096u);
            CommandBarPopup connectionDropDown = GetConnectionDropdown();
            if (connectionDropDown != null)
            {
                EnvDTE.DTE dte = (EnvDTE.DTE)Package.GetGlobalService(typeof(EnvDTE.DTE));
                foreach (CommandBarControl commandBarControl in connectionDropDown.Controls)
                {
                    String strGuid;
                    Int32 commandId;

                    dte.Commands.CommandInfo(commandBarControl, out strGuid, out commandId);
                    Guid cmdSetUsed = new Guid(strGuid);

                    if ((cmdSetUsed == GuidList.GuidControllerDeviceMenuCmdSet) && (commandId == commandID))
                    {
                        return commandBarControl as CommandBarButton;
                    }
                }
            }
            return null;
        }

        // Shown only in the Micro800 context and hidden for Micro810 devices. Without write
        // permission, or when GetCCWInstanceNumber reports more than one instance, the item stays
        // visible but disabled. Otherwise it is enabled only while offline, not debugging, not
        // building and not in Rmd. Example: an offline, idle, single-instance session with write
        // permission gets an enabled item.
        void ChangeControllerMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;

                if (SuperTDB.Instance.IsMicro810)
                {
                    menuItem.Visible = false;
                }
                else if (!SELDALOR.ShellInterop.Permission.HasWritePermissions() || FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetCCWInstanceNumber() > 1)
                {
                    menuItem.Enabled = false;
                }
                else
                {
                    menuItem.Enabled = !ConnectedController.Instance.IsOnline
                        && !ConnectedController.Instance.Debugging && Utility.GetBuildState() != EnvDTE.vsBuildState.vsBuildStateInProgress
                        && !RmdFacade.GetRmdStatusQuerier().IsInRmd(); 
                }
            }
        }

        void ChangeControllerMenuInvoke(object sender, EventArgs e)
        {
            // Hands the whole change-controller flow to ControllerChangeManager; no state is
            // checked again here.
            ControllerChangeManager.Instance.ExecuteChangeControllerCommand();
        }

        // Hidden when the firmware major revision is below R7_MAJORVERSION or the device is a
        // Micro810 or Micro820. Enabled is left true even when the item is hidden.
        void DataProtectionMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;
                menuItem.Enabled = true;

                if (SuperTDB.Instance.FWOSRevision.MajorRev < PPICDConstants.R7_MAJORVERSION || SuperTDB.Instance.IsMicro810 || SuperTDB.Instance.IsMicro820)
                {
                    menuItem.Visible = false;
                }
            }
        }

        void DataProtectionMenuInvoke(object sender, EventArgs e)
        {
            // A new page creator is built on each invoke, and it opens the data protection window.
            Micro800DeviceDetailsFeaturePages.DataProtectionUI.DataProtectionPageCreator dataProtectionCreator = new Micro800DeviceDetailsFeaturePages.DataProtectionUI.DataProtectionPageCreator();

            dataProtectionCreator.ShowDataProtectionWindow();
        }

        // Returns true only when a controller exists, no build is running, and both download and
        // upload are enabled. A debug session counts as enabling both, so while debugging only a
        // running build makes it false. Example: EnableDownload false, EnableUpload true,
        // Debugging true and no build gives true; the same without Debugging gives false.
        private bool IsNotUploadNotDownloadNotBuildInProgress()
        {
            bool bNotBuildInProgress = Utility.GetBuildState() != EnvDTE.vsBuildState.vsBuildStateInProgress;

            if(ConnectedController.Instance == null)
            {
                return false;
            }
            
            bool enableDownload = ConnectedController.Instance.EnableDownload || ConnectedController.Instance.Debugging;
            bool enableUpload = ConnectedController.Instance.EnableUpload || ConnectedController.Instance.Debugging;

            return enableDownload && enableUpload && bNotBuildInProgress;
        }

        #region ArchiveManager
        // EnableModeless(0) switches off the shell's modeless windows around the
        // ShowArchiveManagerWindow call, and EnableModeless(1) turns them back on. When the shell
        // UI service is unavailable the archive manager is not opened at all.
        void ArchiveManagerMenuInvoke(object sender, EventArgs e)
        {
            IVsUIShell dialogService = Package.GetGlobalService(typeof(SVsUIShell)) as IVsUIShell;

            if (dialogService != null)
            {
                dialogService.EnableModeless(0);
                ArchiveManagerCreator.ShowArchiveManagerWindow();
                dialogService.EnableModeless(1);
            }
        }

        // Visibility depends only on a developer edition install.
        void ArchiveProjectMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            //Do not show Archive menu unless in CCW Developer installations
            menuItem.Visible = SELDALOR.ActivationPkg.FeatureMatrix.IsDeveloperEditionInstall;
            // Enabled only while offline, with at least one project in the solution, and with no
            // build, debug session or download running.
            menuItem.Enabled = !ConnectedController.Instance.IsOnline && Utility.GetActiveSolutionProjects().Count >= 1 && !SolutionItemsUtil.IsBuildingContext() && !SolutionItemsUtil.IsDebugging() && !SolutionItemsUtil.IsDownloading();
        }

        #endregion

        #region ExportProject

        void ExportProjectrMenuInvoke(object sender, EventArgs e)
        {
            ArchiveManagerCreator.ExecuteExportOperation();
        }

        // Always visible, with the same enable rules as the archive command.
        void ExportProjectMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            menuItem.Visible = true;
            menuItem.Enabled = !ConnectedController.Instance.IsOnline && Utility.GetActiveSolutionProjects().Count >= 1 &&
            !SolutionItemsUtil.IsBuildingContext() && !SolutionItemsUtil.IsDebugging() && !SolutionItemsUtil.IsDownloading();
        }

        #endregion

        #region ImportProject

        void ImportProjectMenuInvoke(object sender, EventArgs e)
        {
            ArchiveManagerCreator.ExecuteImportOperation();
        }

        // Always visible. Unlike export, no open project is needed; the offline and no-build,
        // no-debug, no-download rules still apply.
        void ImportProjectMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            menuItem.Visible = true;
            menuItem.Enabled = !ConnectedController.Instance.IsOnline && !SolutionItemsUtil.IsBuildingContext() && !SolutionItemsUtil.IsDebugging() && !SolutionItemsUtil.IsDownloading();
        }

        #endregion

        // Outside the Micro800 context the item is hidden. Inside it, the item is always visible
        // and enabled from ConnectedController.EnableBuild, or disabled when no controller exists.
        void BuildMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;

                if (ConnectedController.Instance != null)
                {
                    menuItem.Enabled = ConnectedController.Instance.EnableBuild;
                }
                else
                {
                    menuItem.Enabled = false;
                }
            }
        }

        // ExecuteBuild runs only when a controller instance exists; otherwise the click does
        // nothing.
        void BuildMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectedController.Instance != null)
            {
                ConnectedController.Instance.ExecuteBuild();
            }
        }

        // Visible only while offline, so Connect and Disconnect never show together; enabled
        // unless a build is in progress.
        void ConnectMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                if (ConnectedController.Instance != null)
                {
                    menuItem.Visible = !ConnectedController.Instance.IsOnline;
                }
                else
                {
                    menuItem.Visible = false;
                }

                menuItem.Enabled = menuItem.Visible && Utility.GetBuildState() != EnvDTE.vsBuildState.vsBuildStateInProgress;
            }
        }

        // Visible only while online; enabled only when no upload, download or build is running.
        void DisconnectMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                if (ConnectedController.Instance != null)
                {
                    menuItem.Visible = ConnectedController.Instance.IsOnline;
                }
                else
                {
                    menuItem.Visible = false;
                }

                menuItem.Enabled = menuItem.Visible &&  IsNotUploadNotDownloadNotBuildInProgress();
            }
        }

        // Uses the same toggle as Disconnect, but shows the device window first.
        void ConnectionMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ShowMicro800DeviceWindow();
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        // Runs the same toggle action as Connect; whether it disconnects depends on the action
        // itself, since no state is checked here.
        void DisconnectionMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        // Enabled when ConnectedController allows download and Rmc is not active; without a
        // controller it is visible but disabled.
        void DownloadMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;

                if (ConnectedController.Instance != null)
                {
                    menuItem.Enabled = ConnectedController.Instance.EnableDownload && !RmdFacade.IsInRmc();
                }
                else
                {
                    menuItem.Enabled = false;
                }
            }
        }

        // The shell utilities start the download, which goes through the library's download
        // operation and so reaches HandleBeforeDownload and HandleAfterDownload.
        void DownloadMenuInvoke(object sender, EventArgs e)
        {
            CcwShellUtils.ExecuteDownload();
        }

        // Mirrors the download query, using EnableUpload.
        void UploadMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = true;

                if (ConnectedController.Instance != null)
                {
                    menuItem.Enabled = ConnectedController.Instance.EnableUpload && !RmdFacade.IsInRmc();
                }
                else
                {
                    menuItem.Enabled = false;
                }
            }
        }

        void UploadMenuInvoke(object sender, EventArgs e)
        {
            CcwShellUtils.ExecuteUpload();
        }

        // Returns early with everything hidden outside the Micro800 context. Inside it,
        // SecureAction controls visibility and SetPasswordAction plus the busy check controls
        // Enabled. The change-password, clear-password and communication-access queries below
        // follow the same pattern with their own action.
        void SecureSetPasswordMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                menuItem.Visible = ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menuItem.Enabled = ConnectionPresenter.Instance.SetPasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
        }

        void SecureSetPasswordMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.SetPasswordAction.ExecuteIfAvailable();
            }
        }

        void SecureChangePasswordMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                menuItem.Visible = ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menuItem.Enabled = ConnectionPresenter.Instance.ChangePasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
        }

        void SecureChangePasswordMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.ChangePasswordAction.ExecuteIfAvailable();
            }
        }

        void SecureClearPasswordMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                menuItem.Visible = ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menuItem.Enabled = ConnectionPresenter.Instance.ClearPasswordAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
        }

        void SecureClearPasswordMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.ClearPasswordAction.ExecuteIfAvailable();
            }
        }

        void SecureCommunicationAccessMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.CommunicationAccessAction.ExecuteIfAvailable();
            }
        }

        void SecureCommunicationAccessMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
                return;
            }

            if (ConnectionPresenter.Instance != null)
            {
                menuItem.Visible = ConnectionPresenter.Instance.SecureAction.IsAvailable;
                menuItem.Enabled = ConnectionPresenter.Instance.CommunicationAccessAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress();
            }
            else
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
        }

        // The item is shown only when the device supports the axis monitor. If it does, visibility
        // narrows to a connected, online controller, and the presenter decides Enabled. Example:
        // supported but offline gives a hidden item that may still be marked enabled.
        void AxisMonitorMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = SuperTDB.Instance.IsAxisMonitorSupported;
                if (!menuItem.Visible)
                {
                    menuItem.Enabled = false;
                }
                else
                {
                    menuItem.Visible = ConnectedController.Instance != null && ConnectedController.Instance.IsConnected() && ConnectedController.Instance.IsOnline;
                    menuItem.Enabled = ConnectionPresenter.Instance != null && ConnectionPresenter.Instance.IsAxisMonitorEnabled();
                }
            }
        }

        void AxisMonitorMenuInvoke(object sender, EventArgs e)
        {
            if(ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.AxisMonitorAction.ExecuteIfAvailable();
            }
        }

        // Visible while connected and online. Enabled needs the diagnose action, no upload,
        // download or build in progress, and an active debug session.
        void DiagnoseControllerMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = ConnectedController.Instance.IsConnected() && ConnectedController.Instance.IsOnline;
                menuItem.Enabled = ConnectionPresenter.Instance.ControllerDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress()
                                   && ConnectedController.Instance.Debugging;
            }
        }

        void DiagnoseControllerMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.ControllerDiagnoseAction.ExecuteIfAvailable();
            }
        }

        // Same rules as the controller diagnose query, using FaultDiagnoseAction.
        void DiagnoseFaultMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = ConnectedController.Instance.IsConnected() && ConnectedController.Instance.IsOnline;
                menuItem.Enabled = ConnectionPresenter.Instance.FaultDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress()
                                   && ConnectedController.Instance.Debugging;
            }
        }

        void DiagnoseFaultMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.FaultDiagnoseAction.ExecuteIfAvailable();
            }
        }

        // First gated on CommonDiagnoseFunction reporting communication diagnosis; after that it
        // uses the same online, busy and debugging rules as the other diagnose items, with
        // NetworkDiagnoseAction.
        void DiagnoseCommunicationMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            if (!IsMicro800Context())
            {
                menuItem.Visible = false;
                menuItem.Enabled = false;
            }
            else
            {
                menuItem.Visible = CommonDiagnoseFunction.IsCommunicationDiagnoseAvailable();
                if (!menuItem.Visible)
                {
                    menuItem.Enabled = false;
                }
                else
                {
                    menuItem.Visible = ConnectedController.Instance.IsConnected() && ConnectedController.Instance.IsOnline;
                    menuItem.Enabled = ConnectionPresenter.Instance.NetworkDiagnoseAction.IsAvailable && IsNotUploadNotDownloadNotBuildInProgress() && ConnectedController.Instance.Debugging;
                }
            }
        }

        void DiagnoseCommunicationMenuInvoke(object sender, EventArgs e)
        {
            if (ConnectionPresenter.Instance != null)
            {
                ConnectionPresenter.Instance.NetworkDiagnoseAction.ExecuteIfAvailable();
            }
        }
        
        // Shown and enabled together only in the Micro800 context, when the Rmd feature exists and
        // the edition is developer.
        void QueryRmdSubMenuStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            menuItem.Visible = IsMicro800Context()
                               && RmdFacade.IsRmdFeatureExistingInDevice(null)
                               && RmdFacade.IsDeveloperEdition();
            menuItem.Enabled = menuItem.Visible;
        }

        // Visible and enabled exactly in the Micro800 context; used by menu hosts whose children
        // have their own queries.
        void CCWinControllerContextMenuQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            menuItem.Visible = IsMicro800Context();
            menuItem.Enabled = menuItem.Visible;
        }
        // Accepts both Micro800 and managed-device contexts.
        void CCWinSupportedDeviceContextQuery(object sender, EventArgs e)
        {
            OleMenuCommand menuItem = sender as OleMenuCommand;
            if (menuItem == null)
            {
                return;
            }

            menuItem.Visible = IsDeviceSupported();
            menuItem.Enabled = menuItem.Visible;
        }

#region Do nothing menu invoke
        void DoNothingMenuInvoke(object sender, EventArgs e)
        {
            //This function implements the menu command for an EMPTY menu. 
            //For example a menu that is there just to host darkable submenus but is not itself a selectable menu invokes
            //this this function.
        }
#endregion

        #region Guided Startups

        // Selects a feature page in the device window from the command's argument string. Missing
        // OleMenuCmdEventArgs or a blank argument ends the call without any change.
        void NavigationMenuInvoke(object sender, EventArgs e)
        {
            OleMenuCmdEventArgs eventArgs = e as OleMenuCmdEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            // The argument becomes the feature identifier in SelectionPresenter. For example,
            // "Ethernet" selects the same page HandleConnectionCompleted selects when the Ethernet
            // settings differ.
            string presentationIdentifier = ((object)eventArgs.InValue).ToString();
            if (string.IsNullOrWhiteSpace(presentationIdentifier))
            {
                return;
            }

            SelectionPresenter.Instance.ChangeValue(SelectionPresenter.Instance.FeatureSelectionProp, presentationIdentifier, null);

            ShowMicro800DeviceWindow();
        }
        #endregion

        #endregion

        #region Initialization

        // One-time process setup, called from the constructor. The static IsInitialized_ flag
        // makes a second package object throw instead of hooking the server-process watchers
        // twice. The shell utilities and connection manager singletons are created here, and the
        // static Instance is pointed at this package.
        void InitializeOnce()
        {
            logger_.Debug(string.Format(CultureInfo.CurrentCulture, "Entering InitializeOnce of: {0}", this.ToString()));
            if (IsInitialized_)
            {
                Exception ex = new Exception("CCW Already initialized");
                logger_.Fatal(ex);
                throw ex;
            }

            SELDALOR.CCWShellUtilities.CCWShellUtilities ccwUtility = SELDALOR.CCWShellUtilities.CCWShellUtilities.Instance; //make sure it's alive for CommonDiagnoseFunction
            // Reading Instance creates the connection manager now; DisposeResources later releases
            // its permission, stops its server process and disposes it.
            CCWControllerConnectionManager ccwControllerConnManager = CCWControllerConnectionManager.Instance;

            // The static Instance property returns this value; ShowMicro800DeviceWindow and
            // OnErrorNavigationEvent go through it.
            sPackage_ = this;

            // Both watchers start before any upload, download or online change can run, so
            // opcServerInstanceCounter counts process starts and exits from this point.
            // WaitForOPCServerTermination relies on that count.
            HookOPCServerTerminate();

            HookOPCServerStart();

            IsDownloadAfterBuild = false;

            IsInitialized_ = true;
        }

        // Configures log4net from an XML file under the common application data folder, but only
        // while the __CCWLogPath__ global property is unset. A later call in the same process
        // therefore leaves the existing configuration alone. The log path property is set before
        // XmlConfigurator.Configure runs, so it is already present while the configuration file is
        // read.
        static void InitializeLogger()
        {
            var ccwLogPath = log4net.GlobalContext.Properties["__CCWLogPath__"];

            if (ccwLogPath == null)
            {
                string ccwLogFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenlevio\\CCW\\Log\\SELDALOR.Logging.log");
                log4net.GlobalContext.Properties["__CCWLogPath__"] = ccwLogFileName;
                
                string log4netConfigurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenlevio\\CCW\\SELDALOR.Logging.Config.xml");
                FileInfo log4netConfigFile = new FileInfo(log4netConfigurationPath);
                log4net.Config.XmlConfigurator.Configure(log4netConfigFile);
                logger_.DebugFormat("Configured log4net");
            }
        }

        // Starts a WMI watcher for deletion events of the named server process, polled once per
        // second as the WQL Within clause sets. Each event decrements opcServerInstanceCounter
        // through HandleOPCServerTerminated. The field check keeps a second watcher from being
        // created. A failure is logged and rethrown, and because this runs from the constructor,
        // the package fails to construct.
        private void HookOPCServerTerminate()
        {
            try
            {
                if (this.wmiOPCServerClosed_ == null)
                {
                    this.wmiOPCServerClosed_ = new ManagementEventWatcher();
                    this.wmiOPCServerClosed_.Query = new WqlEventQuery(
@"Select * From __InstanceDeletionEvent Within 1 
                          Where (TargetInstance Isa 'Win32_Process' AND   
                                 TargetInstance.Name = 'RAIXLSVR.exe')");
                    this.wmiOPCServerClosed_.EventArrived +=
new EventArrivedEventHandler(HandleOPCServerTerminated);
                    this.wmiOPCServerClosed_.Start();
                }
            }
            catch (Exception e)
            {
                logger_.Error(e);
                throw;
            }
        }

        // Counterpart of HookOPCServerTerminate: creation events increment
        // opcServerInstanceCounter, with the same single-creation check and rethrow on failure.
        private void HookOPCServerStart()
        {
            try
            {
                if (this.wmiOPCServerStarted_ == null)
                {
                    this.wmiOPCServerStarted_ = new ManagementEventWatcher();
                    this.wmiOPCServerStarted_.Query = new WqlEventQuery(
@"Select * From __InstanceCreationEvent Within 1 
                          Where (TargetInstance Isa 'Win32_Process' AND   
                                 TargetInstance.Name = 'RAIXLSVR.exe')");
                    this.wmiOPCServerStarted_.EventArrived +=
new EventArrivedEventHandler(HandleOPCServerStarted);
                    this.wmiOPCServerStarted_.Start();
                }
            }
            catch (Exception e)
            {
                logger_.Error(e);
                throw;
            }
        }

        // A solution listener is advised only when the DTE application object exists;
        // DisposeResources disposes it.
        private void InitializeSolutionListener()
        {
            var appObj = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetApplicationObject();
            if (appObj != null)
            {
                this.solutionListener_ = new SolutionListener(this, appObj);
                this.solutionListener_.Advise();
            }
        }

        private void InitializeIdleLoop()
        {
            Application.Idle += new EventHandler(Application_IdleLoop);
        }

        // Registers feature objects with the feature-matrix service and creates two local
        // FeatureMatrix instances, one for FeatureDebug and one for FeatureBuild. Each is bound to
        // its own GUID and starts with access disabled. The idle loop, ExecuteDebug,
        // SelectionChanged and OnBuildModeChanged later lift or restore their constraints. Without
        // a DTE object nothing is created and both matrix fields stay null.
        void InitializeFeatureMatrix()
        {
            var dte2 = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetApplicationObject();
            if (dte2 == null)
            {
                return;
            }

            ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix isaRight = this.GetService(typeof(ISaGRAF.Acf.Core.Rights.SAcfFeatureMatrix)) as ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix;

            ICcwFeatureMatrixService fmService = this.GetService(typeof(ICcwFeatureMatrixService)) as ICcwFeatureMatrixService;
          
            if (fmService != null)
            {
                fmService.Register(new LaptopFromMarsFeature(isaRight));
            }

            // Debug features start locked; they open only while ConnectedController reports
            // EnableDebug, as checked by the idle loop and ExecuteDebug.
            this.localFeatureMatrixForDebug_ = new FeatureMatrix();
            this.localFeatureMatrixForDebug_.Init(dte2, new List<FeatureType> { FeatureType.FeatureDebug }, this._guidFeatureMatrixForDebug);
            this.localFeatureMatrixForDebug_.DisableAccess();

            var deviceInfo = Micro800DeviceDetailsDataModel.DeviceInfo.Instance;
            if (fmService != null)
            {
                // The Rmd features get the shared device info and the ISaGRAF rights object, and
                // they are registered only when the service exists.
                fmService.Register(new RmdFeature(CCWSingleton.Instance.GetDeviceInfo(), isaRight));
                fmService.Register(new RmdModeFeature(CCWSingleton.Instance.GetDeviceInfo(), isaRight));
            }

            // Build features also start locked; RefreshBuildMenu opens them whenever EnableBuild
            // is true.
            this._localFeatureMatrixForBuild = new FeatureMatrix();
            this._localFeatureMatrixForBuild.Init(dte2, new List<FeatureType> { FeatureType.FeatureBuild }, this._guidFeatureMatrixForBuild);
            this._localFeatureMatrixForBuild.DisableAccess();
        }

        // Runs on every Application.Idle tick. CompareExchange lets the body run only while
        // idleLoopBusy_ is 0 and sets it to 1 during the body, so an idle event raised during the
        // body is skipped. While a cam project exists, the body mirrors EnableDebug into the debug
        // matrix and EnableBuild into the build matrix, then clears the flag.
        internal void Application_IdleLoop(object sender, EventArgs e)
        {
            if (Interlocked.CompareExchange(ref this.idleLoopBusy_, 1, 0) == 0)
            {
                if (CcwShellUtils.GetCamProject() != null)
                {
                    bool isDebugging = ConnectedController.Instance.EnableDebug;
                    if (isDebugging)
                    {
                        this.localFeatureMatrixForDebug_.RemoveAccessConstraints();
                    }
                    else
                    {
                        this.localFeatureMatrixForDebug_.DisableAccess();
                    }

                    RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
                }
                Interlocked.Exchange(ref this.idleLoopBusy_, 0);
            }
        }

        // Forces the busy flag back to 0 so the next idle tick runs the body; called on solution
        // open and close and on project add and remove.
        internal void ResetIdleLoop()
        {
            Interlocked.Exchange(ref this.idleLoopBusy_, 0);
            logger_.Debug("ResetIdleLoop");
        }

        // Detaches, stops and disposes the watcher and clears the field, so HookOPCServerTerminate
        // could create a new one. Does nothing when no watcher exists. The removal works because
        // delegates built from the same method and target compare equal.
        private void UnHookOPCServerTerminate()
        {
            if (this.wmiOPCServerClosed_ != null)
            {
                this.wmiOPCServerClosed_.EventArrived -=
new EventArrivedEventHandler(HandleOPCServerTerminated);
                this.wmiOPCServerClosed_.Stop();
                this.wmiOPCServerClosed_.Dispose();
                this.wmiOPCServerClosed_ = null;
            }
        }

        // Same teardown for the creation watcher.
        private void UnHookOPCServerStarted()
        {
            if (this.wmiOPCServerStarted_ != null)
            {
                this.wmiOPCServerStarted_.EventArrived -=
new EventArrivedEventHandler(HandleOPCServerStarted);
                this.wmiOPCServerStarted_.Stop();
                this.wmiOPCServerStarted_.Dispose();
                this.wmiOPCServerStarted_ = null;
            }
        }

        // Clears open-time state. The stored exception is dropped only when it is a
        // CCWTypeVersionException; other exception types are kept. With WasBuiltAfterOpen false,
        // IsProjectNeedBuild returns true until something sets it again, so a download builds
        // first.
        public void SolutionInitializeAfterOpen()
        {
            this.ResetIdleLoop();
            if (this.TypeVersionException != null && this.TypeVersionException is CCWTypeVersionException)
            {
                TypeVersionException = null;   // reset it
            }

            ConnectedController.Instance.WasBuiltAfterOpen = false;
        }

        // Tears down the device info only if InitializeDeviceInfo set it up. This path takes the
        // controller offline without first checking IsOnline, then re-arms the idle loop.
        public void SolutionUninitializeAfterClose()
        {
            if (deviceInfoIsInitialized)
            {
                ConnectedController.Instance.GoOffline();
                CCWSingleton.Instance.GetDeviceInfo().Uninitialize();
                deviceInfoIsInitialized = false;
            }

            this.ResetIdleLoop();
        }

        // Connects ConnectedController, the module keeper and the project's target-execution
        // operations to this package for a newly added Micro800 project. Every event is removed
        // before it is added, so repeated calls leave a single subscription. Delegate properties
        // such as chgConfigSlnToTarget and GetProjectTargetName are simply overwritten.
        private void RegisterProjectEventHandlers(IAcfCamProject camProject)
        {
            ConnectedController.Instance.StopDebugging -= Utility.StopDebugging;
            ConnectedController.Instance.StopDebugging += Utility.StopDebugging;
            ConnectedController.Instance.StartDebugging -= this.ExecuteDebug;
            ConnectedController.Instance.StartDebugging += this.ExecuteDebug;
            ConnectedController.Instance.chgConfigSlnToTarget = Utility.SetConfigSlnsTargetToValue;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject -= Utility.SetOnlineToDeviceInConfigSln;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject += Utility.SetOnlineToDeviceInConfigSln;
            ConnectedController.Instance.GetProjectTargetName = Utility.GetTargetNameAsString;

            var dte2 = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetApplicationObject();
            if (dte2 != null)
            {
                ConnectedController.Instance.InitializeEvents(dte2);
            }

            CCWModuleKeeper.Instance.InitializeProjEvents(dte2);

            // The three operations get custom invoke and query objects plus before/after handlers;
            // each is skipped when the project offers no IIsa5TargetExecution.
            this.InitializeDownloadEvents(camProject);
            this.InitializeUploadEvents(camProject);
            this.InitializeOnlineChangeEvents(camProject);

            if (this.ErrorTaskProvider != null)
            {
                this.ErrorTaskProvider.NavigationEvent -= this.OnErrorNavigationEvent;
                this.ErrorTaskProvider.NavigationEvent += this.OnErrorNavigationEvent;
            }

            ConnectedController.Instance.IsBuildBegan -= HandleBuildBegan;
            ConnectedController.Instance.IsBuildBegan += HandleBuildBegan;
            ConnectedController.Instance.PostCrcCheck -= HandlePostCrcCheck;
            ConnectedController.Instance.PostCrcCheck += HandlePostCrcCheck;
            ConnectedController.Instance.ConnectionCompleted -= HandleConnectionCompleted;
            ConnectedController.Instance.ConnectionCompleted += HandleConnectionCompleted;
        }

        // Reverses the registrations for a removed project: events from DTE and the module keeper,
        // the operation hooks, error navigation and the controller events. The StartDebugging
        // subscription and the assigned delegate properties are left as they are.
        private void UnregisterProjectEventHandlers(IAcfCamProject camProject)
        {
            var dte2 = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetApplicationObject();
            if (dte2 != null)
            {
                ConnectedController.Instance.UnInitializeEvents(dte2);
            }

            CCWModuleKeeper.Instance.UnInitializeProjEvents(dte2);

            ConnectedController.Instance.StopDebugging -= Utility.StopDebugging;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject -= Utility.SetOnlineToDeviceInConfigSln;

            this.UnInitializeDownloadEvents(camProject);
            this.UnInitializeUploadEvents(camProject);
            this.UnInitializeOnlineChangeEvents(camProject);

            if (this.ErrorTaskProvider != null)
            {
                this.ErrorTaskProvider.NavigationEvent -= this.OnErrorNavigationEvent;
            }

            ConnectedController.Instance.IsBuildBegan -= HandleBuildBegan;
            ConnectedController.Instance.PostCrcCheck -= HandlePostCrcCheck;
            ConnectedController.Instance.ConnectionCompleted -= HandleConnectionCompleted;
        }

        // Replaces the library's download invoke and query with DownloadInvokeAction and
        // DownloadQueryAction and adds the before/after handlers. HandleBeforeDownload's path
        // clears CustomInvoke once the controller has accepted the download, and
        // HandleAfterDownload installs a new DownloadInvokeAction, so each download starts with
        // the custom invoke in place.
        private void InitializeDownloadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.Download.CustomInvoke = new DownloadInvokeAction();
                isa5TargetExecutionService.Download.CustomQuery = new DownloadQueryAction();
                isa5TargetExecutionService.Download.BeforeInvoke -= this.HandleBeforeDownload;
                isa5TargetExecutionService.Download.BeforeInvoke += this.HandleBeforeDownload;
                isa5TargetExecutionService.Download.AfterInvoke -= this.HandleAfterDownload;
                isa5TargetExecutionService.Download.AfterInvoke += this.HandleAfterDownload;
            }
        }

        // Same arrangement for upload: HandleBeforeUpload may clear CustomInvoke and
        // HandleAfterUpload puts a new UploadInvokeAction back.
        private void InitializeUploadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.Upload.CustomInvoke = new UploadInvokeAction();
                isa5TargetExecutionService.Upload.CustomQuery = new UploadQueryAction();
                isa5TargetExecutionService.Upload.BeforeInvoke -= this.HandleBeforeUpload;
                isa5TargetExecutionService.Upload.BeforeInvoke += this.HandleBeforeUpload;
                isa5TargetExecutionService.Upload.AfterInvoke -= this.HandleAfterUpload;
                isa5TargetExecutionService.Upload.AfterInvoke += this.HandleAfterUpload;
            }
        }

        // Same arrangement for online change, with HandleBeforeOnlineChange and
        // HandleAfterOnlineChange.
        private void InitializeOnlineChangeEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.OnlineChange.CustomInvoke = new OnlineChangeInvokeAction();
                isa5TargetExecutionService.OnlineChange.CustomQuery = new OnlineChangeQueryAction();
                isa5TargetExecutionService.OnlineChange.BeforeInvoke -= this.HandleBeforeOnlineChange;
                isa5TargetExecutionService.OnlineChange.BeforeInvoke += this.HandleBeforeOnlineChange;
                isa5TargetExecutionService.OnlineChange.AfterInvoke -= this.HandleAfterOnlineChange;
                isa5TargetExecutionService.OnlineChange.AfterInvoke += this.HandleAfterOnlineChange;
            }
        }

        // Sets the custom invoke and query back to null and removes both handlers, so the
        // library's own download handling applies again.
        private void UnInitializeDownloadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.Download.CustomInvoke = null;
                isa5TargetExecutionService.Download.CustomQuery = null;
                isa5TargetExecutionService.Download.BeforeInvoke -= this.HandleBeforeDownload;
                isa5TargetExecutionService.Download.AfterInvoke -= this.HandleAfterDownload;
            }
        }

        private void UnInitializeUploadEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.Upload.CustomInvoke = null;
                isa5TargetExecutionService.Upload.CustomQuery = null;
                isa5TargetExecutionService.Upload.BeforeInvoke -= this.HandleBeforeUpload;
                isa5TargetExecutionService.Upload.AfterInvoke -= this.HandleAfterUpload;
            }
        }

        private void UnInitializeOnlineChangeEvents(IAcfCamProject camProject)
        {
            IIsa5TargetExecution isa5TargetExecutionService = camProject.GetService(typeof(IIsa5TargetExecution)) as IIsa5TargetExecution;
            if (isa5TargetExecutionService != null)
            {
                isa5TargetExecutionService.OnlineChange.CustomInvoke = null;
                isa5TargetExecutionService.OnlineChange.CustomQuery = null;
                isa5TargetExecutionService.OnlineChange.BeforeInvoke -= this.HandleBeforeOnlineChange;
                isa5TargetExecutionService.OnlineChange.AfterInvoke -= this.HandleAfterOnlineChange;
            }
        }

        // Lets the shell ask whether the package may close. When the device window exists, it is
        // closed with one flag if the device configuration is dirty and another if it is not. Only
        // an E_ABORT from the dirty-case close sets canClose to false. Without a device window
        // canClose stays true.
        protected override int QueryClose(out bool canClose)
        {
            canClose = true;

            IVsWindowFrame windowFrame = this.GetToolWindow<DeviceWindow>();
            if (windowFrame != null)
            {
                if (CCWSingleton.Instance.GetDeviceInfo() != null && CCWSingleton.Instance.GetDeviceInfo().IsWorkingConfigDirty)
                {
                    int hr = windowFrame.CloseFrame(0x10400u);
                    if (hr == VSConstants.E_ABORT)
                    {
                        canClose = false;
                    }
                }
                else
                {
                    windowFrame.CloseFrame(0x10100u);
                }
            }

            return VSConstants.S_FALSE;
        }

        // FindToolWindow is called with create set to false, so this returns null when the window
        // has never been created, instead of creating it.
        internal IVsWindowFrame GetToolWindow<T>() where T : ToolWindowPane
        {
            ToolWindowPane toolWindow = this.FindToolWindow(typeof(T), 0, false);

            return (toolWindow != null) ? toolWindow.Frame as IVsWindowFrame : null;
        }

        private void InitializeStyles()
        {
            this.RegisterControllerNodeImages();
            this.RegisterPouNodeImages();
        }

        // Unlike RegisterPouNodeImages, a missing style manager or style provider throws here, and
        // the exception propagates out of Initialize. Each provider style is registered twice:
        // OfflineStyle with the plain 32x32 thumbnail and OnlineStyle with the same thumbnail
        // inside a light-green border.
        private void RegisterControllerNodeImages()
        {
            IAcfStyleManager styleManager = GetService(typeof(IAcfStyleManager)) as IAcfStyleManager;
            if (styleManager == null)
            {
                throw new NullReferenceException("Failed to get ACF style manager!");
            }

            IControllerNodeStyleProvider vsProvider = this.GetNodeStyleProvider();
            if (vsProvider == null)
            {
                throw new NullReferenceException("Failed to get node style provider!");
            }

            IEnumerable<IControllerNodeStyle> controllerNodeStyleList = vsProvider.GetNodeStyles();
            foreach (IControllerNodeStyle nodeStyle in controllerNodeStyleList)
            {
                Image nodeStyleThumb = this.GetThumb(nodeStyle.Image);
                Image onlineImage = this.GetOnlineThumb(nodeStyleThumb);

                styleManager.RegisterStyle(nodeStyle.OfflineStyle, nodeStyle.Name, nodeStyle.Description, nodeStyleThumb);
                styleManager.RegisterStyle(nodeStyle.OnlineStyle, nodeStyle.Name, nodeStyle.Description, onlineImage);
            }
        }

        // Replaces the icons of existing ISa5 styles; UpdateAcfStyle skips any style that is not
        // registered. The two open-folder styles do not exist beforehand, so they are registered
        // as new styles with the package's own GUIDs.
        private void RegisterPouNodeImages()
        {
            IAcfStyleManager styleManager = GetService(typeof(IAcfStyleManager)) as IAcfStyleManager;
            if (styleManager == null)
            {
                return;
            }

            UpdateAcfStyle(styleManager, StylesIsa5.LD_Interrupt, ShellAndIFRes.LDInterrupt);
            UpdateAcfStyle(styleManager, StylesIsa5.LD_Interrupt_Locked, ShellAndIFRes.LDInterruptLocked);
            UpdateAcfStyle(styleManager, StylesIsa5.ST_Interrupt, ShellAndIFRes.STInterrupt);
            UpdateAcfStyle(styleManager, StylesIsa5.ST_Interrupt_Locked, ShellAndIFRes.STInterruptLocked);
            UpdateAcfStyle(styleManager, StylesIsa5.FBD_Interrupt, ShellAndIFRes.FBDInterrupt);
            UpdateAcfStyle(styleManager, StylesIsa5.FBD_Interrupt_Locked, ShellAndIFRes.FBDInterruptLocked);
            UpdateAcfStyle(styleManager, StylesIsa5.ProgramsGroup, ShellAndIFRes.ProgramsFolderClose);
            UpdateAcfStyle(styleManager, StylesIsa5.FunctionBlocksGroup, ShellAndIFRes.FBlocksFolderClose);

            styleManager.RegisterStyle(GuidList.GuidOptimusProgramsFolderOpenStyle, "ProgramsFolderOpen", string.Empty,
                ShellAndIFRes.ProgramsFolderOpen);
            styleManager.RegisterStyle(GuidList.GuidOptimusFunctionBlocksFolderOpenStyle, "FunctionBlocksFolderOpen", string.Empty,
                ShellAndIFRes.FBlocksFolderOpen);
        }

        // Changes the icon in place on the style object the manager returns; an unknown GUID is
        // ignored.
        private void UpdateAcfStyle(IAcfStyleManager styleManager, Guid styleGuid, Icon icon)
        {
            IAcfStyle style = styleManager.GetStyle(styleGuid);
            if (style == null)
            {
                return;
            }

            style.Icon = icon;
        }

        // Scales an image into a 32x32 white, 24-bit bitmap, keeping its aspect ratio and centring
        // it. Landscape and square images are fitted to the 32-pixel width and portrait images to
        // a 30-pixel height.
        public Image GetThumb(Image image)
        {
            int width = image.Width;
            int height = image.Height;
            double rate = (double)width / (double)height;

            int newWidth;
            int newHeight;

            if (image.Width >= image.Height)
            {
                newWidth = 32;
                // The -2 keeps a landscape image slightly shorter than its fitted width. Example:
                // 64x32 gives rate 2, a 32x14 image, drawn at offset (0, 9). A square image
                // becomes 32x30 at (0, 1).
                newHeight = (int)(newWidth / rate) - 2;
            }
            else
            {
                newHeight = 30;
                // Example: 20x40 gives rate 0.5, a 15x30 image, drawn at offset (8, 1).
                newWidth = (int)(newHeight * rate);
            }

            int x = (32 - newWidth) / 2;
            int y = (32 - newHeight) / 2;

            Bitmap bmp = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
            // Nearest-neighbour sampling copies pixels without smoothing when the image is
            // resized.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

            g.DrawImage(image, new Rectangle(x, y, newWidth, newHeight), new Rectangle(0, 0, width, height),
                GraphicsUnit.Pixel);
            g.Dispose();

            return bmp;
        }

        // Copies the image onto a new 32x32 bitmap at (0, 0) and draws a 4-pixel light-green
        // rectangle starting at (2, 2), with sides equal to the image width minus 4. For the 32x32
        // thumbnails from GetThumb the rectangle is 28x28. Because the pen is centred on that
        // path, the border covers about the outer 4 pixels.
        private Image GetOnlineThumb(Image image)
        {
            Bitmap bmp = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(bmp);
            g.DrawImage(image, new Point(0, 0));
            #region draw a green square around the thumbnail
            Brush green = new SolidBrush(Color.LightGreen);
            Pen border = new Pen(green);
            border.Color = Color.LightGreen;
            border.Width = 4.0f;
            g.DrawRectangle(border, 2, 2, image.Width - 4, image.Width - 4);
            #endregion
            g.Dispose();
            border.Dispose();
            green.Dispose();
            return bmp;
        } 

        // Creates the error-task provider over the DTE service provider and a ServiceContainer
        // whose parent is the package, then adds the document manager and annexed file port
        // services.
        private void RegisterServices()
        {
            this.ErrorTaskProvider = new CCWErrorTaskServiceProvider(new ServiceProvider(FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.GetApplicationObject() as Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
            services_ = new ServiceContainer(this);
			// With promote set to true, ServiceContainer also adds each service to the parent
			// container it gets from the package, so callers can reach it through the package.
			services_.AddService(typeof(Standard.Isa5DocumentManagerExpress), new Standard.Isa5DocumentManagerExpress(services_), true);
            services_.AddService(typeof(AnnexedFilePort), new AnnexedFilePort(services_), true);
        }

        #endregion

        /// <summary>
        /// Dispose the object.
        /// Objects implementing IDispose are required to supply this function.
        /// It must be safe to call this function multiple times.
        /// </summary>
        /// <param name="disposing">
        /// If true this method was called from User code, 
        /// false if called by GC Finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The disposing flag is written as "true" or "false" into the log message.
            logger_.Info(string.Format(CultureInfo.CurrentCulture, "Entering Dispose({1}) of: {0}", this.ToString(), disposing ? "true" : "false"));

            // Managed resources are released only when disposing is true; the tree-node listener
            // is unadvised and services_ cleared in both cases.
            if (disposing)
            {
                this.DisposeResources();
            }
            SubscribeAcfTreeNodeListener(false);
            base.Dispose(disposing);
            services_ = null;
        }

        // Releases resources in order: the solution listener, then the connection manager's
        // permission and server process, then both WMI watchers. The manager itself and the
        // service container are disposed last.
        private void DisposeResources()
        {
            logger_.Debug(string.Format(CultureInfo.CurrentCulture, "Entering DisposeResources of: {0}", this.ToString()));
            if (this.solutionListener_ != null)
            {
                this.solutionListener_.Dispose();
            }

            CCWControllerConnectionManager.Instance.ReleaseConnPermission();
            CCWControllerConnectionManager.Instance.StopCommServerProcess();

            this.UnHookOPCServerTerminate();
            this.UnHookOPCServerStarted();
            
            CCWControllerConnectionManager.Instance.Dispose();
            if (services_ != null)
            {
                services_.Dispose();
            }
        }

        #region Event Handlers
        // Reacts to projects joining or leaving the solution, using only the first Micro800
        // project in the change. Add initializes the device info, subscribes to CIP refreshes,
        // registers the operation handlers and variable monitoring, and shows the device window.
        // Remove closes the window, goes offline, uninitializes the device info, unregisters the
        // handlers and runs the RmdClearByClose task. Reset and the other actions are ignored.
        void HandleProjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                IAcfProject newProject = FirstMicro800ProjectOrNull(e.NewItems);
                if (newProject != null)
                {
                    // Removing before adding, with InitializeDeviceInfo in between, leaves a
                    // single CIPObjectsRefreshed subscription even if a Micro800 project is added
                    // again.
                    CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCIPObjectsRefreshed;
                    InitializeDeviceInfo();
                    CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed += HandleCIPObjectsRefreshed;

                    this.RegisterProjectEventHandlers(newProject.CamProject);

                    RmdFacade.UpdateRmdModeButtonStatus(CCWSingleton.Instance.GetDeviceInfo());
                    VarRefMonitor.Instance.Register(newProject.CamProject as IVariableConsumer);
                    RmdFacade.InitializeVariableReferenceCount();
                    //create device window

                    ShowMicro800DeviceWindow();
                    // Re-arms the idle loop so the feature matrices are refreshed for the new
                    // project on the next idle tick.
                    this.ResetIdleLoop();
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // no need to handle it
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                IAcfProject oldProject = FirstMicro800ProjectOrNull(e.OldItems);
                if (oldProject != null)
                {
                    IVsWindowFrame windowFrame = this.GetToolWindow<DeviceWindow>();
                    if (windowFrame != null)
                    {
                        // Closed with the same flag QueryClose uses for a configuration that is
                        // not dirty.
                        windowFrame.CloseFrame(0x10100u);
                    }
                    CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCIPObjectsRefreshed;
                    // Here, unlike SolutionUninitializeAfterClose, the device info is
                    // uninitialized whether or not deviceInfoIsInitialized is set.
                    if (ConnectedController.Instance.IsOnline)
                    {
                        ConnectedController.Instance.GoOffline();
                    }
                    CCWSingleton.Instance.GetDeviceInfo().Uninitialize();
                    deviceInfoIsInitialized = false;
                    this.UnregisterProjectEventHandlers(oldProject.CamProject);

                    RmdFacade.UpdateRmdModeButtonByEdition();
                    this.ResetIdleLoop();

                    // The clear task runs last, after the project's handlers have been removed.
                    var rmdClearByCloseTask = RmdFacade.GetExecutableTask(TaskTypes.RmdClearByClose);
                    rmdClearByCloseTask.Execute();
                }
            }
        }

        // Starts an upload. Before the library operation runs, it shows the device window and
        // output pane, notifies the module keeper, writes the OPC configuration file and asks
        // ConnectedController to upload. Being offline afterwards is reported through Failed on
        // the event args.
        void HandleBeforeUpload(object sender, EventArgs e)
        {
            AcfCamProjectMenuCommandEventArgs eventArgs = e as AcfCamProjectMenuCommandEventArgs;
            
            ShowMicro800DeviceWindow();

            logger_.DebugFormat("SELDALOR.Vsx: Upload Before Execution: entering callback");

            CcwShellUtils.BringUpOutputWindow();
            CCWModuleKeeper.Instance.OnBeforeUpload();
            GenerateOPCConfigurationFile();

            ConnectedController.Instance.Upload();
            if (!ConnectedController.Instance.IsOnline) 
            {
                eventArgs.Failed = true;
                return;
            }
           
            // The target-execution service is read from the current cam project here rather than
            // from the event sender.
            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
            // CustomInvoke is cleared only when the controller is online with Upload as its
            // in-progress action. Otherwise the custom invoke stays, which the log line calls
            // cancelling the ISaGRAF upload.
            if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.Upload)
            {
                isa5TargetExecutionService.Upload.CustomInvoke = null;
            }
            else
            {
                logger_.Debug("SELDALOR.Vsx: Upload Before Execution: Cancelling the ISaGRAF upload.");
            }

            logger_.DebugFormat("SELDALOR.Vsx: Upload Before Execution: returning");
        }

        // Compares the offline project's MajorTargetRevision with that of the last imported
        // (uploaded) project, ignoring letter case. It returns true only when both providers and
        // both infos exist and the revisions differ. Both out values are still filled when the
        // result is false, so the caller can use them only after a true result.
        private bool IsOfflineProjectVersionMismatchWithUploadedProject(out ICcwControllerInfo offlineProjectInfo, out ICcwControllerInfo uploadedProjectInfo)
        {
            offlineProjectInfo = null;
            uploadedProjectInfo = null;
            ICcwLocalControllerInfoProvider offlineControllerInfoProvider = Package.GetGlobalService(typeof(SCcwLocalControllerInfoProvider)) as ICcwLocalControllerInfoProvider;
            ICcwImportControllerInfoProvider uploadedControllerInfoProvider = Package.GetGlobalService(typeof(SCcwImportControllerInfoProvider)) as ICcwImportControllerInfoProvider;
            if (uploadedControllerInfoProvider != null && offlineControllerInfoProvider != null)
            {
                IAcfResource controller = Utility.GetResource();
                IAcfConfiguration config = controller != null ? ((IAcfElement)controller).Parent as IAcfConfiguration : null;
                offlineProjectInfo = offlineControllerInfoProvider.GetLocalControllerInfo(config);
                uploadedProjectInfo = uploadedControllerInfoProvider.GetLastImportControllerInfo();
                if (offlineProjectInfo != null && uploadedProjectInfo != null)
                {
                    if (!offlineProjectInfo.MajorTargetRevision.Equals(uploadedProjectInfo.MajorTargetRevision, StringComparison.OrdinalIgnoreCase))
                    {
                        return true; 
                    }
                }
            }

            return false;
        }

        // Finishes an upload in a fixed order. It waits up to OPCServerTimeOutInMilliseconds for
        // the watched server process to exit, reinstalls the custom upload invoke, lets
        // ConnectedController finish and runs the three Micro800 build tasks. After that it
        // reports a major-revision mismatch on failure, re-shows the device window if it is on
        // screen, and, while still online, either goes offline on failure or decides between
        // downloading again, debugging and disconnecting.
        void HandleAfterUpload(object sender, EventArgs e)
        {
            logger_.Debug("SELDALOR.Vsx: Upload After Execution: entering callback");

            CCWModuleKeeper.Instance.OnAfterUpload();
            // A problem is reported only when the wait timed out and the process is still running;
            // the workflow continues either way.
            if (!WaitForOPCServerTermination(OPCServerTimeOutInMilliseconds) && Utility.IsOpcServerRunning())
            {
                logger_.Fatal("OPCServer shutdown after Upload failed.");
                CcwShellUtils.WriteToOutputWindowGeneralPane(string.Format(PresentationAndUIRes.OpcSvrStopFailureMessage, Utility.OPCServerProcessName), false);
            }

            logger_.Debug("SELDALOR.Vsx: Upload After Execution: resuming workflow");
            AcfCamProjectMenuCommandEventArgs eventArgs = e as AcfCamProjectMenuCommandEventArgs;
            bool uploadFail = false;
            if (eventArgs != null)
            {
                uploadFail = eventArgs.Failed;
            }

            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;

            // A new UploadInvokeAction is installed so the next upload again goes through the
            // custom invoke.
            isa5TargetExecutionService.Upload.CustomInvoke = new UploadInvokeAction();
            ConnectedController.Instance.FinishUpload(uploadFail);
            (new ModbusMappingBuildTask() as Micro800BuildTask).Execute();
            (new DatalogBuildTask() as Micro800BuildTask).Execute();
            (new RecipeBuildTask() as Micro800BuildTask).Execute();

            logger_.Debug("SELDALOR.Vsx: Upload After Execution: returning");

            if (uploadFail)
            {
                ICcwControllerInfo offlineProjectInfo;
                ICcwControllerInfo uploadedProjectInfo;
                if (IsOfflineProjectVersionMismatchWithUploadedProject(out offlineProjectInfo, out uploadedProjectInfo))
                {
                    string message = string.Format(ControllerStatusRes.UploadProjectVersionDifferentError, offlineProjectInfo.MajorTargetRevision, uploadedProjectInfo.MajorTargetRevision);
                    CCWMessageBox.ShowError(message, ControllerStatusRes.UploadProjectVersionDifferentError_Caption);
                }
            }

            IVsWindowFrame windowFrame = this.GetToolWindow<DeviceWindow>();
            if (windowFrame != null) 
            {
                int onscreen = 0;
                windowFrame.IsOnScreen(out onscreen);
                // IsOnScreen returns non-zero when the frame is visible, and Show then brings it
                // forward.
                if (onscreen!= 0)
                {
                    windowFrame.Show();
                }
            }

            if (ConnectedController.Instance.IsOnline)
            {
                if (uploadFail)
                {
                    ConnectedController.Instance.GoOffline();

                    this.WriteDownloadUploadResultToStatusBar(false, PresentationAndUIRes.UploadAction);

                    return;
                }
                else 
                {
                    // Controllers with a product major revision below 7 take the older path: a CRC
                    // mismatch offers a new download, and a match starts debugging. Others go
                    // through the Rmc flag and CheckCrcBeforeStartDebugForUpload.
                    if (ConnectedController.Instance.ProductID.Revision.MajorRev < 7)
                    {
                        bool isCerti;
                        if(!ConnectedController.Instance.IsCrcMatchWithController(out isCerti)) 
                        {
                            // On OK, the build matrix is refreshed from EnableBuild, the project
                            // is cleaned and a download starts. The method then returns without a
                            // status-bar message.
                            if (IsUserAcceptRedownloadAfterUpload())
                            {
                                RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
                                CcwShellUtils.CleanMicro800Project(false);
                                CcwShellUtils.ExecuteDownload(); 
                                return;
                            }
                            else
                            {
                                ConnectedController.Instance.GoOffline();
                                this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                                return;
                            }
                        }
                        else
                        {
                            ExecuteDebug(true);
                        }
                    }
                    else
                    {
                        // When entering Rmc triggered the upload, the flag is reset and debugging
                        // does not start. The CRC check still runs and may warn and disconnect.
                        var isUploadEnterRmc = RmdFacade.GetRmdStatusQuerier().IsExecuteUploadDownloadByEnterRmc();
                        if (isUploadEnterRmc)
                        {
                            RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
                        }

                        bool canDebug = this.CheckCrcBeforeStartDebugForUpload();

                        if (canDebug && !isUploadEnterRmc)
                        {
                            this.ExecuteDebug(true);
                        }            
                    }

                    // Reached only on the non-failed path after the revision-specific branch has
                    // run.
                    this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.UploadAction);
                }
            }

        }

        // Returns true only when the project matches the controller and RmdFacade needs no
        // rebuild. Otherwise it shows a mismatch warning, disconnects and returns false. The
        // isCerti result is not used here.
        public bool CheckCrcBeforeStartDebugForUpload()
        {
            bool isCerti = true;
            bool bCrcMatched = ConnectedController.Instance.IsCrcMatchWithController(out isCerti);
            if (!bCrcMatched || RmdFacade.IsRebuildNeededIsaGraf())
            {
                CCWMessageBox.ShowWarning(PresentationAndUIRes.ControllerProjectContentMismatch,
                    PresentationAndUIRes.ConnectedComponentsCaption);
                DisconnectIfConnected();
                return false;
            }

            return true;
        }
        // Guards a download. It builds first when IsProjectNeedBuild says so, refuses when
        // compilation is still stale or the build failed or has errors, and otherwise hands over
        // to ReadyToDownloadDeviceConfig, which may still stop on build warnings.
        void HandleBeforeDownload(object sender, EventArgs e)
        {
            bool bNeedBuild;
            bool bBuildSuccess;
            AcfCamProjectMenuCommandEventArgs eventArgs = e as AcfCamProjectMenuCommandEventArgs;
            
            ShowMicro800DeviceWindow();

            bNeedBuild = true;
            bBuildSuccess = true;

            // The project is marked as in download in the bridge manager, then cleaned and
            // rebuilt, and the post-compile task reports whether the build succeeded.
            if (IsProjectNeedBuild())
            {
                CommitIsProjectInDownloadBridgeObj();
                IsDownloadAfterBuild = true;
                // call build
                CcwShellUtils.CleanMicro800Project(true);
                CcwShellUtils.BuildMicro800Project(true);

                bNeedBuild = false;
                bBuildSuccess = SELDALOR.ShellExtensions.CCWPostCompileTask.IsMicro800PrjSuccessful;
            }

            // Aborts when compilation is still stale, when no build ran here and HasBuildErrors
            // finds errors, or when the build just run failed. Example: a dirty project that
            // builds cleanly leaves bNeedBuild false, so HasBuildErrors is skipped, and the
            // download proceeds if compilation is up to date.
            if (!ConnectedController.Instance.IsCompilationUpToDate ||
                    (bNeedBuild && HasBuildErrors()) ||
                    !bBuildSuccess)
            {
                DisconnectIfConnected();
                this.OutputUnsuccessfulDownloadMessage(PresentationAndUIRes.PreDownload_Message_BuildError);
            }
            else
            {
                ReadyToDownloadDeviceConfig(eventArgs);
            }
        }

        private static void CommitIsProjectInDownloadBridgeObj()
        {
            // Does nothing when the bridge manager is unavailable.
            ICCWBridgeManager bridgeManager = CCWSingleton.Instance.GetCCWBridgeManager();
            if (bridgeManager != null)
            {
                bridgeManager.Commit(CCWBridgeManagerConstants.IsProjectInDownload, true);
            }
        }

        void HandlePostCrcCheck(object sender, EventArgs e)
        {
            // Blocks the caller for up to 30000 ms until the watched process count drops to zero
            // or below.
            this.WaitForOPCServerTermination(OPCServerTimeOutInMilliseconds); // ok if it failed
        }

        // Runs after a connection that was not started by a download, upload or other user action.
        // When nothing is pending or stale and the project matches the controller, it starts
        // debugging, after a confirmation if isCerti is false. In every other case it offers the
        // download/upload choice, but only while online and connected.
        void HandleConnectionCompleted(object sender, ConnectedController.ConnectionCompletedEventArgs e)
        {
            if (e.CurrentAction != UserAction.None)
            {
                return;
            }

            // Both values are computed before the checks; the Ethernet result is used only on the
            // matching-CRC path.
            bool ethernetSettingChanged = IsEthernetSettingChanged();
            RmcPendingChangesType rmcHasPendingChangesType = this.HaveRmcPendingChanges();

            if (rmcHasPendingChangesType == RmcPendingChangesType.Undefined
                && !ConnectedController.Instance.IsProjectDirty
                && ConnectedController.Instance.IsCompilationUpToDate
                && !HasBuildErrors()
                && !ConnectedController.Instance.IsInDownload)
            {
                bool isCerti;
                if (ConnectedController.Instance.IsCrcMatchWithController(out isCerti))
                {
                    // When isCerti is false the user confirms with OK or Cancel; Cancel goes
                    // offline and ends the handler.
                    if (!isCerti)
                    {
                        DialogResult messageBoxResult = CCWMessageBox.Show(ControllerStatusRes.VersionMismatchWithController,
                            ControllerStatusRes.VersionMismatchWithControllerCaption, MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        if (messageBoxResult == DialogResult.Cancel)
                        {
                            ConnectedController.Instance.GoOffline();
                            return;
                        }
                    }

                    if (ethernetSettingChanged)
                    {
                        // Selects the Ethernet feature page by identifier before debugging starts.
                        SelectionPresenter.Instance.ChangeValue(SelectionPresenter.Instance.FeatureSelectionProp,
                            "Ethernet", null);
                    }

                    // StartDebugging is a delegate that RegisterProjectEventHandlers extends with
                    // ExecuteDebug, so this runs ExecuteDebug(true) along with any other
                    // subscribers.
                    ConnectedController.Instance.StartDebugging(true);
                }
                else if(ConnectedController.Instance.IsOnline && ConnectedController.Instance.IsConnected())
                {
                    this.ShowDownloadUploadOptionsDialog(rmcHasPendingChangesType);
                }
            }
            else if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.IsConnected())
            {
                this.ShowDownloadUploadOptionsDialog(rmcHasPendingChangesType);
            }
        }

        // Returns false without asking the controller when Ethernet is unsupported. Any exception
        // while reading or comparing is logged and treated as no change.
        private bool IsEthernetSettingChanged()
        {
            if (!SuperTDB.Instance.IsEthernetSupported)
            {
                return false;
            }

            try
            {
                return this.IsEthernetLinkObjectChanged() || this.IsTCPIPObjectChanged();
            }
            catch (Exception e)
            {
                logger_.Error("Fail to get Ethernet setting: " + e);
            }

            return false;
        }

        // Fills a new Ethernet link object through AdHocUploadCIPObject and compares it with the
        // object DeviceInfo holds under GUID_EthernetLink. Only the boolean result of
        // GetEthernetSettingsChange is returned; its out values are discarded.
        private bool IsEthernetLinkObjectChanged()
        {
            bool change;
            string description;
            Micro800DeviceDetailsDataModel.EthernetLinkObject workingEthernetLinkObj = new Micro800DeviceDetailsDataModel.EthernetLinkObject();
            Micro800DeviceDetailsDataModel.DeviceInfo.AdHocUploadCIPObject(workingEthernetLinkObj);
            Micro800DeviceDetailsDataModel.EthernetLinkObject controllerEthernetLinkObj = Micro800DeviceDetailsDataModel.DeviceInfo.Instance.FindObject(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_EthernetLink) as Micro800DeviceDetailsDataModel.EthernetLinkObject;
            return Micro800DeviceDetailsDataModel.DeviceInfo.GetEthernetSettingsChange(workingEthernetLinkObj, controllerEthernetLinkObj, out change, out description);
        }

        // Same comparison for the TCP/IP object under GUID_TCPIP.
        private bool IsTCPIPObjectChanged()
        {
            bool change;
            string description;
            Micro800DeviceDetailsDataModel.TCPIPObject workingTCPIPObj = new Micro800DeviceDetailsDataModel.TCPIPObject();
            Micro800DeviceDetailsDataModel.DeviceInfo.AdHocUploadCIPObject(workingTCPIPObj);
            Micro800DeviceDetailsDataModel.TCPIPObject controllerTCPIPObj = Micro800DeviceDetailsDataModel.DeviceInfo.Instance.FindObject(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_TCPIP) as Micro800DeviceDetailsDataModel.TCPIPObject;
            return Micro800DeviceDetailsDataModel.DeviceInfo.GetEthernetSettingsChange(workingTCPIPObj, controllerTCPIPObj, out change, out description);
        }

        // Returns Undefined when Rmc is unsupported or unavailable. Otherwise RmdFacade classifies
        // pending changes from the previous compiled image, the current compiled image and the
        // image running on the controller.
        private RmcPendingChangesType HaveRmcPendingChanges()
        {
            IRmdStatusQuerier instance = RmdFacade.GetRmdStatusQuerier();
            if (!instance.IsRmcSupported() || !instance.IsRmcAvailable())
            {
                return RmcPendingChangesType.Undefined;
            }

            var controller = ConnectedController.Instance;

            var previousImageInfo = AcfUtil.GetPreviousCompiledImageInfo();
            var currentImageInfo = AcfUtil.GetCompiledImageInfo();
            var controllerImageInfo = controller.RunningImageInfo;

            return RmdFacade.HaveRmcPendingChanges(controller, previousImageInfo, currentImageInfo, controllerImageInfo);
        }

        // Asks the user how to reconcile the project with the controller. When uncommitted or
        // untested Rmc changes exist and the device has the Rmd feature, the Rmc title and message
        // are used, plus an Enter Rmc item in the developer edition. Otherwise the
        // content-mismatch message is used. Download and Upload are always listed after that.
        // Example: UncommittedOnly in the developer edition lists Enter Rmc, Download and Upload
        // in that order.
        void ShowDownloadUploadOptionsDialog(RmcPendingChangesType pendingChangesType)
        {
            const int downloadItem = 1;
            const int uploadItem = 2;
            const int enterRmcItem = 3;

            CommandLinkItem selectedItem = null;
            var selectionDialog = new CommandLinkDialog();

            List<CommandLinkItem> itemList = new List<CommandLinkItem>();

            if (pendingChangesType == RmcPendingChangesType.UncommittedOnly
                && RmdFacade.IsRmdFeatureExistingInDevice(Micro800DeviceDetailsDataModel.DeviceInfo.Instance))
            {
                selectionDialog.Title = PresentationAndUIRes.ConnectToDeviceActionTitle;
                selectionDialog.Message = PresentationAndUIRes.RmcUncommittedChangesMessage;
                if (RmdFacade.IsDeveloperEdition())
                {
                    itemList.Add(new CommandLinkItem(enterRmcItem, PresentationAndUIRes.RmcActionNameEnterRmc));
                }

            }
            else if (pendingChangesType == RmcPendingChangesType.UntestedChanged
                && RmdFacade.IsRmdFeatureExistingInDevice(Micro800DeviceDetailsDataModel.DeviceInfo.Instance))
            {
                selectionDialog.Title = PresentationAndUIRes.ConnectToDeviceActionTitle;
                selectionDialog.Message = PresentationAndUIRes.RmcUntestedChangesMessage;
                if (RmdFacade.IsDeveloperEdition())
                {
                    itemList.Add(new CommandLinkItem(enterRmcItem, PresentationAndUIRes.RmcActionNameEnterRmc));
                }

            }
            else
            {
                selectionDialog.Title = PresentationAndUIRes.DownloadUploadConfirmation;
                selectionDialog.Message = PresentationAndUIRes.ControllerProjectContentMismatch;
            }

            itemList.Add(new CommandLinkItem(downloadItem, PresentationAndUIRes.DownloadCurrentProject));
            // Upload is always listed, but it is shown as unavailable when UploadAction is not
            // available.
            itemList.Add(new CommandLinkItem(uploadItem, PresentationAndUIRes.UploadProjectOverwrite) { IsAvailable = ConnectionPresenter.Instance.UploadAction.IsAvailable });

            // The extra explanation is added only when upload is blocked during a download.
            if (!ConnectionPresenter.Instance.UploadAction.IsAvailable && ConnectedController.Instance.IsInDownload)
            {
                selectionDialog.ExtendedMessage = ControllerStatusRes.UploadActionDisallowedError3;
            }

            selectionDialog.ShowDialogWindow(MainWindowWrapper.GetMainWindow(), itemList);
            selectedItem = selectionDialog.SelectedItem;

            // Closing the dialog without a choice, or an unknown item ID, takes the controller
            // offline.
            if (selectedItem != null)
            {
                switch (selectedItem.CommandID)
                {
                    case downloadItem:
                    {
                        ConnectionPresenter.Instance.DownloadAction.Execute();
                        break;
                    }
                    case uploadItem:
                    {
                        ConnectedController.Instance.DownloadUploadMgr.SetUserOkay();
                       ConnectionPresenter.Instance.UploadAction.Execute();
                        break;
                    }
                    case enterRmcItem:
                    {
                        RmcStateMgr stateMgr = new RmcStateMgr();
                        stateMgr.EnterRmc(true, false);
                        break;
                    }
                    default:
                        ConnectedController.Instance.GoOffline();
                        break;
                }
            }
            else
            {
                ConnectedController.Instance.GoOffline();
            }
        }

        // Shows the device window whenever ConnectedController reports that a build has begun.
        void HandleBuildBegan(object sender, EventArgs e)
        {
            ShowMicro800DeviceWindow();
        }

        // The online check turns the toggle into a disconnect-only action; when offline nothing
        // runs.
        private static void DisconnectIfConnected()
        {
            if (ConnectionPresenter.Instance != null && ConnectedController.Instance.IsOnline)
            {
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        // Declined build warnings abort with a message in the general output pane and a
        // disconnect.
        private void ReadyToDownloadDeviceConfig(AcfCamProjectMenuCommandEventArgs args)
        {
            if (this.IsUserAcceptBuildWarnings())
            {
                this.DownloadDeviceConfig(args);
            }
            else
            {
                SELDALOR.CCWShellUtilities.CCWShellUtilities.Instance.WriteToOutputWindowGeneralPane(PresentationAndUIRes.PreDownload_Message_Aborted + "\n", false);
                DisconnectIfConnected();
            }
        }

        // Any one of five conditions forces a build: a dirty project, stale compilation, no build
        // since SolutionInitializeAfterOpen cleared WasBuiltAfterOpen, a rebuild requested by
        // RmdFacade, or existing build errors.
        private bool IsProjectNeedBuild()
        {
            if (ConnectedController.Instance.IsProjectDirty ||
                        !ConnectedController.Instance.IsCompilationUpToDate ||
                        !ConnectedController.Instance.WasBuiltAfterOpen ||
                        RmdFacade.IsRebuildNeededIsaGraf() || HasBuildErrors())
            {
                return true;
            }

            return false;
        }

        // The device configuration is validated first; the shell's error count is consulted only
        // when the configuration is valid.
        private bool HasBuildErrors()
        {
            return !this.IsDeviceConfigValid() || CcwShellUtils.GetBuildErrorNumber() > 0;
        }

        // With zero warnings no prompt appears; otherwise only a Yes answer continues.
        private bool IsUserAcceptBuildWarnings()
        {
            if (ConnectedController.Instance.GetBuildWarningNumber() == 0)
            {
                return true;
            }

            DialogResult result = CCWMessageBox.Show(GeneralUtilitesRes.GeneralUtilitiesBuildWarningMsg,
                    PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            return result == DialogResult.Yes;
        }

        private bool IsUserAcceptUnknownModule()
        {
            ICCWBridgeManager ccwBridgeManager = CCWSingleton.Instance.GetCCWBridgeManager();

            object value = ccwBridgeManager.GetValue(CCWBridgeManagerConstants.UnknownModuleCompileStatus);
            bool bUnknownModuleCompileStatus = (bool)value;

            if (!bUnknownModuleCompileStatus)
            {
                return true;
            }
            DialogResult result = CCWMessageBox.Show(GeneralUtilitesRes.GeneralUtilitiesUnknownModuleWarningMsg,
            PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

            if (DialogResult.Yes == result)
            {
                return true;
            }
            
            return false;
        }

        // Only OK counts as acceptance; Cancel or closing the box returns false.
        private bool IsUserAcceptRedownloadAfterUpload()
        {
            DialogResult result = CCWMessageBox.Show(GeneralUtilitesRes.GeneralUtilitiesRedownloadConfirmation, 
                PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OKCancel, 
                MessageBoxIcon.Exclamation);
            return result == DialogResult.OK;
        }

        // Reports the failure twice, as a formatted line in the general output pane and as a modal
        // error box; also used for online-change build errors.
        private void OutputUnsuccessfulDownloadMessage(string message)
        {
            SELDALOR.CCWShellUtilities.CCWShellUtilities.Instance.WriteToOutputWindowGeneralPane(
                string.Format(PresentationAndUIRes.ErrorOutputMessageFormat, message) + "\n", false);
            CCWMessageBox.Show(message, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        // Runs the controller-side download and checks that the controller is still online
        // afterwards. On success, the library's own download goes ahead only if the controller
        // shows Download as its in-progress action. Going offline marks the event as failed, and
        // the custom invoke stays in place.
        private void DownloadDeviceConfig(AcfCamProjectMenuCommandEventArgs args)
        {
            logger_.DebugFormat("SELDALOR.Vsx: Download Before Execution: entering callback");
            CcwShellUtils.BringUpOutputWindow();
            CCWModuleKeeper.Instance.OnBeforeDownload();
            bool downloadSucceeded = false;

            ConnectedController.Instance.Download();
            // Staying online after Download() is the only success signal used here.
            downloadSucceeded = ConnectedController.Instance.IsOnline;

            if (!downloadSucceeded)
            {
                args.Failed = true;
                return;
            }

            if (this.CanIsaGrafConfigDownload())
            {
                this.ProceedDownloadIsaGrafConfig();
            }
            else
            {
                logger_.Debug("SELDALOR.Vsx: Download Before Execution: Cancelling the ISaGRAF download.");
            }

            logger_.DebugFormat("SELDALOR.Vsx: Download Before Execution: returning");
        }

        // Requires both an online controller and Download as the in-progress action.
        private bool CanIsaGrafConfigDownload()
        {
            bool downloadSucceeded = ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.Download;
            return ConnectedController.Instance.IsOnline && downloadSucceeded;
        }

        // Clearing CustomInvoke lets the library's download run; a missing service is logged and
        // nothing changes.
        private void ProceedDownloadIsaGrafConfig()
        {
            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
            if (isa5TargetExecutionService == null)
            {
                logger_.ErrorFormat("Can not get Target Execution in function: ProceedDownloadIsaGrafConfig()");
                return;
            }

            isa5TargetExecutionService.Download.CustomInvoke = null;
        }

        private bool IsDeviceConfigValid()
        {
            // assume project has been loaded
            return SELDALOR.ShellExtensions.CCWPostCompileTask.ValidateConfiguration(this, true);
        }

        // Finishes a download. After the server-process wait and FinishDownload, the custom invoke
        // is reinstalled. IsDownloadSuccess then picks the path: a project changed during the
        // download disconnects with an error. Otherwise it starts debugging, or resets the Rmc
        // flag when Rmc triggered the download, and reports success. A failed download shows the
        // manager's failure text or a generic error, goes offline and reports failure.
        void HandleAfterDownload(object sender, EventArgs e)
        {
            logger_.Debug("SELDALOR.Vsx: Download After Execution: entering callback");
            CCWModuleKeeper.Instance.OnAfterDownload();
            if (!WaitForOPCServerTermination(OPCServerTimeOutInMilliseconds) && Utility.IsOpcServerRunning())
            {
                logger_.Fatal("OPCServer shutdown after Download failed.");
                CcwShellUtils.WriteToOutputWindowGeneralPane(string.Format(PresentationAndUIRes.OpcSvrStopFailureMessage, Utility.OPCServerProcessName), false);
            }

            logger_.Debug("SELDALOR.Vsx: Download After Execution: resuming workflow");
            ConnectedController.Instance.FinishDownload();
            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
            isa5TargetExecutionService.Download.CustomInvoke = new DownloadInvokeAction();
            logger_.DebugFormat("SELDALOR.Vsx: Download After Execution: returning");

            // The Rmc flag is read before IsDownloadSuccess, which refreshes the controller
            // status.
            bool isExecutedByEnterRmc = RmdFacade.GetRmdStatusQuerier().IsExecuteUploadDownloadByEnterRmc();

            if (this.IsDownloadSuccess())
            {
                if (ConnectedController.Instance.IsProjectDirty)
                {
                    CCWMessageBox.Show(PresentationAndUIRes.ProjectModifiedDuringDownloadMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DisconnectIfConnected();
                    
                    return;
                }

                if (isExecutedByEnterRmc)
                {
                    RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
                }
                else
                {
                    ExecuteDebug(true);
                }

                this.WriteDownloadUploadResultToStatusBar(true, PresentationAndUIRes.DownloadAction);

                return;
            }

            // When the download came from entering Rmc and the controller is offline with a
            // started resource, the Rmc flag is reset. The failure messages and the offline step
            // below still run.
            if (this.DownloadedSuccessByRmcInHardProgramMode(isExecutedByEnterRmc))
            {
                RmdFacade.ResetIsExecuteDownlodingByEnterRmc();
            }

            if (ConnectedController.Instance.DownloadUploadMgr.IsDownloadFailed)
            {
                CCWMessageBox.ShowWarning(ConnectedController.Instance.DownloadUploadMgr.DownloadFailureMessage,
                    PresentationAndUIRes.ConnectedComponentsCaption);
            }
            else
            {
                CCWMessageBox.Show(string.Format(ControllerStatusRes.OperationUnableContinueMessage,
                    ControllerStatusRes.DownloadUploadManagerUserActionNameDownloadCaption,
                    ControllerStatusRes.DownloadISaGRAFErrorMessage),
                    PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            ConnectedController.Instance.GoOffline();
            this.WriteDownloadUploadResultToStatusBar(false, PresentationAndUIRes.DownloadAction);
        }

        // All three must hold: the Rmc flag, an offline controller and a started resource.
        private bool DownloadedSuccessByRmcInHardProgramMode(bool isExecutedByEnterRmc)
        {
            return isExecutedByEnterRmc &&
                !ConnectedController.Instance.IsOnline && ConnectedController.Instance.ControllerState.IsResourceStarted;
        }

        // Refreshes the system status first. When the connection is not Online the
        // comms-configuration result decides. Otherwise success needs an IOConfig object that can
        // be uploaded, a started resource and no recorded download failure. A missing controller
        // counts as failure.
        private bool IsDownloadSuccess()
        {
            ConnectedController controller = ConnectedController.Instance;

            if (controller == null)
            {
                return false;
            }

            controller.UploadSystemStatus();
            if (controller.GetConnectionStatus() != RA.IDF.BasicObjects.ConnectionStatus.Online)//Will be checked again later
            {
                return controller.DownloadCommsConfigurationSuccess;
            }

            Micro800DeviceDetailsDataModel.IOConfig io = controller.UploadCipObject(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_IOConfig) as Micro800DeviceDetailsDataModel.IOConfig;
            if (io == null)
            {
                return false;
            }

            if (!controller.ControllerState.IsResourceStarted)
            {
                return false;
            }

            if (controller.DownloadUploadMgr.IsDownloadFailed)
            {
                return false;
            }

            return true;
        }

        // Guards an online change. It rebuilds when compilation is stale or the project is dirty
        // and stops if compilation is still stale. It then asks about warnings, goes online for an
        // OnlineChange action when needed and starts the change. CustomInvoke is cleared only when
        // the controller accepted the online change; early returns leave the custom invoke in
        // place.
        void HandleBeforeOnlineChange(object sender, EventArgs e)
        {
            logger_.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: entering callback");

            ICCWShellUtilities ccwShellUtils = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;
            ccwShellUtils.BringUpOutputWindow();
            if (!ConnectedController.Instance.IsCompilationUpToDate || ConnectedController.Instance.IsProjectDirty)
            {
              
                // After this build the check below looks only at IsCompilationUpToDate, not at
                // errors.
                ccwShellUtils.BuildMicro800Project(true);

                if (!ConnectedController.Instance.IsCompilationUpToDate)
                {
                    this.OutputUnsuccessfulDownloadMessage(PresentationAndUIRes.PreOnlineChange_Message_BuildError);
                    ccwShellUtils.BringUpErrorListWindow(true, true);
                    return;
                }
            }

            if (!this.IsUserAcceptBuildWarnings())
            {
                SELDALOR.CCWShellUtilities.CCWShellUtilities.Instance.WriteToOutputWindowBuildPane(PresentationAndUIRes.PreOnlineChange_Message_Aborted + "\n", false);
                return;
            }

            // GoOnline receives the OnlineChange action so the connection is made for this
            // purpose; that path is skipped when already online.
            if (!ConnectedController.Instance.IsOnline)
            {
                ConnectedController.Instance.GoOnline(UserAction.OnlineChange);
            }

            ConnectedController.Instance.StartOnlineChange();

            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
            if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.OnlineChange)
            {
                isa5TargetExecutionService.OnlineChange.CustomInvoke = null;
            }
            else
            {
                logger_.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: cancelling online change");
            }

            logger_.Debug("SELDALOR.Vsx: HandleBeforeOnlineChange: returning");
        }

        // Finishes an online change with the same server-process wait used after upload and
        // download, then lets ConnectedController finish and reinstalls a new
        // OnlineChangeInvokeAction for the next change.
        void HandleAfterOnlineChange(object sender, EventArgs e)
        {
            logger_.Debug("SELDALOR.Vsx: OnlineChange After Execution: entering callback");

            if (!WaitForOPCServerTermination(OPCServerTimeOutInMilliseconds) && Utility.IsOpcServerRunning())
            {
                logger_.Fatal("OPCServer shutdown after OnlineChange failed.");
                CcwShellUtils.WriteToOutputWindowGeneralPane(string.Format(PresentationAndUIRes.OpcSvrStopFailureMessage, Utility.OPCServerProcessName), false);
            }

            logger_.Debug("SELDALOR.Vsx: OnlineChange After Execution: resuming workflow");

            ConnectedController.Instance.FinishOnlineChange();
            ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution isa5TargetExecutionService = Utility.GetCamProject().GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
            isa5TargetExecutionService.OnlineChange.CustomInvoke = new OnlineChangeInvokeAction();

            logger_.Debug("SELDALOR.Vsx: HandleAfterOnlineChange: returning");
        }

        // Interlocked keeps updates from the two watchers' event threads from being lost. The
        // counter is the net number of observed starts minus exits, so an exit of a process that
        // was running before the watchers started pushes it below zero.
        void HandleOPCServerStarted(object sender, EventArrivedEventArgs e)
        {
            int counter = Interlocked.Increment(ref this.opcServerInstanceCounter);
            logger_.InfoFormat("OnOPCServerStarted counter={0:d}", counter);
        }

        // Decrements the same counter that WaitForOPCServerTermination polls.
        void HandleOPCServerTerminated(object sender, EventArrivedEventArgs e)
        {
            int counter = Interlocked.Decrement(ref this.opcServerInstanceCounter);
            logger_.InfoFormat("OnOPCServerTerminated counter={0:d}", counter);
        }
        #endregion

        #region UP and ExpansionIO IO support

        // Runs whenever the device info reports refreshed CIP objects. It rebuilds the
        // universal-port and expansion I/O complex devices from the refreshed configuration, then
        // reinitializes the MB_Server mapping if that object exists.
        private void HandleCIPObjectsRefreshed(object sender, EventArgs e)
        {
            IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();
            this.UpdateIOWiringForUP(deviceInfo);
            this.UpdateIOWiringForExpansionIO(deviceInfo);

            Micro800DeviceDetailsDataModel.MB_Server MBServer = deviceInfo.FindObject<Micro800DeviceDetailsDataModel.MB_Server>(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_MODBUSMAP);
            if (MBServer != null)
            {
                MBServer.InitializeMapping();
            }
        }
        // Walks each universal port slot. A slot gets a complex device only when it has an
        // IUPIOModule, a module ID other than UPPlugIn_SLOT_INVALID, and
        // CanCreateVariablesForHSCModule returns false. A slot that already has the same device is
        // left unchanged, and any slot failing a condition has its complex device removed.
        private void UpdateIOWiringForUP(IDeviceInfo deviceInfo)
        {
            Func<ICIPConfigObject, bool> upConfigQuery = configObj => configObj.GetGuid() == Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_UPConfig;
            Micro800DeviceDetailsDataModel.UniversalPortConfig uniPortConfigObj = deviceInfo.FindObject<Micro800DeviceDetailsDataModel.UniversalPortConfig>(upConfigQuery);

            if (uniPortConfigObj != null)
            {
                for (int i = 0; i < uniPortConfigObj.NumberOfUniversalPort; i++)
                {
                    ushort moduleId = uniPortConfigObj.Modules[i].ModuleID;

                    IUPIOModule moduleObj = uniPortConfigObj.Modules[i].UPModule as IUPIOModule;
                    if ((moduleObj != null) && (moduleId != PPICDConstants.UPPlugIn_SLOT_INVALID) && !UPIODevice.CanCreateVariablesForHSCModule(moduleObj, i))
                    {
                        if (UPIODevice.IsSameDevice(moduleObj, i))
                        {
                            continue;
                        }

                        UPIODevice.Create(moduleObj, i);
                    }
                    else
                    {
                        logger_.Info(String.Format("Remove complex device for module in slot {0}!", i));
                        UPIODevice.RemoveComplexDevice(i);
                    }
                }
            }
        }

        // Walks the slot count from ExpansionIOPresenter. Slot index i is looked up as module
        // number i + 1, so index 0 is module 1. For each module found, its configuration fields
        // and data are copied into a fresh ExpansionIOModule; a matching existing device is kept
        // and a different one replaced. Empty slots have their complex device removed.
        private void UpdateIOWiringForExpansionIO(IDeviceInfo deviceInfo)
        {
            Func<ICIPConfigObject, bool> expansionIOConfigQuery = configObj => configObj.GetGuid() == Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_ExpansionIOConfig;
            Micro800DeviceDetailsDataModel.ExpansionIOConfig expansionIOConfigObj = deviceInfo.FindObject<Micro800DeviceDetailsDataModel.ExpansionIOConfig>(expansionIOConfigQuery);

            if (expansionIOConfigObj != null)
            {
                for (int i = 0; i < ExpansionIOPresenter.Instance.NumSlotsProp.GetCurrValue(); i++)
                {
                    Micro800DeviceDetailsDataModel.IOObjectExpansion expansionIOModuleObj = expansionIOConfigObj.FindModule((uint)(i + 1)) as Micro800DeviceDetailsDataModel.IOObjectExpansion;
                    if (expansionIOModuleObj != null)
                    {
                        var moduleObj = new ExpansionIOModule();
                        int vendorId = expansionIOModuleObj.ConfigElement.VendorID;
                        int productType = expansionIOModuleObj.ConfigElement.ProductType;
                        int productCode = expansionIOModuleObj.ConfigElement.ProductCode;
                        int seriesRev = expansionIOModuleObj.ConfigElement.SeriesRev;
                        int numInputChannels = expansionIOModuleObj.ConfigElement.NumberOfInputChannels;
                        int numOutputChannels = expansionIOModuleObj.ConfigElement.NumberOfOutputChannels;
                        int sizeOfIOData = expansionIOModuleObj.ConfigElement.SizeOfIOData;
                        byte[] data = expansionIOModuleObj.DataElement.Data;

                        moduleObj.Init(vendorId, productType, productCode, seriesRev, numInputChannels, numOutputChannels, sizeOfIOData, data);

                        if (ExpansionIODevice.IsSameDevice(moduleObj, i))
                        {
                            continue;
                        }

                        ExpansionIODevice.Create(moduleObj, i);

                        logger_.Info(String.Format("Create complex device for expansion IO module in slot {0}!", i));
                    }
                    else
                    {
                        ExpansionIODevice.RemoveComplexDevice(i);

                        logger_.Info(String.Format("Remove complex device for expansion IO module in slot {0}!", i));
                    }
                }
            }
        }
        #endregion

        #region Error navigation handlers
        // Handles only Micro800 build errors: it creates the device window if needed, selects the
        // controller node whose configuration name equals the error's Document and shows the
        // window. A window without a frame ends the call without any change.
        public void OnErrorNavigationEvent(object sender, ErrorNavigationEventArgs args)
        {
            if (args.Error is Micro800BuildError)
            {
                ToolWindowPane toolWindow = (ToolWindowPane)Instance.FindToolWindow(typeof(DeviceWindow), 0, true);
                if (toolWindow == null || toolWindow.Frame == null)
                {
                    return;
                }
                OptimusControllerNode controller = this.FindMicro800ConfigNode(args.Error.Document);
                var win = (DeviceWindow)toolWindow;
                win.SetDeviceData(controller);

                IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
                ErrorHandler.ThrowOnFailure(windowFrame.Show());
            }
        }

        #endregion

        #region TypeCheckers
        // True only when SelectionChanged last reported a Micro800 context.
        private bool IsMicro800Context()
        {
            return CurrentDeviceContext == DeviceContext.Micro800;
        }

        // Accepts Micro800 and managed devices; used by the Programs-folder context menu.
        private bool IsDeviceSupported()
        {
            return (CurrentDeviceContext == DeviceContext.Micro800) || (CurrentDeviceContext == DeviceContext.ManagedDevice);
        }
        bool IsMicro800Project(IList newItems)
        {
            if (newItems != null)
            {
                foreach (var item in newItems)
                {
                    IAcfProject newProject = item as IAcfProject;
                    if (newProject != null && newProject.CamProject.GetType() == typeof(Micro800CamLibrary))
                    {
                        return true; //it's a Micro 800 project!
                    }
                }
            }

            return false;
        }

        // Returns the first item that is an IAcfProject whose CamProject type is exactly
        // Micro800CamLibrary; derived types do not match, unlike the `is` test in
        // FindMicro800ConfigNode. A null list or no match gives null.
        IAcfProject FirstMicro800ProjectOrNull(IList newItems)
        {
            if (newItems != null)
            {
                foreach (var item in newItems)
                {
                    IAcfProject newProject = item as IAcfProject;
                    if (newProject != null && newProject.CamProject.GetType() == typeof(Micro800CamLibrary))
                    {
                        return newProject; //it's a Micro 800 project!
                    }
                }
            }

            return null;
        }
        #endregion

        #region Device Info
        private static readonly string ProjectFolderPrefix = "Controller_";
        private static readonly FileSystemInfoComparer FSInfoComparer = new FileSystemInfoComparer();

        // Prepares the shared device info for the current project. It checks the product ID and
        // that a template file exists, initializes the device info with the configuration name and
        // persistence file, and then reads that file, writing it first when it is missing. Read
        // failures never propagate: each is logged and marks the cam project's file invalid, with
        // a message that depends on the exception type.
        void InitializeDeviceInfo()
        {
            CIPProductID productId = Utility.GetProductID(null);

            if (productId != null)
            {
                IAcfConfiguration acfConfig = Utility.GetDevice();
                IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();

                if (!SuperTDB.Instance.ValidateProductID(productId.UniqueKey))
                {
                    logger_.Error("Product device key " + productId.UniqueKey+ " is invalid!");
                    return;
                }

                // This is the applicable template based on the chosen device
                string templateFilePath = SuperTDB.Instance.GetTemplateFile(productId.UniqueKey, true);

                // The template path is only checked for presence here; without one the device info
                // is left uninitialized.
                if (String.IsNullOrEmpty(templateFilePath))
                {
                    logger_.Error("Default project template file cannot be found for " + productId.UniqueKey);
                    return;
                }

                deviceInfo.Initialize(productId, acfConfig.Name, Utility.PersistenceFileName);
                // The flag is set before the read, so a later teardown also uninitializes a device
                // info whose file failed to load.
                deviceInfoIsInitialized = true;

                logger_.InfoFormat("DeviceInfo Initialized: {0} {1} {2}", productId.Name, acfConfig.Name, Utility.PersistenceFileName);
                Micro800CamLibrary camProject = Utility.GetCamProject() as Micro800CamLibrary;
                // Validity and the stored exception are reset before reading, so results from a
                // previous project do not carry over.
                camProject.ProjectFileValid = true;
                camProject.TypeVersionException = null;
                try
                {
                    FileInfo persistenceFileInfo = new FileInfo(Utility.PersistenceFileName);
                    // A missing persistence file is written from the freshly initialized device
                    // info first, so the Read below always has a file.
                    if (!persistenceFileInfo.Exists)
                    {
                        // produce file first before reading it!!
                        deviceInfo.Write();
                    }
                    TypeVersionException = null; // reset before reading the file
                    deviceInfo.Read();
                }
                catch (CCWTypeVersionException typeVersionException)
                {
                    TypeVersionException = typeVersionException;
                    camProject.TypeVersionException = typeVersionException;

                    logger_.Error(typeVersionException);

                    // The message differs for a manifest version problem and a configuration
                    // object problem, and it is filled with the version from the exception.
                    string msg = typeVersionException.Guid == CCWTypeVersionException.GUID_Manifest ? GeneralUtilitesRes.GeneralUtilitiesTypeVersionExceptionManifest : GeneralUtilitesRes.GeneralUtilitiesTypeVersionExceptionConfigObj;
                    string invalidFileFormatException = string.Format(msg, typeVersionException.Version);

                    camProject.ProjectFileValid = false;
                    camProject.ValidateProjectMessage = invalidFileFormatException;
                }
                catch (FileFormatException fileFormatException)
                {
                    logger_.Error(fileFormatException);

                    camProject.ProjectFileValid = false;
                    camProject.ValidateProjectMessage = GeneralUtilitesRes.GeneralUtilitiesInvalidFileFormatException;
                }
                catch (IOException ioException)
                {
                    logger_.Error(ioException);

                    camProject.ProjectFileValid = false;
                    camProject.ValidateProjectMessage = GeneralUtilitesRes.GeneralUtilitiesFileAccessException;
                }
                catch (Exception generalException)
                {
                    logger_.Error(generalException);

                    camProject.ProjectFileValid = false;
                }
            }
        }
        #endregion

        #region Execution helpers
        // Reads the OPC parameters from the registry into a ParamContainer and builds the file
        // path as OpcConfigFile plus "\OpcConfig.xml". Example: an OpcConfigFile of "D:\Cfg" gives
        // "D:\Cfg\OpcConfig.xml". A missing file is created first, with each returned error text
        // logged as a warning. The current project path is then written into the file.
        public void GenerateOPCConfigurationFile()
        {
            logger_.DebugFormat("SELDALOR.Vsx: Generate OPC configuration file.");
            ISaGRAF.OPC.Globalization.ParamContainer myGOpcTcpipParameterList;
            myGOpcTcpipParameterList = new ISaGRAF.OPC.Globalization.ParamContainer();
            string opcfile = "";
            ISaGRAF.OPC.Globalization.XmlReadWrite myXml = new ISaGRAF.OPC.Globalization.XmlReadWrite("");

            myXml.ReadOPCRegistry(ref myGOpcTcpipParameterList);

            opcfile = myGOpcTcpipParameterList.OpcConfigFile;
            opcfile += "\\OpcConfig.xml";
            myXml.MyXmlFilePath = opcfile;
            if (!File.Exists(opcfile))
            {
                ArrayList strErrDescriptionList = myXml.CreateOPCConfigurationFile(myGOpcTcpipParameterList);
                foreach(string strErrDescription in strErrDescriptionList)
                {
                    logger_.Warn("XML Configuration file : " + strErrDescription);
                }
            }

            myGOpcTcpipParameterList.ProjectPath = Utility.ProjectPath;
            myXml.WriteOPCConfigurationFile(myGOpcTcpipParameterList);
        }

        // Returns true at once when the server is not running. Otherwise it polls
        // opcServerInstanceCounter every 100 ms until the count is zero or below, and logs the
        // approximate wait. With 30000 ms that is 300 checks, the last after about 29900 ms,
        // followed by one more sleep before returning false.
        public bool WaitForOPCServerTermination(int milliseconds)
        {
            if (!Utility.IsOpcServerRunning())
            {
                return true;
            }

            int millisecondsSlept = milliseconds;
            long instanceCount = 0;
            do
            {
                // Copies the shared counter into a local before testing it; the log lines use this
                // copy.
                System.Threading.Interlocked.Exchange(ref instanceCount, this.opcServerInstanceCounter);
                if (instanceCount <= 0)
                {
                    logger_.InfoFormat("OPCServer terminated after approximately {0:d}ms.", milliseconds - millisecondsSlept);
                    return true;
                }

                System.Threading.Thread.Sleep(100);
                millisecondsSlept -= 100;
            } while (millisecondsSlept > 0);

            logger_.ErrorFormat("OPCServer failed to terminate in {0:d}ms (count={1:d}).", milliseconds, instanceCount);
            return false;
        }

        // Finds the tree node for the Micro800 configuration with the given name. It takes the
        // first project whose CamProject is a Micro800CamLibrary, scans its configurations for an
        // exact, case-sensitive name match and asks the solution for that configuration's node.
        // Any missing step returns null.
        public OptimusControllerNode FindMicro800ConfigNode(string configName)
        {
            IAcfConfiguration config = null;
            IAcfSolution solution = (IAcfSolution)GetService(typeof(IAcfSolution));
            if (solution == null)
            {
                return null;
            }

            IEnumerable<IAcfProject> prjEnumerator = solution.Projects.Where(prj => prj.CamProject is Micro800CamLibrary);

            IAcfCamProject acfCamProject = prjEnumerator.FirstOrDefault() != null ? prjEnumerator.FirstOrDefault().CamProject : null;
            if (acfCamProject == null)
            {
                return null;
            }

            IEnumerable<IAcfConfiguration> configList = acfCamProject.GetCollectionsItems<IAcfConfiguration>();
            if (configList == null)
            {
                return null;
            }

            foreach (IAcfConfiguration cfg in configList)
            {
                if (cfg.Name == configName)
                {
                    config = cfg;
                    break;
                }
            }

            if (config == null)
            {
                return null;
            }
            OptimusControllerNode controller = solution.FindTreeNode(config) as OptimusControllerNode;

            return controller;
        }

        // Shows the device window, creating it if needed. A newly created window takes the
        // controller's user-defined name as its caption when that name is not empty; an existing
        // window keeps its caption. Failing to create a window with a frame throws
        // NotSupportedException, and a failing Show throws through ThrowOnFailure.
        public void ShowMicro800DeviceWindow()
        {
            ToolWindowPane toolWindow = (ToolWindowPane)Instance.FindToolWindow(typeof(DeviceWindow), 0, false);

            if (toolWindow == null)
            {
                toolWindow = (ToolWindowPane)Instance.FindToolWindow(typeof(DeviceWindow), 0, true);
                if (toolWindow == null || toolWindow.Frame == null)
                {
                    throw new NotSupportedException();
                }
                string deviceName = ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue();
                if (!String.IsNullOrEmpty(deviceName))
                {
                    if (toolWindow.Caption != deviceName)
                    {
                        toolWindow.Caption = deviceName;
                    }
                }
            }
            IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        // Detaches HandleCIPObjectsRefreshed; AddCipEvent attaches it again.
        public void ReleaseCipEvent()
        {
            CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCIPObjectsRefreshed;
        }
        // Reinitializes the MB_Server mapping and then subscribes to CIP refreshes. It does not
        // remove an existing subscription first, so two calls without ReleaseCipEvent in between
        // attach the handler twice.
        public void AddCipEvent()
        {
             Micro800DeviceDetailsDataModel.MB_Server MBServer = CCWSingleton.Instance.GetDeviceInfo().FindObject<Micro800DeviceDetailsDataModel.MB_Server>(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_MODBUSMAP);
             if (MBServer != null)
             {
                 MBServer.InitializeMapping();
             }
            CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed += HandleCIPObjectsRefreshed;
        }
        // Shows the device window and, when ConnectedController allows debugging, opens the debug
        // feature matrix and starts a debug session. Success is judged by Utility.IsDebugging
        // afterwards. Example: with EnableDebug false nothing starts, the result is failure, and a
        // true disconnectIfFailed disconnects the controller.
        public void ExecuteDebug(bool disconnectIfFailed)
        {
            bool isDebugSuccessful = false;

            ShowMicro800DeviceWindow();

            if (ConnectedController.Instance.EnableDebug)
            {
                this.localFeatureMatrixForDebug_.RemoveAccessConstraints();
                Utility.StartDebugging();
                isDebugSuccessful = Utility.IsDebugging();
            }

            if (isDebugSuccessful)
            {
                CcwShellUtils.ActivateGeneralOutputPane();
            }

            if (!isDebugSuccessful)
            {
                if (disconnectIfFailed)
                {
                    DisconnectIfConnected();
                }
            }
        }

        // Formats the action name into the success or failure message and writes it to the shell
        // status bar.
        private void WriteDownloadUploadResultToStatusBar(bool operationSucceeded, string action)
        {
            if (operationSucceeded)
            {
                CcwShellUtils.WriteToStatusBar(string.Format(PresentationAndUIRes.DownloadUploadSucceeded, action));
            }
            else
            {
                CcwShellUtils.WriteToStatusBar( string.Format(PresentationAndUIRes.DownloadUploadFailed, action));
            }
        }

        #endregion

        #region ADO.NET ConnectionManager-related properties and methods
        // Holds the exception from the last failed persistence read. The getter copies the field
        // into a local with Interlocked.Exchange, and the setter swaps in the new value
        // atomically. It is cleared before each read in InitializeDeviceInfo and, for
        // CCWTypeVersionException, when a solution opens.
        Exception TypeVersionException
        {
            get
            {
                Exception value = null;
                System.Threading.Interlocked.Exchange<Exception>(ref value, this.typeVersionException_);
                return value;
            }
            set
            {
                System.Threading.Interlocked.Exchange<Exception>(ref this.typeVersionException_, value);
            }
        }
        #endregion

        #region ICCwShellUtilities

        /// <summary>
        /// Cache for the CCWShellUtilities object
        /// </summary>
        ICCWShellUtilities _ccwShellUtils;

        // Looks up the shell utilities on first use and caches them. A failed lookup throws, and
        // because the cache is still null, the next access tries again.
        private ICCWShellUtilities CcwShellUtils
        {
            get
            {
                if (_ccwShellUtils != null)
                {
                    return _ccwShellUtils;
                }
                _ccwShellUtils = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;

                if (_ccwShellUtils == null)
                {
                    throw new ArgumentNullException("Can't get ICCWShellUtilities.");
                }
                return _ccwShellUtils;
            }
        }
        #endregion

        #region Controlling whether or not device tabs are obscured

        public string ImportFile { get; set; }
        // Set once in InitializeOnce; static helpers and other code reach the package through it.
        internal static CCWVsxPackage Instance
        {
            get { return sPackage_; }
        }
        #endregion

        #region Support for Controller View

        // Returns the shared controller node style provider; RegisterControllerNodeImages throws
        // if this is null.
        private IControllerNodeStyleProvider GetNodeStyleProvider()
        {
            return NodeStyleProviders.ControllerNodeStyleProviderInstance;
        }

        #endregion

        #region IOleServiceProvider
        // COM declaration of the OLE IServiceProvider interface, used to query the DTE object
        // directly for IVsProfferCommands in FindCommandBar.
        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object obj);
        }
        #endregion

        // Cached COM controls of the connection toolbar, filled by InitCommandBarObjects and
        // looked up again when using one throws; null means the control was not found.
        private CommandBarPopup connectionToolbarPopup = null;
        private CommandBarButton connectionToolbarConnectButton = null;
        private CommandBarButton connectionToolbarRunModeButton = null;
        private CommandBarButton connectionToolbarProgramModeButton = null;
        private CommandBarButton connectionToolbarDiagnoseFaultButton = null;

        // Advise cookie from AdviseShellPropertyChanges; set to VSCOOKIE_NIL after the one-time
        // unadvise.
        private uint shellCookie;
        // Net number of watched server process starts minus exits, changed only through
        // Interlocked by the WMI handlers.
        private int opcServerInstanceCounter;

        // Converted once per package instance from the package resources into the picture type
        // that CommandBarButton.Picture takes.
        private stdole.StdPicture picConnectionToolbarDisconnected = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Disconnected);
        private stdole.StdPicture picConnectionToolbarConnected = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Connected);
        private stdole.StdPicture picConnectionToolbarDiagnoseFault = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.DiagnoseFault);
        private stdole.StdPicture picConnectionToolbarFaulted = (stdole.StdPicture)BitmapConverter.GetIPictureDispFromImage(VSPackage.Faulted);

        // WMI watchers for the server process's deletion and creation events; null when not
        // hooked.
        ManagementEventWatcher wmiOPCServerClosed_;
        ManagementEventWatcher wmiOPCServerStarted_;

        // True from a device info initialization until the next uninitialize;
        // SolutionUninitializeAfterClose skips its teardown when false.
        bool deviceInfoIsInitialized = false;
        // Backing field for Instance, assigned in InitializeOnce.
        static private CCWVsxPackage sPackage_;

        SolutionListener solutionListener_;
        ControllerTargetChangeListener configSlnTrgtChangeListener;

        // Mode selectors for ConnectionToolbarRemoteModeQuery; their values also match the
        // ValueRange indexes used by the mode invoke handlers.
        private const int PROGRAM_MODE = 0;
        private const int RUN_MODE = 1;

        // Static, so it is created during type initialization and already exists when the
        // constructor calls InitializeLogger, before log4net is configured.
        private static SELDALOR.Logger.CCWLogger logger_ =
            SELDALOR.Logger.CCWLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Process-wide guard checked by InitializeOnce; it is never reset.
        private static bool IsInitialized_ = false;
        // 30000 ms; polled in 100 ms steps, this allows at most 300 checks.
        private static readonly int OPCServerTimeOutInMilliseconds = 30000;

        private ServiceContainer services_ = null;
        // Passed to FeatureMatrix.Init for the debug and build matrices respectively.
        private readonly Guid _guidFeatureMatrixForDebug = new Guid("A4555B1C-AA82-4212-B207-34A39EDB0598");
        private readonly Guid _guidFeatureMatrixForBuild = new Guid("78BB0BB1-28C3-43D5-AEA1-9C15C1C9CB91");

        // Tree node selection listener Instance
        private AcfTreeNodeListener _treeNodeSelectionListener;

        // 0 when the idle body may run, 1 while it runs; typed long for the Interlocked calls.
        private long idleLoopBusy_ = 0;
        // Debug feature matrix; opened while EnableDebug is true, locked otherwise.
        private FeatureMatrix localFeatureMatrixForDebug_ = null;
        // Build feature matrix; RefreshBuildMenu opens or locks it.
        private FeatureMatrix _localFeatureMatrixForBuild = null;

        // Created in RegisterServices; its NavigationEvent is routed to OnErrorNavigationEvent
        // while a Micro800 project is loaded.
        public CCWErrorTaskServiceProvider ErrorTaskProvider;
        // Backing field for TypeVersionException; accessed only through Interlocked.
        private Exception typeVersionException_;

        // Task items currently carrying the navigation handler; UnregisterVsErrorNavigation
        // detaches from whatever this list holds.
        private readonly List<IVsTaskItem> _vsBuildTasks = new List<IVsTaskItem>();
        // Receives navigation requests from the build task items and is created with the package.
        private readonly SELDALOR.ISaGRAFBuildErrorManager.ISaGRAFBuildErrorManager _isagrafBuildErrorManager = new SELDALOR.ISaGRAFBuildErrorManager.ISaGRAFBuildErrorManager();

        #region Import/Export

        // Set to NotSupported in InitializeCommands and updated by SelectionChanged;
        // IsMicro800Context and IsDeviceSupported read it for most query handlers.
        public DeviceContext CurrentDeviceContext { get; set; }

        private bool IsDownloadAfterBuild { get; set; }

        #endregion

        #region Tree node selection

        // Recomputes the device context from the current selection. When a cam project exists it
        // also syncs the build matrix with EnableBuild and asks the shell to refresh command
        // state, so the query handlers run again with the new context.
        public void SelectionChanged()
        {
            CurrentDeviceContext = CcwShellUtils.GetCurrentDeviceContext();
            if (CcwShellUtils.GetCamProject() == null)
            {
                return;
            }

            RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
            CcwShellUtils.UpdateCommandUI(true);
        }

        // Creates the listener on first use and advises or unadvises it. Dispose unadvises through
        // this method even if the listener was never advised.
        private void SubscribeAcfTreeNodeListener(bool isAdvise)
        {
            if (_treeNodeSelectionListener == null)
            {
                _treeNodeSelectionListener = new AcfTreeNodeListener(this);
            }

            if (isAdvise)
            {
                _treeNodeSelectionListener.Advise();
            }
            else
            {
                _treeNodeSelectionListener.Unadvise();
            }
        }

        #endregion

        #region Idle Loop - Build menu handle

        // Locks the build feature matrix while a build runs and opens it when the build ends.
        // Example: IsBuilding true calls RefreshBuildMenu(false). Events without a cam project or
        // without BuildChangeArgs are ignored.
        private void OnBuildModeChanged(object sender, EventArgs e)
        {
            if (CcwShellUtils.GetCamProject() == null)
            {
                return;
            }

            var result = e as BuildChangeArgs;
            if (result == null)
            {
                return;
            }

            var isBuilding = result.IsBuilding;
            this.RefreshBuildMenu(!isBuilding);
        }

        // Opens the build matrix when true and locks it when false.
        private void RefreshBuildMenu(bool isEnable)
        {
            if (isEnable)
            {
                this._localFeatureMatrixForBuild.RemoveAccessConstraints();
            }
            else
            {
                this._localFeatureMatrixForBuild.DisableAccess();
            }
        }
        #endregion

        #region Build Error
        private void RegistVsBuildError()
        {
            var provider = this.GetVsTaskProvider();
            if (provider == null)
            {
                return;
            }

            this.UnregisterVsErrorNavigation();

            this._vsBuildTasks.Clear();

            IVsEnumTaskItems pEnumTaskItems;
            provider.EnumTaskItems(out pEnumTaskItems);
            if (pEnumTaskItems == null)
            {
                return;
            }

            int iRes = 0;
            while (iRes == 0)//0 true;1 false
            {
                IVsTaskItem[] arrTaskItem = new IVsTaskItem[1];
                iRes = pEnumTaskItems.Next(1, arrTaskItem, null);
                if (iRes == 0)
                {
                    IVsTaskItem pTaskItem = arrTaskItem[0];
                    this._vsBuildTasks.Add(pTaskItem);
                }
            }

            this.RegisterVsErrorNavigation();
        }

        // Walks from the controller configuration hierarchy to its active project configuration
        // through SVsSolutionBuildManager. From there it goes to the buildable configuration and
        // back to its project configuration, then takes the TaskProvider of the AcfProjectManager
        // behind it. Each missing link returns null.
        private IVsTaskProvider2 GetVsTaskProvider()
        {
            var hierarchy = this._ccwShellUtils.GetControllerConfigHierarchy();
            var buildManager = (IVsSolutionBuildManager)this.GetService(typeof(SVsSolutionBuildManager));
            if (hierarchy == null || buildManager == null)
            {
                return null;
            }

            IVsProjectCfg[] currentProjCfg = new IVsProjectCfg[1];
            int res = buildManager.FindActiveProjectCfg(new IntPtr(), new IntPtr(), hierarchy, currentProjCfg);
            if (res != VSConstants.S_OK)
            {
                return null;
            }

            IVsBuildableProjectCfg pBuildableProjCfg;
            currentProjCfg[0].get_BuildableProjectCfg(out pBuildableProjCfg);
            if (pBuildableProjCfg == null)
            {
                return null;
            }

            IVsProjectCfg pIVsProjectCfg = null;
            pBuildableProjCfg.get_ProjectCfg(out pIVsProjectCfg);
            if (pIVsProjectCfg == null)
            {
                return null;
            }

            AcfProjectManager projManager = ((ProjectConfiguration)pIVsProjectCfg).Project as AcfProjectManager;
            if (projManager == null)
            {
                return null;
            }

            IVsTaskProvider2 taskProvider = projManager.TaskProvider;
            return taskProvider;
        }

        // Removes the navigation handler from the managed Task items currently in the list, so it
        // has to run before that list is replaced.
        private void UnregisterVsErrorNavigation()
        {
            if (this._vsBuildTasks == null || this._vsBuildTasks.Count == 0)
            {
                return;
            }

            var tasks = this._vsBuildTasks.OfType<Task>();
            foreach (var task in tasks)
            {
                task.Navigate -= VsBuildTask_Navigation;
            }
        }

        // Only items that are Microsoft.VisualStudio.Shell.Task instances get the handler; other
        // IVsTaskItem implementations are skipped.
        private void RegisterVsErrorNavigation()
        {
            var tasks = this._vsBuildTasks.OfType<Task>();
            foreach (var task in tasks)
            {
                task.Navigate += VsBuildTask_Navigation;
            }
        }

        // Forwards the clicked task to the build error manager; a sender that is not a
        // LogErrorTask arrives as null.
        private void VsBuildTask_Navigation(object sender, EventArgs e)
        {
            if (this._isagrafBuildErrorManager == null)
            {
                return;
            }

            this._isagrafBuildErrorManager.Navigate(sender as LogErrorTask);
        }
        #endregion
    }
}
