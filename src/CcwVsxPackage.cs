/*
 * Implements the Visual Studio package that connects Micro800 projects to a controller. The
 * constructor configures log4net, allows only one instance per process and hooks the WinForms idle
 * loop that refreshes the debug and build menus. Initialize, which runs once the package is sited,
 * registers feature-matrix features, loads a dependent package, publishes services and node
 * styles, and watches the solution's project collection. Adding a Micro800 project reads its
 * device info and wires controller events, and removing it goes offline and unwires them. After a
 * ToggleOnline connection, the project is compared with the controller, and either debugging
 * starts or a download/upload dialog opens.
 */
#define CODE_ANALYSIS

namespace SELDALOR.Vsx
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using ISaGRAF.Acf.Aam;
    using ISaGRAF.Acf.Aam.Resources;
    using ISaGRAF.Acf.Control.Iec61131.Aam;
    using ISaGRAF.Acf.Core.Authoring;
    using ISaGRAF.Acf.Core.Rights;
    using ISaGRAF.Acf.DataImport;
    using ISaGRAF.Acf.DebugEngine;
    using ISaGRAF.Acf.ProjectType;
    using ISaGRAF.Acf.ProjectType.Authoring;
    using ISaGRAF.Acf.VsxBase.Utility;
    using ISaGRAF.CCW;
    using ISaGRAF.CCW.ClientBase;
    using ISaGRAF.ISaGRAF5;
    using ISaGRAF.ISaGRAF5.DeviceManagement;
    using ISaGRAF.ISaGRAF5.Nodes;
    using ISaGRAF.Workbench.Aam;
    using SELDALOR.CatalogService;
    using SELDALOR.CCWShellUtilities;
    using SELDALOR.CommsUtility;
    using SELDALOR.FeatureMatrix;
    using SELDALOR.Logger;
    using SELDALOR.Micro800.Globalization;
    using SELDALOR.Micro800Controller;
    using SELDALOR.Micro800Controller.ACD;
    using SELDALOR.Micro800Feature;
    using SELDALOR.NavigationService;
    using SELDALOR.RunModeDownload;
    using SELDALOR.RunModeDownload.StateMachine;
    using SELDALOR.ShellExtensions;
    using EnvDTE80;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using FenlevioAutomation.ConnectedComponentsWorkbench;
    using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
    using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
    using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
    using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
    using SELDALOR.Vsx.Nodes;
    using SELDALOR.Vsx.Standard;
    using WorkbenchUtility = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility;

    /// <summary>
    ///     This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The minimum requirement for a class to be considered a valid package for Visual Studio
    ///         is to implement the IVsPackage interface and register itself with the shell. This package uses the helper classes defined inside the Managed Package Framework (MPF) to do it:
    ///         it derives from the Package class that provides the implementation of the IVsPackage
    ///         interface and uses the registration attributes defined in the framework to register
    ///         itself and its components with the shell. These attributes tell the pkgdef creation
    ///         utility what data to put into .pkgdef file.
    ///     </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.GuidCcwVsxPackageString)]
    [AcfTreeNodeType(typeof(ProjectNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusControllerNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(ResourceNodeTypeExample), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(ResLibNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusProgramsNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusProgramNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(FunctionNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusFunctionBlocksNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(FunctionBlockNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(DataTypeNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [AcfTreeNodeType(typeof(OptimusFunctionsNodeType), AcfCamProjectType = typeof(Micro800CamLibrary.Micro800CamLibrary))]
    [ProvideToolWindow(typeof(DeviceWindow), MultiInstances = false, Style = VsDockStyle.MDI, Transient = true)]
    [ProvideToolWindow(typeof(MotionDiagnosticToolWindow), MultiInstances = false, Style = VsDockStyle.MDI, Transient = true)]
    [ProvideToolWindow(typeof(DiagnosticToolWindow), MultiInstances = false, Style = VsDockStyle.MDI, Transient = true)]
    [ProvideService(typeof(Isa5DocumentManagerExpress))]
    [ProvideService(typeof(AnnexedFilePort))]

    // UIContextGuid80_SolutionHasSingleProject
    [ProvideAutoLoad("{ADFC4E66-0397-11D1-9F4E-00A0C911004F}")]

    // UIContextGuid80_SolutionHasMultipleProjects
    [ProvideAutoLoad("{93694FA0-0397-11D1-9F4E-00A0C911004F}")]
    [CcwCatalogService(typeof(CcwDeviceCatalog), 1)]
    [CcwCatalogService(typeof(IOFramework.CCWModuleCatalog), 10)]
    [AcfDocumentManager(typeof(Isa5DocumentManagerExpress), int.MaxValue), AcfPort(typeof(AnnexedFilePort))]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Singleton class, cannot dispose")]
    public sealed class CcwVsxPackage : Package, IVsShellPropertyEvents
    {
        // GetCurrentMethod runs inside the static field initializer, so DeclaringType is this
        // class and the logger is named after it.
        private static readonly CCWLogger Logger = CCWLogger.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// The static initialized.
        /// </summary>
        private static bool isInitialized;

        /// <summary>
        /// The static package.
        /// </summary>
        private static CcwVsxPackage sPackage;

        /// <summary>
        /// The device info is initialized.
        /// </summary>
        private bool deviceInfoIsInitialized;

        /// <summary>
        /// The shell cookie.
        /// </summary>
        private uint shellCookie;

        /// <summary>
        /// The solution listener.
        /// </summary>
        private SolutionListener solutionListener;

        /// <summary>
        /// The error task provider.
        /// </summary>
        public FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask.CCWErrorTaskServiceProvider ErrorTaskProvider;

        /// <summary>
        /// The services container.
        /// </summary>
        private ServiceContainer services;

        /// <summary>
        /// The treeNodeSelectionListener 
        /// </summary>
        private AcfTreeNodeListener treeNodeSelectionListener;

        public string ImportFile { get; set; }

        /// <summary>
        /// Gets the VSX package.
        /// </summary>
        internal static CcwVsxPackage Instance
        {
            // Returns the instance that InitializeOnce stored. This stays null until a constructor
            // has passed the single-instance guard.
            get { return sPackage; }
        }

        // RegisterControllerNodeImages throws if this returns null, which stops Initialize before
        // the later subscriptions are made.
        private IControllerNodeStyleProvider GetNodeStyleProvider()
        {
            return NodeStyleProviders.ControllerNodeStyleProviderInstance;
        }

        // Wired to a CAM project's download, upload and online-change events in
        // RegisterProjectEventHandlers, unwired in UnregisterProjectEventHandlers, and disposed in
        // Dispose whether or not disposing is true.
        private readonly ControllerConnectionEventHandler controllerConnectionEventHandler = new ControllerConnectionEventHandler();

        // 0 means idle and 1 means Application_IdleLoop is running. It is only changed through
        // Interlocked calls, and ResetIdleLoop forces it back to 0.
        private long idleLoopBusy = 0;

        // Backing store for TypeVersionException. InitializeDeviceInfo sets it when reading the
        // persistence file throws CCWTypeVersionException, and SolutionInitializeAfterOpen clears
        // it.
        private static System.Exception typeVersionException;

        /// <summary>
        ///     Default constructor of the package.
        ///     Inside this method you can place any initialization code that does not require
        ///     any Visual Studio service because at this point the package object is created but
        ///     not sited yet inside Visual Studio environment. The place to do all the other
        ///     initialization is the Initialize method.
        /// </summary>
        public CcwVsxPackage()
        {
            // Logging is configured before anything else, so the Info call below and any fatal log
            // from InitializeOnce already go through the configured log4net setup.
            InitializeLogger();
            Logger.Info(string.Format(CultureInfo.CurrentCulture, "Entering c'tor for: {0}", this.ToString()));
            // InitializeOnce throws on a second construction before InitializeIdleLoop runs, so a
            // rejected instance never subscribes to Application.Idle.
            this.InitializeOnce();
            this.InitializeIdleLoop();
        }

        /// <summary>
        ///     Initialization of the package; this method is called right after the package is sited, so
        ///     this is the place where you can put all the initialization code that relies on services
        ///     provided by Visual Studio.
        /// </summary>
        protected override void Initialize()
        {
            Logger.Info(string.Format(CultureInfo.CurrentCulture, "Entering Initialize of: {0}", this.ToString()));

            // Runs before base.Initialize. It returns without registering any feature when no DTE
            // application object is available.
            this.InitializeFeatureMatrix();
            base.Initialize();

            // Load ISA package
            Guid guidPackage = Isa5Vsct.GuidISa5Pkg;
            IVsPackage isa5Pkg;
            IVsShell vsShell = GetService(typeof(IVsShell)) as IVsShell;
            if (vsShell != null)
            {
                // Loading by GUID makes sure that package is loaded before this package registers
                // its services and styles. If IVsShell is not available, the load is skipped
                // without error.
                vsShell.LoadPackage(ref guidPackage, out isa5Pkg);
            }

            // RegisterServices creates ErrorTaskProvider and the service container.
            // InitializeStyles can throw NullReferenceException when the style manager or style
            // provider is missing, which aborts the rest of Initialize.
            this.RegisterServices();
            this.InitializeStyles();
            IAcfSolution acfSolution = GetService(typeof(IAcfSolution)) as IAcfSolution;
            if (acfSolution != null)
            {
                // This subscription drives all per-project setup and teardown in
                // HandleProjectCollectionChanged. Without it, no device info is loaded and no
                // controller events are wired.
                acfSolution.Projects.CollectionChanged += this.HandleProjectCollectionChanged;
            }

            this.InitializeSolutionListener();
            // true advises the tree-node listener. Dispose calls the same method with false to
            // unadvise it.
            this.SubscribeAcfTreeNodeListener(true);

            // initialize CCW
            ConnectedController.Instance.IsBuildModeChanged += this.OnBuildModeChanged;
            IVsShell shell = GetService(typeof(SVsShell)) as IVsShell;
            if (shell != null)
            {
                // The cookie kept here is what OnShellPropertyChange later passes to
                // UnadviseShellPropertyChanges. ThrowOnFailure turns a failing HRESULT into an
                // exception.
                ErrorHandler.ThrowOnFailure(shell.AdviseShellPropertyChanges(this, out this.shellCookie));
            }

            this.InitializeCommands();
        }

        /// <summary>
        /// Called when a VS global property (VSPROPID) is changed.
        /// </summary>
        /// <returns>
        /// Always returns S_OK (0).
        /// </returns>
        /// <param name="propid">The <see cref="T:System.Runtime.InteropServices.ComTypes.PROPID" /> that has been changed.</param><param name="var">The <see cref="T:System.Runtime.InteropServices.ComTypes.VARIANT" /> that has been changed.</param>
        public int OnShellPropertyChange(int propid, object var)
        {
            // A Zombie value of false means the shell has left its zombie state. Command bar
            // objects are set up at that point, and then the package unsubscribes, so this block
            // runs only once. The cast assumes var holds a bool for this property.
            if ((int)__VSSPROPID.VSSPROPID_Zombie == propid && !(bool)var)
            {
                Micro800MenuCommandService.Instance.InitCommandBarObjects();
                Micro800MenuCommandService.Instance.ConnectionToolbarInitialized = true;
                var shell = GetService(typeof(SVsShell)) as IVsShell;
                if (shell != null)
                {
                    ErrorHandler.ThrowOnFailure(shell.UnadviseShellPropertyChanges(this.shellCookie));
                }

                // Zeroing the cookie records that no shell-property subscription is active any
                // more.
                this.shellCookie = 0;
            }

            // Every property ID returns S_OK, including ones this method ignores.
            return VSConstants.S_OK;
        }

        private void InitializeCommands()
        {
            // The direct cast throws InvalidCastException if the service is some other
            // IMenuCommandService. A null result is passed on to InitializeCommands unchanged.
            var commandService = (OleMenuCommandService)GetService(typeof(IMenuCommandService));
            Micro800MenuCommandService.Instance.InitializeCommands(commandService);
        }

        private void InitializeOnce()
        {
            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "Entering InitializeOnce of: {0}", this.ToString()));

            // isInitialized is static, so constructing a second package in the same process logs a
            // fatal error and throws instead of replacing sPackage.
            if (isInitialized)
            {
                var ex = new Exception("CCW Already initialized");
                Logger.Fatal(ex);
                throw ex;
            }

            // Initialize singleton objects that have dependencies
            // on each other
            var shellUtils = CCWShellUtilities.Instance;
            // Reading Instance on CCWShellUtilities just above, and on the connection manager
            // here, creates those singletons in that order. The locals are not read again in this
            // method.
            var controllerConnectionManager = CCWControllerConnectionManager.Instance;
            // The instance is published and the guard is set only after the check above has
            // passed.
            sPackage = this;
            isInitialized = true;
        }

        private static void InitializeLogger()
        {
            // The global property doubles as a marker. Only the first call in the process builds
            // the log path under common application data and loads the XML configuration; later
            // calls do nothing.
            if (log4net.GlobalContext.Properties["__CCWLogPath__"] == null)
            {
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenlevio\CCW\Log\SELDALOR.Logging.log");

                // The property is set before Configure runs, so it is already present when the
                // configuration file is loaded.
                log4net.GlobalContext.Properties["__CCWLogPath__"] = logPath;

                log4net.Config.XmlConfigurator.Configure(
                    new FileInfo(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Fenlevio\CCW\SELDALOR.Logging.Config.xml")));
                // DebugFormat is called with a plain string and no format arguments.
                Logger.DebugFormat("Configured log4net");
            }
        }

        /// <summary>
        /// Create the SolutionListener and subscribing
        /// </summary>
        private void InitializeSolutionListener()
        {
            // With no DTE object, no listener is created and solutionListener stays null.
            // DisposeResources checks for that null.
            DTE2 dte2 = WorkbenchUtility.GetApplicationObject();
            if (dte2 != null)
            {
                this.solutionListener = new SolutionListener(this, dte2);
                this.solutionListener.Advise();
            }
        }

        private void InitializeIdleLoop()
        {
            // Application.Idle is raised on the UI thread each time the message queue becomes
            // empty, so Application_IdleLoop can run very often.
            Application.Idle += Application_IdleLoop;
        }

        private void InitializeFeatureMatrix()
        {
            // An early return here skips every feature registration and both local feature-matrix
            // initializations.
            DTE2 app = WorkbenchUtility.GetApplicationObject();
            if (app == null)
            {
                return;
            }

            var localFeatureMatrix = this.GetService(typeof(SAcfFeatureMatrix)) as IAcfFeatureMatrix;
            var cfms = this.GetService(typeof(ICcwFeatureMatrixService)) as ICcwFeatureMatrixService;

            if (cfms != null)
            {
                // Registration order: the feature built on the local matrix is registered before
                // the debug matrix is initialized, and the two RMD features are registered before
                // the build matrix is initialized.
                cfms.Register(new LaptopFromMarsFeature(localFeatureMatrix));
            }

            FeatureMatrixProxy.InitializeLocalDebugFeatureMatrix(app);

            if (cfms != null)
            {
                // Both RMD features receive the device info object from the same singleton and the
                // same local feature matrix.
                cfms.Register(new RmdFeature(CCWSingleton.Instance.GetDeviceInfo(), localFeatureMatrix));
                cfms.Register(new RmdModeFeature(CCWSingleton.Instance.GetDeviceInfo(), localFeatureMatrix));
            }

            FeatureMatrixProxy.InitializeLocalBuildFeatureMatrix(app);
        }

        internal void Application_IdleLoop(object sender, EventArgs e)
        {
            // CompareExchange sets the flag to 1 only if it was 0. The first call sees 0, claims
            // the flag, refreshes the menus and resets it. A call that arrives while the flag is
            // 1, for example one raised while a refresh pumps messages, is skipped.
            if (Interlocked.CompareExchange(ref this.idleLoopBusy, 1, 0) == 0)
            {
                // Menus are refreshed only while a Micro800 CAM project is loaded. Other solutions
                // leave the menus untouched.
                if (Micro800Utility.GetMicro800CamProject() != null)
                {
                    FeatureMatrixProxy.RefreshDebugMenu(ConnectedController.Instance.EnableDebug);
                    FeatureMatrixProxy.RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
                }

                // If either refresh throws, this reset is not reached and the flag stays 1. Later
                // idle calls then skip until ResetIdleLoop runs at solution open or close or when
                // a project is added or removed.
                Interlocked.Exchange(ref this.idleLoopBusy, 0);
            }
        }

        // Clears the flag without checking its value, so idle processing resumes even if an
        // earlier pass ended with an exception.
        internal void ResetIdleLoop()
        {
            Interlocked.Exchange(ref this.idleLoopBusy, 0);
            Logger.Debug("ResetIdleLoop");
        }

        /// <summary>
        /// It is leveraged from ISA DocumentManager after a solution is opened
        /// </summary>
        public void SolutionInitializeAfterOpen()
        {
            // The idle flag is reset first, so menu refreshes resume for the newly opened
            // solution.
            this.ResetIdleLoop();

            // Only a stored CCWTypeVersionException is cleared here. Any other exception type
            // placed in the property is kept.
            if (TypeVersionException is CCWTypeVersionException)
            {
                TypeVersionException = null;
            }

            // Marks that no build has happened since this solution was opened.
            ConnectedController.Instance.WasBuiltAfterOpen = false;
            AcfTreeNodeProxy.SelectionChanged();

            // Registers a new set of handler instances on every solution open.
            RegisterNavigationHandlers();
        }

        private void RegisterNavigationHandlers()
        {
            // GetGlobalService is used here rather than the package's own GetService. If the
            // navigation service is missing, no handlers are registered.
            INavigationService navigationService = GetGlobalService(typeof(SNavigationService)) as INavigationService;
            if (navigationService != null)
            {
                navigationService.RegisterNavigationHandler(new FeaturePageNavigationHandler(this));
                navigationService.RegisterNavigationHandler(new DataProtectionPageNavigationHandler());
                navigationService.RegisterNavigationHandler(new PlugInModulePageNavigationHandler());
            }
        }

        /// <summary>
        /// It is leveraged from ISA DocumentManager after a solution is closed
        /// to clean up the device information
        /// </summary>
        public void SolutionUninitializeAfterClose()
        {
            // The flag is true only when InitializeDeviceInfo got past its product and template
            // checks. Otherwise there is nothing to take offline or uninitialize.
            if (this.deviceInfoIsInitialized)
            {
                // The controller goes offline before device info is uninitialized, so the
                // connection is dropped while its state is still valid.
                ConnectedController.Instance.GoOffline();

                // Reset states of the CIP Objects and Device Info
                CCWSingleton.Instance.GetDeviceInfo().Uninitialize();
                this.deviceInfoIsInitialized = false;
            }

            // Resetting the idle flag lets menu refreshes continue after close, even if an idle
            // pass had failed.
            this.ResetIdleLoop();
        }

        /// <summary>
        /// registering the Micro-800 project handlers
        /// </summary>
        /// <param name="camProject">The CAM project.</param>
        private void RegisterProjectEventHandlers(IAcfCamProject camProject)
        {
            // Removing each handler before adding it stops the subscriptions from stacking when
            // this method runs again for another added project.
            ConnectedController.Instance.StopDebugging -= Utility.StopDebugging;
            ConnectedController.Instance.StopDebugging += Utility.StopDebugging;

            ConnectedController.Instance.StartDebugging -= this.ExecuteDebug;
            ConnectedController.Instance.StartDebugging += this.ExecuteDebug;

            // chgConfigSlnToTarget and GetProjectTargetName are plain assignments, so each call
            // replaces whatever delegate was there before.
            ConnectedController.Instance.chgConfigSlnToTarget = Utility.SetConfigSlnsTargetToValue;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject -= Utility.SetOnlineToDeviceInConfigSln;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject += Utility.SetOnlineToDeviceInConfigSln;

            ConnectedController.Instance.GetProjectTargetName = Utility.GetTargetNameAsString;

            DTE2 dte = WorkbenchUtility.GetApplicationObject();
            if (dte != null)
            {
                // Build and debugger events are connected only when a DTE object exists.
                ConnectedController.Instance.InitializeEvents(dte.Events.BuildEvents, DebuggerListener.Instance);
            }

            // Register module keeper events
            CCWModuleKeeper.Instance.InitializeProjEvents(dte);

            // Download, upload and online-change events are wired to this specific CAM project.
            // UnregisterProjectEventHandlers undoes them for the removed project.
            this.controllerConnectionEventHandler.InitializeDownloadEvents(camProject);
            this.controllerConnectionEventHandler.InitializeUploadEvents(camProject);
            this.controllerConnectionEventHandler.InitializeOnlineChangeEvents(camProject);

            // HandleBuildBegan shows the device window when a build starts. The PostCrcCheck and
            // ConnectionCompleted handlers are re-added in the same remove-then-add way.
            ConnectedController.Instance.IsBuildBegan -= this.HandleBuildBegan;
            ConnectedController.Instance.IsBuildBegan += this.HandleBuildBegan;
            ConnectedController.Instance.PostCrcCheck -= this.HandlePostCrcCheck;
            ConnectedController.Instance.PostCrcCheck += this.HandlePostCrcCheck;

            ConnectedController.Instance.ConnectionCompleted -= this.HandleConnectionCompleted;
            ConnectedController.Instance.ConnectionCompleted += this.HandleConnectionCompleted;
        }

        /// <summary>
        /// unregistering the Micro-800 project handlers
        /// </summary>
        /// <param name="camProject">The CAM project.</param>
        private void UnregisterProjectEventHandlers(IAcfCamProject camProject)
        {
            // Mirrors RegisterProjectEventHandlers, with some differences. ExecuteDebug stays
            // subscribed to StartDebugging, and the two assigned delegates stay in place. The
            // remove-then-add pattern on registration keeps ExecuteDebug from being added twice.
            DTE2 dte = WorkbenchUtility.GetApplicationObject();
            if (dte != null)
            {
                ConnectedController.Instance.UnInitializeEvents(dte.Events.BuildEvents, DebuggerListener.Instance);
            }

            CCWModuleKeeper.Instance.UnInitializeProjEvents(dte);

            ConnectedController.Instance.StopDebugging -= Utility.StopDebugging;
            ConnectedController.Instance.SetConfigSolutionToTargetOnProject -= Utility.SetOnlineToDeviceInConfigSln;

            this.controllerConnectionEventHandler.UnInitializeDownloadEvents(camProject);
            this.controllerConnectionEventHandler.UnInitializeUploadEvents(camProject);
            this.controllerConnectionEventHandler.UnInitializeOnlineChangeEvents(camProject);

            ConnectedController.Instance.IsBuildBegan -= this.HandleBuildBegan;
            ConnectedController.Instance.PostCrcCheck -= this.HandlePostCrcCheck;
            ConnectedController.Instance.ConnectionCompleted -= this.HandleConnectionCompleted;
        }

        private void InitializeStyles()
        {
            // Controller node images are registered before the POU and folder icons.
            this.RegisterControllerNodeImages();
            this.RegisterPouNodeImages();
        }

        private void RegisterControllerNodeImages()
        {
            // A missing style manager is fatal here. RegisterPouNodeImages, by contrast, simply
            // returns in the same case.
            var styleManager = GetService(typeof(IAcfStyleManager)) as IAcfStyleManager;
            if (styleManager == null)
            {
                throw new NullReferenceException("Failed to get ACF style manager!");
            }

            var provider = GetNodeStyleProvider();
            if (provider == null)
            {
                throw new NullReferenceException("Failed to get node style provider!");
            }

            // Each provider style is registered twice with the same name and description. The
            // offline style gets a 32x32 thumbnail, and the online style gets a 38x32 copy with a
            // green strip on its left edge.
            foreach (IControllerNodeStyle style in provider.GetNodeStyles())
            {
                Image offlineThumb = GetThumb(style.Image);
                Image onlineThumb = GetOnlineThumb(offlineThumb);

                styleManager.RegisterStyle(style.OfflineStyle, style.Name, style.Description, offlineThumb);
                styleManager.RegisterStyle(style.OnlineStyle, style.Name, style.Description, onlineThumb);
            }
        }

        private void RegisterPouNodeImages()
        {
            var styleManager = GetService(typeof(IAcfStyleManager)) as IAcfStyleManager;
            if (styleManager == null)
            {
                return;
            }

            // UpdateAcfStyle only replaces icons on styles that already exist. An interrupt or
            // group style the manager does not know is skipped silently.
            this.UpdateAcfStyle(styleManager, StylesIsa5.LD_Interrupt, ShellAndIFRes.LDInterrupt);
            this.UpdateAcfStyle(styleManager, StylesIsa5.LD_Interrupt_Locked, ShellAndIFRes.LDInterruptLocked);

            this.UpdateAcfStyle(styleManager, StylesIsa5.ST_Interrupt, ShellAndIFRes.STInterrupt);
            this.UpdateAcfStyle(styleManager, StylesIsa5.ST_Interrupt_Locked, ShellAndIFRes.STInterruptLocked);

            this.UpdateAcfStyle(styleManager, StylesIsa5.FBD_Interrupt, ShellAndIFRes.FBDInterrupt);
            this.UpdateAcfStyle(styleManager, StylesIsa5.FBD_Interrupt_Locked, ShellAndIFRes.FBDInterruptLocked);

            this.UpdateAcfStyle(styleManager, StylesIsa5.ProgramsGroup, ShellAndIFRes.ProgramsFolderClose);
            this.UpdateAcfStyle(styleManager, StylesIsa5.FunctionBlocksGroup, ShellAndIFRes.FBlocksFolderClose);
            this.UpdateAcfStyle(styleManager, StylesIsa5.FunctionsGroup, ShellAndIFRes.UDFunctionClosed);

            // The closed-folder icons above replace existing styles, while these three open-folder
            // styles are newly registered under this package's own GUIDs with empty descriptions.
            styleManager.RegisterStyle(
                GuidList.GuidOptimusProgramsFolderOpenStyle, 
                "ProgramsFolderOpen", 
                string.Empty, 
                ShellAndIFRes.ProgramsFolderOpen);
            styleManager.RegisterStyle(
                GuidList.GuidOptimusFunctionBlocksFolderOpenStyle, 
                "FunctionBlocksFolderOpen", 
                string.Empty, 
                ShellAndIFRes.FBlocksFolderOpen);
            styleManager.RegisterStyle(
                GuidList.GuidOptimusFunctionsFolderOpenStyle, 
                "FunctionsFolderOpen", 
                string.Empty, 
                ShellAndIFRes.UDFunctionOpen);
        }

        private void UpdateAcfStyle(IAcfStyleManager styleManager, Guid styleGuid, Icon icon)
        {
            // A null style means the GUID is not registered. The icon is then not applied, and no
            // error is raised.
            IAcfStyle style = styleManager.GetStyle(styleGuid);
            if (style == null)
            {
                return;
            }

            style.Icon = icon;
        }

        // Scales the image into a 32x32 white-backed bitmap, keeping its aspect ratio and
        // centering it. For example, 64x32 gives ratio 2, width 32 and height 32/2-2=14, with
        // offsets (0,9). 20x40 gives ratio 0.5, height 30 and width 15, with offsets (8,1). 32x32
        // takes the first branch and gives a 32x30 image at (0,1).
        public Image GetThumb(Image image)
        {
            int width, height;
            var picWidth = image.Width;
            var picHeight = image.Height;
            var ratio = (double)picWidth / picHeight;
            // Square images take the landscape branch, so their height is reduced by 2 rather than
            // their width.
            if (image.Width >= image.Height)
            {
                width = 32;
                height = (int)(width / ratio) - 2;
            }
            else
            {
                height = 30;
                width = (int)(height * ratio);
            }

            // Integer division centers the image, rounding down. A 15-pixel width leaves 17 spare
            // pixels, which gives offset 8.
            var offsetX = (32 - width) / 2;
            var offsetY = (32 - height) / 2;
            // Format24bppRgb has no alpha channel, so transparent areas of the source end up on
            // the white background cleared next.
            Bitmap imageThumb = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics thumbGraph = Graphics.FromImage(imageThumb);
            thumbGraph.Clear(Color.White);
            // Nearest-neighbor sampling keeps hard pixel edges when the icon is scaled instead of
            // blending neighboring pixels.
            thumbGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            // The source rectangle covers the whole image in pixels. The destination rectangle
            // both scales it and places it at the computed offset.
            thumbGraph.DrawImage(image, new Rectangle(offsetX, offsetY, width, height), new Rectangle(0, 0, picWidth, picHeight), GraphicsUnit.Pixel);
            // The Graphics object is disposed before returning. The caller owns the returned
            // bitmap, and RegisterStyle receives it here.
            thumbGraph.Dispose();
            return imageThumb;
        }
        private Image GetOnlineThumb(Image image)
        {
            // The online variant is 6 pixels wider than the 32x32 thumbnail. The thumbnail is
            // drawn at x=6, and columns 0 to 5 are filled green.
            Bitmap onlineImage = new Bitmap(38, 32, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics onlineGraph = Graphics.FromImage(onlineImage);
            onlineGraph.DrawImage(image, new Point(6, 0));
            SolidBrush brush = new SolidBrush(Color.LightGreen);
            Pen pen = new Pen(brush);
            pen.Color = Color.LightGreen;
            pen.Width = 6;
            pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
            // The strip's height follows the passed image. For thumbnails from GetThumb, that is
            // 32.
            onlineGraph.FillRectangle(brush, 0, 0, 6, image.Height); // Online line
            onlineGraph.Dispose();
            pen.Dispose();
            brush.Dispose();
            return onlineImage;
        }

        private void RegisterServices()
        {
            // The DTE object is passed as an OLE IServiceProvider. The as-cast produces null if
            // the object does not implement that interface.
            this.ErrorTaskProvider = new FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask.CCWErrorTaskServiceProvider(new ServiceProvider(WorkbenchUtility.GetApplicationObject() as Microsoft.VisualStudio.OLE.Interop.IServiceProvider));

            // The container uses the package as its parent. Passing promote=true to AddService
            // also publishes each service to the package, which matches the ProvideService
            // attributes on the class.
            this.services = new ServiceContainer(this);
            this.services.AddService(typeof(Isa5DocumentManagerExpress), new Isa5DocumentManagerExpress(this.services), true);
            this.services.AddService(typeof(AnnexedFilePort), new AnnexedFilePort(this.services), true);
        }

        /// <summary>
        ///     Clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposing flag is logged as text, and the instance name is placeholder 0.
            Logger.Info(string.Format(CultureInfo.CurrentCulture, "Entering Dispose({1}) of: {0}", this.ToString(), disposing ? "true" : "false"));

            // Managed resources are released only when disposing is true. The tree listener and
            // connection handler are shut down in both cases.
            if (disposing)
            {
                this.DisposeResources();
            }

            this.SubscribeAcfTreeNodeListener(false);
            this.controllerConnectionEventHandler.Dispose();

            base.Dispose(disposing);
            // The field is nulled after base.Dispose, so a second DisposeResources call finds no
            // container to dispose.
            this.services = null;
        }

        private void DisposeResources()
        {
            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "Entering DisposeResources of: {0}", this.ToString()));

            // solutionListener is null when no DTE object was available in Initialize.
            if (this.solutionListener != null)
            {
                this.solutionListener.Dispose();
            }

            // Connection permission is released first, then the communication server process is
            // stopped, and then the manager itself is disposed.
            CCWControllerConnectionManager.Instance.ReleaseConnPermission();
            CCWControllerConnectionManager.Instance.StopCommServerProcess();
            CCWControllerConnectionManager.Instance.Dispose();
            if (this.services != null)
            {
                this.services.Dispose();
            }
        }

        private void HandleProjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Add, only the first Micro800 project among the new items is handled. Any further
            // projects in the same notification are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                IAcfProject addedProject = Utility.FirstMicro800ProjectOrNull(e.NewItems);
                if (addedProject != null)
                {
                    // The CIPObjectsRefreshed handler is removed before device info is
                    // reinitialized and added back afterwards. Because the handler is static, this
                    // leaves at most one subscription from this path.
                    CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCipObjectsRefreshed;

                    // InitializeDeviceInfo may return early on an unknown product or a missing
                    // template. The event wiring below still runs in that case.
                    this.InitializeDeviceInfo();
                    CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed += HandleCipObjectsRefreshed;

                    // Controller, build and debugging events are bound to the added project's CAM
                    // project.
                    this.RegisterProjectEventHandlers(addedProject.CamProject);

                    // CCW-11317: check if rmd configured in project
                    RmdFacade.UpdateRmdModeButtonStatus(CCWSingleton.Instance.GetDeviceInfo());

                    // The as-cast passes null to Register if the CAM project is not an
                    // IVariableConsumer.
                    RunModeDownload.VariableMarker.VarRefMonitor.Instance.Register(addedProject.CamProject as RunModeDownload.VariableMarker.IVariableConsumer);
                    RmdFacade.InitializeVariableReferenceCount();

                    // The device window is shown once a Micro800 project is in the solution.
                    Utility.ShowMicro800DeviceWindow();

                    this.ResetIdleLoop();
                }
            }
            else if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                // Only Remove is handled in this branch. Replace and Move notifications, like
                // Reset, do nothing.
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    IAcfProject removedProject = Utility.FirstMicro800ProjectOrNull(e.OldItems);
                    if (removedProject != null)
                    {
                        // false means an existing device window is looked up but not created. It
                        // is closed without saving.
                        IVsWindowFrame deviceWindow = Utility.GetToolWindow<DeviceWindow>(this, false);
                        if (deviceWindow != null)
                        {
                            deviceWindow.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
                        }

                        // The refresh handler is removed before device info is torn down, so
                        // refreshes no longer reach the wiring updates.
                        CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCipObjectsRefreshed;

                        // The controller goes offline only if it is online, and this happens
                        // before device info is uninitialized.
                        if (ConnectedController.Instance.IsOnline)
                        {
                            ConnectedController.Instance.GoOffline();
                        }

                        CCWSingleton.Instance.GetDeviceInfo().Uninitialize();
                        // Clearing the flag means a later SolutionUninitializeAfterClose does not
                        // go offline or uninitialize a second time.
                        this.deviceInfoIsInitialized = false;

                        this.UnregisterProjectEventHandlers(removedProject.CamProject);

                        // The RMD mode button is reset according to edition, because no project
                        // configuration is loaded any more.
                        RmdFacade.UpdateRmdModeButtonByEdition();

                        this.ResetIdleLoop();

                        // CCW-12526 - only used for invalid case - reenter edit mode when project was unloaded
                        RmdFacade.GetExecutableTask(TaskTypes.InvalidCaseTask).Execute();
                    }
                }
            }
        }

        private void HandlePostCrcCheck(object sender, EventArgs e)
        {
        }

        private void HandleConnectionCompleted(object sender, ConnectedController.ConnectionCompletedEventArgs e)
        {
            // Only connections started by ToggleOnline are examined. Connections from other user
            // actions end here.
            if (e.CurrentAction == UserAction.ToggleOnline)
            {
                bool isVersionMatched;
                IList<ICIPConfigObject> cipMismatches, cipProjectBinariesForDownload;
                // Both values are computed before the condition below, so the device is queried
                // for Ethernet settings and RMC state even when an earlier check then fails.
                bool ethernetInfoChanged = this.IsEthernetSettingChanged();
                var pendingChangesType = this.HaveRmcPendingChanges();
                // Debugging starts directly only when all of these hold: no uncommitted changes,
                // RMC matched, project not dirty, compilation current, no build errors, no
                // download in progress, revision match and content match. Because of
                // short-circuiting, IsContentMatchWithController is called only when every other
                // check passed. That is why isVersionMatched is read only inside this branch.
                // HasBuildErrors can show message boxes.
                if (!ConnectedController.Instance.HasUncommittedChanges() && pendingChangesType == RmcPendingChangesType.Matched
                    && !ConnectedController.Instance.IsProjectDirty
                    && ConnectedController.Instance.IsCompilationUpToDate
                    && !this.HasBuildErrors()
                    && !ConnectedController.Instance.IsInDownload
                    && ConnectedController.Instance.IsRevisionMatchWithController()
                    && ConnectedController.Instance.IsContentMatchWithController(out isVersionMatched, out cipMismatches, out cipProjectBinariesForDownload)) 
                {
                    // On a version mismatch, the user chooses OK to keep debugging or Cancel to go
                    // offline. If the versions match, no box is shown.
                    if (!isVersionMatched
                        && UI.Framework.CCWMessageBox.Show(
                            ControllerStatusRes.VersionMismatchWithController,
                            ControllerStatusRes.VersionMismatchWithControllerCaption,
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        ConnectedController.Instance.GoOffline();
                        return;
                    }

                    // If the device's Ethernet link or TCP/IP object differs, the feature
                    // selection switches to the Ethernet entry before debugging starts.
                    if (ethernetInfoChanged)
                    {
                        // Update the switch with 'Ethernet' type
                        SelectionPresenter.Instance.ChangeValue(SelectionPresenter.Instance.FeatureSelectionProp, "Ethernet", null);
                    }

                    // StartDebugging is subscribed to ExecuteDebug in
                    // RegisterProjectEventHandlers. Passing true makes it disconnect if debugging
                    // fails to start.
                    ConnectedController.Instance.StartDebugging(true);
                }
                else
                {
                    // The options dialog appears only if the controller is still online and
                    // connected. Otherwise, the mismatch gets no prompt.
                    if (ConnectedController.Instance.IsOnline && ConnectedController.Instance.IsConnected())
                    {
                        this.ShowDownloadUploadOptionsDialog(pendingChangesType);
                    }
                }
            }
        }

        private bool IsEthernetSettingChanged()
        {
            // Controllers without Ethernet support report no change and are never queried.
            if (!SuperTDB.Instance.IsEthernetSupported)
            {
                return false;
            }

            try
            {
                // If the link object already differs, the TCP/IP object is not uploaded. Any
                // exception is logged and treated as no change.
                return this.IsEthernetLinkObjectChanged() || IsTcpipObjectChanged();
            }
            catch (Exception ex)
            {
                Logger.Error("Fail to get Ethernet setting: " + ex);
            }

            return false;
        }

        private void InitializeDeviceInfo()
        {
            // Without a product ID, nothing is initialized and deviceInfoIsInitialized stays
            // false.
            CIPProductID id = Micro800Utility.GetProductID(null);
            if (id != null)
            {
                var device = Micro800Utility.GetMicro800Device();

                var deviceInfo = CCWSingleton.Instance.GetDeviceInfo();

                // An invalid product key or a missing default template logs an error and returns
                // before the flag is set. In that case, closing or removing the project does not
                // try to go offline or uninitialize.
                if (!SuperTDB.Instance.ValidateProductID(id.UniqueKey))
                {
                    Logger.Error("Product device key " + id.UniqueKey + " is invalid!");
                    return;
                }

                if (string.IsNullOrEmpty(SuperTDB.Instance.GetTemplateFile(id.UniqueKey, true)))
                {
                    Logger.Error("Default project template file cannot be found for " + id.UniqueKey);
                    return;
                }

                // The flag is set right after Initialize, before the persistence file is read, so
                // a failed read still leaves device info to be uninitialized later.
                deviceInfo.Initialize(id, device.Name, Utility.PersistenceFileName);
                this.deviceInfoIsInitialized = true;
                
                Logger.InfoFormat("DeviceInfo Initialized: {0} {1} {2}", id.Name, device.Name, Utility.PersistenceFileName);

                // Note that this throws ArgumentNullException when the CAM project is not a
                // Micro800CamLibrary, and it does so after the flag is already set.
                var accessor = Micro800Utility.GetMicro800CamProject() as Micro800CamLibrary.Micro800CamLibrary;
                if (accessor == null)
                {
                    throw new ArgumentNullException();
                }

                // Validity is reset to true and the error cleared first. Each catch below then
                // marks the file invalid.
                accessor.ProjectFileValid = true;
                accessor.TypeVersionException = null;

                try
                {
                    // A missing persistence file is created from the current device info, so the
                    // Read that follows always has a file to load.
                    if (!new FileInfo(Utility.PersistenceFileName).Exists)
                    {
                        deviceInfo.Write();
                    }

                    // The static error is cleared before reading, so it reflects only this
                    // attempt.
                    TypeVersionException = null;
                    deviceInfo.Read();
                }
                catch (CCWTypeVersionException e)
                {
                    // The exception is stored both in the static property and on the CAM project.
                    // The message depends on e.Guid: the manifest format for GUID_Manifest, and
                    // the config-object format for anything else, with e.Version filled in.
                    TypeVersionException = e;
                    accessor.TypeVersionException = e;
                    Logger.Error(e);
                    string validateMessageFormat = e.Guid == CCWTypeVersionException.GUID_Manifest
                        ? GeneralUtilitesRes.GeneralUtilitiesTypeVersionExceptionManifest
                        : GeneralUtilitesRes.GeneralUtilitiesTypeVersionExceptionConfigObj;

                    string validateMessage = string.Format(validateMessageFormat, e.Version);
                    accessor.ProjectFileValid = false;
                    accessor.ValidateProjectMessage = validateMessage;
                }
                catch (FileFormatException ex)
                {
                    // A format error and an I/O error each set their own message. The final
                    // catch-all marks the file invalid but leaves ValidateProjectMessage
                    // unchanged.
                    Logger.Error(ex);
                    accessor.ProjectFileValid = false;
                    accessor.ValidateProjectMessage = GeneralUtilitesRes.GeneralUtilitiesInvalidFileFormatException;
                }
                catch (IOException ex)
                {
                    Logger.Error(ex);
                    accessor.ProjectFileValid = false;
                    accessor.ValidateProjectMessage = GeneralUtilitesRes.GeneralUtilitiesFileAccessException;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    accessor.ProjectFileValid = false;
                }
            }
        }

        // Both accessors go through Interlocked, so a reader sees either the old or the new
        // exception reference, never a partial state.
        public static System.Exception TypeVersionException
        {
            get 
            {
                Exception originalException = null;
                // Exchange copies the static's value into the local and returns the local's old
                // null. The static field itself is not changed by this read.
                Interlocked.Exchange(ref originalException, CcwVsxPackage.typeVersionException);
                return originalException;
            }

            set 
            { 
                Interlocked.Exchange<System.Exception>(ref CcwVsxPackage.typeVersionException, value);
            }
        }
        
        private bool IsEthernetLinkObjectChanged()
        {
            // A new object is filled by an ad hoc upload from the controller. It is then compared
            // with the project's copy, found by GUID with instance argument ushort.MaxValue.
            var deviceValue = new EthernetLinkObject();
            DeviceInfo.AdHocUploadCIPObject(deviceValue);

            bool result;
            string changedEthernetInfo;
            EthernetLinkObject ccwValue = DeviceInfo.Instance.FindObject(
                SuperTDBConstants.GUID_EthernetLink,
                ushort.MaxValue) as EthernetLinkObject;
            // Only the returned flag is used. The out result and the changed-settings text are
            // discarded.
            return DeviceInfo.GetEthernetSettingsChange(deviceValue, ccwValue, out result, out changedEthernetInfo);
        }

        private static bool IsTcpipObjectChanged()
        {
            // Same comparison as the link check, but for the TCP/IP object.
            var deviceValue = new TCPIPObject();
            DeviceInfo.AdHocUploadCIPObject(deviceValue);

            bool result;
            string changedEthernetInfo;
            TCPIPObject ccwValue = DeviceInfo.Instance.FindObject(
                SuperTDBConstants.GUID_TCPIP,
                ushort.MaxValue) as TCPIPObject;
            return DeviceInfo.GetEthernetSettingsChange(deviceValue, ccwValue, out result, out changedEthernetInfo);
        }

        //------------------Check pending changes

        private RmcPendingChangesType HaveRmcPendingChanges()
        {
            // When RMC is unsupported or unavailable, the result is Matched, so this check never
            // blocks starting debugging directly.
            var querier = RmdFacade.GetRmdStatusQuerier();
            if (!querier.IsRmcSupported() || !querier.IsRmcAvailable())
            {
                return RmcPendingChangesType.Matched;
            }

            var ctrl = ConnectedController.Instance;
            var previousCompiledImageInfo = Micro800Utility.GetPreviousCompiledImageInfo();
            var currentCompiledImageInfo = Micro800Utility.GetCompiledImageInfo();
            var runningImageInfo = ctrl.RunningImageInfo;

            // The result comes from comparing the previous compiled image, the current compiled
            // image and the image running on the controller.
            return RmdFacade.HaveRmcPendingChanges(ctrl, previousCompiledImageInfo, currentCompiledImageInfo, runningImageInfo);
        }

        /// <summary>
        /// Gets a dictionary of CipObject conf to user friendly display name.
        /// CIP Objects defined in SuperTDB.xml
        /// </summary>
        /// <returns>Returns a dictionary of CipObject conf type to display name.</returns>
        private Dictionary<Guid, string> GetCipGuidToDisplayNameMap()
        {
            // Dictionary.Add throws on a duplicate key, so each GUID below must be distinct. The
            // two HSC GUIDs map to the same display text.
            Dictionary<Guid, string> cipTypeToDisplayName = new Dictionary<Guid, string>();

            // CCW-12106. Check if the controller supports Run/Powerup Mode switch by checking presence of
            // StatusFile object. StatusFile is only supported in ?20, ?30, ?50 and ?70.
            if (SuperTDB.Instance.IsMicro820)
            {
                cipTypeToDisplayName.Add(SuperTDBConstants.GUID_StatusFile, PresentationAndUIRes.ChangedPowerupBehavior820);
            }
            else if (SuperTDB.Instance.IsMicro830 || SuperTDB.Instance.IsMicro850 || SuperTDB.Instance.IsMicro870)
            {
                cipTypeToDisplayName.Add(SuperTDBConstants.GUID_StatusFile, PresentationAndUIRes.ChangedPowerupBehavior850);
            }

            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_Identify, PresentationAndUIRes.ChangedControllerNameDescription);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_IOConfig, PresentationAndUIRes.ChangedIOConfig);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_UPConfig, PresentationAndUIRes.ChangedPluginExpansion);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_TrimPot, PresentationAndUIRes.ChangedTrimpot);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_CIPFBMotion, PresentationAndUIRes.ChangedFeedbackMotion);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_MotionHSCApplicationCIP, PresentationAndUIRes.ChangedHSC);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_HSCInstructionCIP, PresentationAndUIRes.ChangedHSC);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_DataProtectionConfig, PresentationAndUIRes.ChangedDataProtection);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_ExpansionIOConfig, PresentationAndUIRes.ChangedExpansionIO);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_CIPMotion, PresentationAndUIRes.ChangedCipMotion);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_RecipeConfig, PresentationAndUIRes.ChangedRecipe);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_DatalogConfig, PresentationAndUIRes.ChangedDatalog);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_MODBUSMAP, PresentationAndUIRes.ChangedModbusMapping);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_RTCFile, PresentationAndUIRes.ChangedRealTimeClock);
            cipTypeToDisplayName.Add(SuperTDBConstants.GUID_MiscellaneousConfig2, PresentationAndUIRes.ChangedModbusTCPENIPFaultLog);
            return cipTypeToDisplayName;
        }

        private string ComposeChangedContentMessage()
        {
            // If the revisions differ, no content message is built and the dialog shows none.
            if (!ConnectedController.Instance.IsRevisionMatchWithController())
            {
                return string.Empty;
            }

            var cipTypeToDisplayNameMap = this.GetCipGuidToDisplayNameMap();
            StringBuilder changes = new StringBuilder();

            bool isCrcMatched;
            // Two separate results come back. If the return value is false, the logic or memory
            // text goes first in the list. If either value is true, the early exit below becomes
            // possible.
            bool isCrcMatch = ConnectedController.Instance.IsCrcMatchWithController(out isCrcMatched);
            if (!isCrcMatch)
            {
                changes.Append(PresentationAndUIRes.ChangedLogicOrMemoryConfiguration);
            }

            IList<ICIPConfigObject> cipMismatches, cipProjectBinariesForDownload;
            // configMismatch is true when the configuration does NOT match, which is when the
            // mismatch list below is filled.
            bool configMismatch = !ConnectedController.Instance.IsConfigMatchWithController(out cipMismatches, out cipProjectBinariesForDownload);
            // The helper is started after the configuration comparison. Its Result is logged below
            // as microseconds and added to the controller's timeout counter.
            const long liberalTimeout = 5000000L;
            CipTimeoutRetyHelper timeoutHelper = CipTimeoutRetyHelper.CreateAndStart(liberalTimeout);

            // When the CRC matches and no project binaries are pending download, the timeout alert
            // is abandoned and the message is empty, even if configuration mismatches were found.
            if (isCrcMatched || isCrcMatch)
            {
                if (cipProjectBinariesForDownload == null || cipProjectBinariesForDownload.Count == 0)
                {
                    ConnectedController.Instance.AbandonDisplayTimeoutAlert();
                    Logger.Info("cipProjectBinariesForDownload count == 0, no delay for CCW-20265");
                    return string.Empty;
                }      
            }
            
            ConnectedController.Instance.TimeOutCounterIncrement(timeoutHelper.Result);
            Logger.Info(string.Format("Connect on: time cost cipProjectBinariesForDownload: {0} microseconds", timeoutHelper.Result));

            // appended begins true, so the first mismatch gets no separator unless the CRC text is
            // already present. For example, a CRC mismatch followed by A and B gives "logic text,
            // A, B", while a CRC match gives "A, B".
            bool appended = true;
            if (configMismatch)
            {
                foreach (var item in cipMismatches)
                {
                    if (!appended || !isCrcMatch)
                    {
                        changes.Append(", ");
                    }

                    appended = false;

                    Guid guid = item.GetGuid();
                    // A known GUID appends its friendly name. An unknown one appends the CLR type
                    // name of the config object.
                    if (cipTypeToDisplayNameMap.ContainsKey(guid))
                    {
                        changes.Append(cipTypeToDisplayNameMap[guid]);
                    }
                    else
                    {
                        changes.Append(item.GetType());
                    }
                }
            }

            // Nothing changed means an empty string, so the dialog shows no extended message.
            if (changes.Length == 0)
            {
                return string.Empty;
            }

            // The list of changes is inserted into the caption format string as its first
            // argument.
            return string.Format(PresentationAndUIRes.ConfigurationDifferentCaption, changes);
        }

        /// <summary>
        /// Show dialog for user to select permitted actions and/or views.
        /// </summary>
        /// <param name="pendingChangesType"></param>
        private void ShowDownloadUploadOptionsDialog(RmcPendingChangesType pendingChangesType)
        {
            var dlg = new CustomControls.CommandLinkDialog();
            var items = new List<CustomControls.CommandLinkItem>();

            // Three cases, checked in order: untested RMC changes on a device with the RMD
            // feature, then uncommitted changes on such a device, and otherwise a plain
            // project/controller content mismatch.
            if (pendingChangesType == RmcPendingChangesType.Unmatched && RmdFacade.IsRmdFeatureExistingInDevice(DeviceInfo.Instance))
            {
                dlg.Title = PresentationAndUIRes.ConnectToDeviceActionTitle;
                dlg.Message = PresentationAndUIRes.RmcUntestedChangesMessage;

                // Entering RMC is offered only in the developer edition. Otherwise, only download
                // and upload appear.
                if (RmdFacade.IsDeveloperEdition())
                {
                    items.Add(new CustomControls.CommandLinkItem(CCWActionsIds.DebugWithCommand, PresentationAndUIRes.RmcActionNameEnterRmc));
                }
            }
            else if (ConnectedController.Instance.HasUncommittedChanges() && RmdFacade.IsRmdFeatureExistingInDevice(DeviceInfo.Instance))
            {
                dlg.Title = PresentationAndUIRes.ConnectToDeviceActionTitle;
                dlg.Message = PresentationAndUIRes.RmcUncommittedChangesMessage;
                dlg.ExtendedMessage = ControllerStatusRes.UploadActionDisallowedError4;

                // The Enter RMC item is offered for uncommitted changes only if the pending type
                // is Uncommitted and the edition is developer.
                if (RmdFacade.IsDeveloperEdition() && pendingChangesType == RmcPendingChangesType.Uncommitted)
                {
                    items.Add(new CustomControls.CommandLinkItem(CCWActionsIds.DebugWithCommand, PresentationAndUIRes.RmcActionNameEnterRmc));
                }
            }
            else 
            {
                dlg.Title = PresentationAndUIRes.DownloadUploadConfirmation;
                dlg.Message = PresentationAndUIRes.ControllerProjectContentMismatch;

                // When upload is unavailable because a download is running, that reason is shown.
                // Otherwise, the list of changed content is shown only for a clean, compiled
                // project without build errors.
                if (!ConnectionPresenter.Instance.UploadAction.IsAvailable && ConnectedController.Instance.IsInDownload)
                {
                    dlg.ExtendedMessage = ControllerStatusRes.UploadActionDisallowedError3;
                }
                else
                {
                    // add more clarification to user friendly 20151228 CCW-8521
                    {
                        if (!ConnectedController.Instance.IsProjectDirty
                            && ConnectedController.Instance.IsCompilationUpToDate
                            && !this.HasBuildErrors())
                        {
                            dlg.ExtendedMessage = this.ComposeChangedContentMessage();
                        }
                    }
                }
            }

            // Always show the Download button first
            items.Add(new CustomControls.CommandLinkItem(CCWActionsIds.ToggleOnlineCommand, PresentationAndUIRes.DownloadCurrentProject));
            
            // Always display upload item, disabled when not available, 20151006, CCW-9731
            items.Add(new CustomControls.CommandLinkItem(CCWActionsIds.UploadCommand, PresentationAndUIRes.UploadProjectOverwrite)
            {
                IsAvailable = ConnectionPresenter.Instance.UploadAction.IsAvailable 
                    && !ConnectedController.Instance.HasUncommittedChanges()
            });

            // Items appear in this order: Enter RMC if added, then Download, then Upload. Upload
            // is listed but disabled when its action is unavailable or changes are uncommitted.
            // The call blocks until the dialog closes.
            dlg.ShowDialogWindow(MainWindowWrapper.GetMainWindow(), items);

            var selectedItem = dlg.SelectedItem;
            // Closing the dialog without a choice takes the controller offline.
            if (selectedItem != null)
            {
                switch (selectedItem.CommandID)
                { 
                    // The ToggleOnline command ID stands for the Download item, so it runs
                    // DownloadAction rather than toggling the connection.
                    case CCWActionsIds.ToggleOnlineCommand:
                        ConnectionPresenter.Instance.DownloadAction.Execute();
                        break; 
                    case CCWActionsIds.UploadCommand:
                        ConnectionPresenter.Instance.UploadAction.Execute();
                        break; 
                    case CCWActionsIds.DebugWithCommand: 
                    {
                        // A new state manager is created for each choice, and EnterRmc is passed
                        // true.
                        RmcStateMgr mgr = new RmcStateMgr();
                        mgr.EnterRmc(true);
                        break;
                    }
                    default:
                        break;        
                }
            }
            else
            {
                ConnectedController.Instance.GoOffline();
            }
        }

        private void HandleBuildBegan(object sender, EventArgs e)
        {
            // The device window is brought up when a build starts.
            Utility.ShowMicro800DeviceWindow();
        }

        private static void DisconnectIfConnected()
        {
            // Disconnecting goes through ToggleOnlineAction, and only when that action is
            // available.
            if (ConnectionPresenter.Instance != null && ConnectedController.Instance.IsOnline)
            {
                ConnectionPresenter.Instance.ToggleOnlineAction.ExecuteIfAvailable();
            }
        }

        /// <summary>
        /// Gets if the Micro800 project has build errors
        /// </summary>
        /// <returns>A value that indicate the project has build errors.</returns>
        private bool HasBuildErrors()
        {
            // Short-circuiting means the error list is read only when the configuration is valid.
            // Validation itself can show message boxes.
            return !this.IsDeviceConfigValid() || ErrorListWindowUtility.GetBuildErrorNumber() > 0;
        }

        /// <summary>
        /// Check if the device configuration is valid.
        /// </summary>
        /// <returns>A value that indicate that device configuration is valid.</returns>
        private bool IsDeviceConfigValid()
        {
            // Passing IsShowingMessageBoxes true means a failed validation may show boxes to the
            // user.
            return CCWPostCompileTask.ValidateConfiguration(this, IsShowingMessageBoxes: true);
        }

        private static void HandleCipObjectsRefreshed(object sender, EventArgs e)
        {
            // The handler is static, so every -= and += in this class refers to the same delegate,
            // whichever instance makes the call.
            IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();
            if (deviceInfo == null)
            {
                return;
            }

            // Either lookup may return null. The result is passed unchanged to the wiring update
            // methods.
            var upDevice = deviceInfo.FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
            var expansionIODevice = deviceInfo.FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
            
            Micro800CamLibrary.UPIODevice.UpdateIOWiringForUP(upDevice);
            Micro800CamLibrary.ExpansionIODevice.UpdateIOWiringForExpansionIO(expansionIODevice);

            // The Modbus mapping is reinitialized only when the project has a Modbus server
            // object.
            MB_Server modbusServer = deviceInfo.FindObject<MB_Server>(SuperTDBConstants.GUID_MODBUSMAP);
            if (modbusServer != null)
            {
                modbusServer.InitializeMapping();
            }
        }

        public void ReleaseCipEvent()
        {
            // Removes the refresh subscription. Pair it with AddCipEvent.
            CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCipObjectsRefreshed;
        }

        public void AddCipEvent()
        {
            // The Modbus mapping is initialized at once, before subscribing, so it is current even
            // if no refresh event follows.
            MB_Server server = CCWSingleton.Instance.GetDeviceInfo().FindObject<MB_Server>(SuperTDBConstants.GUID_MODBUSMAP);
            if (server != null)
            {
                server.InitializeMapping();
            }
            // Unlike HandleProjectCollectionChanged, this does not remove the handler first, so
            // each call adds one more subscription.
            CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed += HandleCipObjectsRefreshed;
        }

        public void ExecuteDebug(bool disconnectIfFailed)
        {
            // isDebugging becomes true only if debugging is enabled and Utility.IsDebugging
            // confirms it after the start request.
            bool isDebugging = false;
            Utility.ShowMicro800DeviceWindow();

            // Start debugging if we are not offline from connection failure
            if (ConnectedController.Instance.EnableDebug)
            {
                // Access constraints on the local debug matrix are removed before debugging
                // starts.
                FeatureMatrixProxy.LocalFeatureMatrixForDebug.RemoveAccessConstraints();
                Utility.StartDebugging();
                isDebugging = Utility.IsDebugging();
            }

            // Activate output window
            if (isDebugging)
            {
                // The general output pane is activated only after a successful start.
                OutputWindowUtility.ActivateGeneralOutputPane();
            }

            // Disconnect if the debugging failed and flag is set
            if (!isDebugging && disconnectIfFailed)
            {
                // A failed start disconnects only when the caller asked for it.
                // HandleConnectionCompleted passes true.
                DisconnectIfConnected();
            }
        }

        /// <summary>
        /// Subscribe AcfTreeNodeSelection event occur in IControllerNode.cs
        /// </summary>
        /// <param name="isAdvise"></param>
        private void SubscribeAcfTreeNodeListener(bool isAdvise)
        {
            // Created on first use, so Dispose can unadvise even if Initialize never advised.
            if (this.treeNodeSelectionListener == null)
            {
                this.treeNodeSelectionListener = new AcfTreeNodeListener();
            }             

            if (isAdvise)
            {
                this.treeNodeSelectionListener.Advise();
            }
            else
            {
                this.treeNodeSelectionListener.Unadvise();
            }
        }

        private void OnBuildModeChanged(object sender, EventArgs e)
        {
            // Build-mode changes are ignored unless a Micro800 CAM project is loaded.
            if (Micro800Utility.GetMicro800CamProject() == null)
            {
                // Not for Micro800
                return;
            }

            // Events whose arguments are not BuildChangeArgs are ignored.
            BuildChangeArgs args = e as BuildChangeArgs;
            if (args == null)
            {
                return;
            }

            // The build menu is disabled while a build runs and re-enabled when it ends.
            FeatureMatrixProxy.RefreshBuildMenu(!args.IsBuilding);
        }
    }
}
