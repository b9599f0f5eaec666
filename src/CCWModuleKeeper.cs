/*
 * Connects the device model, the connected controller and the host's build and project calls to
 * the I/O module framework through one shared instance, created the first time the type is used.
 * The static constructor builds that instance. It creates the module manager, registers itself as
 * a service provider and subscribes to device-info, config-object and controller events, which it
 * re-raises as its own events with itself as sender. Module queries take a byte ID: bit 6 marks a
 * UP module, bit 5 an expansion module, and the low five bits hold a one-based slot. Config
 * objects are looked up fresh from DeviceInfo on every query, and expansion auto-config data is
 * uploaded from the controller only while online.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using EnvDTE;
using SELDALOR.DataAccessor;
using SELDALOR.IOFramework;
using SELDALOR.Logger;
using SELDALOR.Micro800Controller;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationServiceInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using ModuleType = SELDALOR.IOFramework.ModuleType;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// One instance serves the whole process. Every subscription made in the constructor holds a
    /// reference to it, so it is never detached from the device info or the controller.
    /// </summary>
    public class CCWModuleKeeper : IModuleKeeper
    {
        private CCWModuleKeeper() // Private - must access singleton via Instance property
        {
            // The manager is created before any event is hooked, so the config-changed handlers
            // below find it non-null from the first event. The manager receives this keeper as its
            // source of data and events.
            IOModuleMgr_ = IOModuleManagerCreator.CreateIOModuleManager(this);
            // Registering here, during construction, means service lookups for the keeper can
            // succeed as soon as the static constructor has finished.
            CCWSingleton.Instance.AddServiceProvider(CCWSingleton.Provider_IOModuleKeeper, this);
            IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();
            if (deviceInfo != null)
            {
                // Each handler is removed before it is added, so the same device info object never
                // holds two subscriptions to one handler.
                deviceInfo.ConfigurationRefreshed -= DeviceInfo_ConfigurationRefreshed;
                deviceInfo.ConfigurationRefreshed += DeviceInfo_ConfigurationRefreshed;
                deviceInfo.CIPObjectDataChanged -= DeviceInfo_CIPObjectDataChanged;
                deviceInfo.CIPObjectDataChanged += DeviceInfo_CIPObjectDataChanged;
                // The UPM and expansion config-changed handlers are hooked here and again on each
                // refresh, so an edit made before the first refresh still reaches the manager.
                this.InitializeConfigChangedEvents(deviceInfo);
                // On this first call the stored controller is still null, so the keeper only
                // attaches its two handlers and detaches nothing.
                AttachToConnectedController(ConnectedController.Instance);
            }
            else
            {
                // Because the constructor runs inside the static constructor, this exception
                // surfaces as a TypeInitializationException on first use of the type. The type
                // then stays unusable for the rest of the application domain.
                throw new InvalidOperationException("CCWModuleKeeper is initialized before DeviceInfo ready");
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so logger_ is already set when it logs.
        /// Instance is assigned only after the private constructor returns without throwing.
        /// </summary>
        static CCWModuleKeeper()
        {
            logger_.Info("CCWModuleKeeper created");
            Instance = new CCWModuleKeeper();
        }

        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection at type
        /// initialization.
        /// </summary>
        private static CCWLogger logger_ = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static CCWModuleKeeper Instance { get; private set; }

        /// <summary>
        /// The controller whose online and state events are being relayed. It is null until
        /// AttachToConnectedController has run, and IsOnline reports false while it is null.
        /// </summary>
        private ConnectedController controller;

        /// <summary>
        /// Bit 5 (0x20) marks an expansion module. For example, ID 0x25 has this bit set, and its
        /// low five bits give slot 5.
        /// </summary>
        private static bool IsExpType(byte moduleID)
        {
            return (moduleID & (1 << 5)) != 0;
        }

        /// <summary>
        /// Bit 6 (0x40) marks a UP module. For example, ID 0x43 has this bit set and refers to slot
        /// 3. The callers test this bit first, so an ID with both bits set is treated as a UP
        /// module.
        /// </summary>
        private static bool IsUPType(byte moduleID)
        {
            return (moduleID & (1 << 6)) != 0;
        }

        #region Get ModuleConfig object
        /// <summary>
        /// Finds the general I/O config object by its GUID. The UP data accessors and channel
        /// counts are read from this object.
        /// </summary>
        private IOConfig GetIOConfigObj()
        {
            return DeviceInfo.Instance.FindObject<IOConfig>(i => i.GetGuid() == SuperTDBConstants.GUID_IOConfig);
        }

        private UniversalPortConfig GetUPConfigObj()
        {
            return DeviceInfo.Instance.FindObject<UniversalPortConfig>(i => i.GetGuid() == SuperTDBConstants.GUID_UPConfig);
        }

        /// <summary>
        /// Initializes config changed events for NEO/UP+
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void InitializeConfigChangedEvents(IDeviceInfo deviceInfo)
        {
            // Runs at construction and on every configuration refresh. The config objects may be
            // replaced by a refresh, so the handlers are re-attached to whatever objects exist now.
            // Removing before adding keeps the same object from getting two subscriptions.
            if (deviceInfo != null)
            {
                // Both objects are found by GUID on every call rather than cached, because a
                // refresh may put new objects in place of the old ones.
                UniversalPortConfig upConfigObj = deviceInfo.FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
                ExpansionIOConfig expConfigObj = deviceInfo.FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
                if (upConfigObj != null)
                {
                    upConfigObj.ConfigurationChanged -= UniversalPortConfig_ConfigurationChanged;
                    upConfigObj.ConfigurationChanged += UniversalPortConfig_ConfigurationChanged;
                }
                else
                {
                    logger_.Info("CCWModuleKeeper.Ctor: Can't get UPAutoConfig object");
                }

                if (expConfigObj != null)
                {
                    expConfigObj.ConfigurationChanged -= ExpansionIOConfig_ConfigurationChanged;
                    expConfigObj.ConfigurationChanged += ExpansionIOConfig_ConfigurationChanged;
                }
                else
                {
                    logger_.Info("CCWModuleKeeper.Ctor: Can't get ExpansionIOConfig object");
                }
            }
        }

        /// <summary>
        /// Like the other getters, this returns whatever object DeviceInfo holds now, or null when
        /// none matches the GUID.
        /// </summary>
        private ExpansionIOConfig GetExpConfigObj()
        {
            return DeviceInfo.Instance.FindObject<ExpansionIOConfig>(i => i.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
        }
        #endregion Get ModuleConfig Object

        #region OnEvents
        /// <summary>
        /// Every raiser here copies the event's current delegate into a local before testing it. If
        /// a subscriber is removed between the null test and the call, the invocation still uses
        /// the copied list.
        /// </summary>
        private void OnIsOnlineChanged(OnlineStateChangeEventArgs e)
        {
            EventHandler<OnlineStateChangeEventArgs> handler = null;
            Interlocked.Exchange(ref handler, OnlineStateChanged);
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnControllerStateChanged(ControllerStateChangedEventArgs e)
        {
            EventHandler<ControllerStateChangedEventArgs> handler = null;
            Interlocked.Exchange(ref handler, ControllerStateChanged);
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The build scope and action are ignored, so the start of every build raises StartBuild.
        /// </summary>
        private void OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
        {
            OnStartBuild();
        }
        #endregion OnEvents

        #region Project events
        private BuildEvents buildEvents;

        /// <summary>
        /// Attaches the keeper to the build events of the solution, so that a build raises StartBuild.
        /// </summary>
        /// <param name="dte">The application object; nothing is attached without one.</param>
        public void InitializeProjEvents(EnvDTE80.DTE2 dte)
        {
            // Without an application object nothing is attached, and buildEvents keeps any value
            // it held before.
            if (dte != null)
            {
                // The events object is kept, so its subscription lives as long as the project.
                this.buildEvents = dte.Events.BuildEvents;
                this.buildEvents.OnBuildBegin -= OnBuildBegin;
                this.buildEvents.OnBuildBegin += OnBuildBegin;
            }
        }

        /// <summary>
        /// Detaches the keeper from the build events attached by InitializeProjEvents.
        /// </summary>
        /// <param name="dte">The application object.</param>
        public void UnInitializeProjEvents(EnvDTE80.DTE2 dte)
        {
            // This detaches only what InitializeProjEvents stored. A second call finds buildEvents
            // null and does nothing.
            if (this.buildEvents != null)
            {
                this.buildEvents.OnBuildBegin -= OnBuildBegin;
                this.buildEvents = null;
            }
        }
        #endregion Project events
        #region IModuleKeeper Members
        public IIOModuleManager IOModuleMgr { get { return IOModuleMgr_; } }

        /// <summary>
        /// Set once in the constructor and never reassigned, so the public property and the
        /// config-changed handlers always see the same manager.
        /// </summary>
        private IIOModuleManager IOModuleMgr_;

        public event EventHandler ConfigDataRefreshed;
        public event EventHandler CIPObjectDataChanged;
        public event EventHandler StartBuild;
        public event EventHandler<OnlineStateChangeEventArgs> OnlineStateChanged;
        public event EventHandler<ControllerStateChangedEventArgs> ControllerStateChanged;
        public event EventHandler<ProjectEventArgs> ProjectOpen;
        public event EventHandler<ProjectEventArgs> ProjectClosed;
        public event EventHandler<ProjectEventArgs> ProjectImproted;
        public event EventHandler<ProjectEventArgs> ProjectExported;
        public event EventHandler BeforeDownload;
        public event EventHandler AfterDownload;
        public event EventHandler BeforeUpload;
        public event EventHandler AfterUpload;

        /// <summary>
        /// Forwards the controller's online flag to OnlineStateChanged subscribers, wrapped in this
        /// framework's own event args type.
        /// </summary>
        private void ConnectedController_IsOnlineChanged(object sender, EventArgs e)
        {
            // The test requires exactly the type OnlineChange, so a subclass of it is logged as
            // invalid, just as a null argument is.
            if (e != null && e.GetType() == typeof(OnlineChange))
            {
                OnlineChange olc = e as OnlineChange;
                if (olc != null)
                {
                    OnlineStateChangeEventArgs args = new OnlineStateChangeEventArgs(olc.IsOnline);
                    this.OnIsOnlineChanged(args);
                }
            }
            else
            {
                logger_.ErrorFormat("CCWModuleKeeper.ConnectedController_IsOnlineChanged: invalid EventArgs");
            }
        }

        /// <summary>
        /// Any argument that implements IControllerStateChange is accepted. The new args object
        /// wraps it and does not copy its fields.
        /// </summary>
        private void ConnectedController_ControllerStateChanged(object sender, EventArgs e)
        {
            IControllerStateChange controllerStateChange = e as IControllerStateChange;
            if (controllerStateChange != null)
            {
                ControllerStateChangedEventArgs args = new ControllerStateChangedEventArgs(controllerStateChange);
                this.OnControllerStateChanged(args);
            }
            else
            {
                logger_.ErrorFormat("CCWModuleKeeper.ConnectedController_ControllerStateChanged: invalid EventArgs");
            }
        }

        /// <summary>
        /// A change in the UP configuration is passed to the manager tagged as ModuleType.UPM. The
        /// event args are not read.
        /// </summary>
        void UniversalPortConfig_ConfigurationChanged(object sender, UPMConfigChangedEventArgs e)
        {
            if (IOModuleMgr_ != null)
            {
                IOModuleMgr_.OnConfiguraionChanged(ModuleType.UPM);
            }
            else
            {
                logger_.ErrorFormat("CCWModuleKeeper UniversalPortConfig_ConfigurationChanged: null reference - this.IOModuleMgr_");
            }
        }

        /// <summary>
        /// A change in the expansion configuration is passed to the manager tagged as
        /// ModuleType.NEO. The event args are not read.
        /// </summary>
        void ExpansionIOConfig_ConfigurationChanged(object sender, NEOConfigChangedEventArgs e)
        {
            if (IOModuleMgr_ != null)
            {
                IOModuleMgr_.OnConfiguraionChanged(ModuleType.NEO);
            }
            else
            {
                logger_.ErrorFormat("CCWModuleKeeper.ExpansionIOConfig_ConfigurationChanged: null reference - this.IOModuleMgr_");
            }
        }

        /// <summary>
        /// The config-changed handlers are hooked to the current objects before ConfigDataRefreshed
        /// is raised. A subscriber that then edits those objects therefore already reaches the
        /// manager.
        /// </summary>
        private void DeviceInfo_ConfigurationRefreshed(object sender, EventArgs e)
        {
            IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();
            this.InitializeConfigChangedEvents(deviceInfo);

            // Subscribers receive the device info's own event args, but the keeper as sender.
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, ConfigDataRefreshed);
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Triggers ModuleKeeper's CIPObjectDataChanged event.
        /// </summary>
        private void DeviceInfo_CIPObjectDataChanged(object sender, CIPObjectChangedEventArgs e)
        {
            // A null argument is logged and not forwarded, so subscribers to CIPObjectDataChanged
            // never receive null args from this path.
            if (e != null)
            {
                EventHandler handler = null;
                Interlocked.Exchange(ref handler, CIPObjectDataChanged);
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                logger_.ErrorFormat("CCWModuleKeeper.DeviceInfo_CIPObjectDataChanged: invalid EventArgs");
            }
        }

        /// <summary>
        /// Moves the keeper's two controller subscriptions from the current controller to the given
        /// one. Passing null detaches from the current controller and leaves the keeper reporting
        /// offline.
        /// </summary>
        private void AttachToConnectedController(ConnectedController controller)
        {
            // When asked to attach to the controller it already holds, it returns early, which
            // would otherwise unsubscribe and resubscribe for no effect.
            if (this.controller != null && this.controller == controller)
            {
                // no detach/attach, do not update the events
                return;
            }

            if (this.controller != null)
            {
                this.controller.IsOnlineChanged -= this.ConnectedController_IsOnlineChanged;
                this.controller.ControllerStateChanged -= this.ConnectedController_ControllerStateChanged;
            }

            // The field is replaced only after the old controller has been detached, so the old
            // controller never keeps a handler that points at this keeper.
            this.controller = controller;

            if (this.controller != null)
            {
                this.controller.IsOnlineChanged += this.ConnectedController_IsOnlineChanged;
                this.controller.ControllerStateChanged += this.ConnectedController_ControllerStateChanged;
            }
        }

        /// <summary>
        /// Public, so the host can raise StartBuild directly as well as through the build-begin
        /// handler.
        /// </summary>
        public void OnStartBuild()
        {
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, StartBuild);
            if (handler != null)
            {
                // The download, upload and build events are all raised with null args, so
                // subscribers must not read the args.
                handler(this, null);
            }
        }

        /// <summary>
        /// Handler of project open event.
        /// </summary>
        /// <param name="projectPath"></param>
        public void OnProjectOpen(string projectPath)
        {
            EventHandler<ProjectEventArgs> handler = null;
            Interlocked.Exchange(ref handler, ProjectOpen);
            if (handler != null)
            {
                ProjectEventArgs args = new ProjectEventArgs(projectPath);
                handler(this, args);
            }
        }

        /// <summary>
        /// Handler of project close event.
        /// </summary>
        /// <param name="projectPath"></param>
        public void OnProjectClosed(string projectPath)
        {
            EventHandler<ProjectEventArgs> handler = null;
            Interlocked.Exchange(ref handler, ProjectClosed);
            if (handler != null)
            {
                ProjectEventArgs args = new ProjectEventArgs(projectPath);
                handler(this, args);
            }
            // The bridge manager is told that the project closed after the subscribers have run,
            // and whether or not any subscriber exists.
            CCWSingleton.Instance.GetCCWBridgeManager().Update(CCWBridgeManagerConstants.CCWProjectClosed);
        }

        /// <summary>
        /// Handler of project import event.
        /// </summary>
        /// <param name="projectPath"></param>
        public void OnProjectImported(string projectPath)
        {
            EventHandler<ProjectEventArgs> handler = null;
            Interlocked.Exchange(ref handler, ProjectImproted);
            if (handler != null)
            {
                ProjectEventArgs args = new ProjectEventArgs(projectPath);
                handler(this, args);
            }
        }

        /// <summary>
        /// Handler of project export event.
        /// </summary>
        /// <param name="projectPath"></param>
        public void OnProjectExported(string projectPath)
        {
            EventHandler<ProjectEventArgs> handler = null;
            Interlocked.Exchange(ref handler, ProjectExported);
            if (handler != null)
            {
                ProjectEventArgs args = new ProjectEventArgs(projectPath);
                handler(this, args);
            }
        }

        /// <summary>
        /// This and the three raisers after it share one pattern. Each raises its event with null
        /// args and does nothing when there are no subscribers.
        /// </summary>
        public void OnBeforeDownload()
        {
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, BeforeDownload);
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public void OnAfterDownload()
        {
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, AfterDownload);
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public void OnBeforeUpload()
        {
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, BeforeUpload);
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public void OnAfterUpload()
        {
            EventHandler handler = null;
            Interlocked.Exchange(ref handler, AfterUpload);
            if (handler != null)
            {
                handler(this, null);
            }
        }
        #endregion IModuleKeeper Members

        /// <summary>
        /// Checks if module ID references to empty slot or it is a UPM/NEO placeholder.
        /// </summary>
        /// <param name="moduleID">Module ID of interest</param>
        /// <returns>True if module ID references to empty slot.</returns>
        public bool IsEmptySlot(byte moduleID)
        {
            // The low five bits select the slot, so the slot number ranges from 0 to 31. For ID
            // 0x43, 0x43 & 0x1F = 3.
            const uint slotMask = 0x1FU;
            uint slotID = (uint)moduleID & slotMask;

            // For a UP ID, the one-based slot is turned into a zero-based index into Modules. Slot
            // 3 reads Modules[2].
            if (IsUPType(moduleID))
            {
                // Get physical module.
                UniversalPortConfig upConfig = this.GetUPConfigObj();
                // An entry counts as present only when its ModuleID is not 0xFFFF. A missing
                // config object or Modules list also makes the slot count as empty.
                if (upConfig != null && upConfig.Modules != null &&
                    upConfig.Modules[(int)slotID - 1].ModuleID != 0xFFFF)
                {
                    // Found module with matching ID.
                    return false;
                }
            }
            else if (IsExpType(moduleID))
            {
                // Expansion slots are looked up by the one-based slot number itself. The slot is
                // present only when FindModule returns an object.
                ExpansionIOConfig neoConfig = this.GetExpConfigObj();
                if (neoConfig != null && neoConfig.FindModule(slotID) != null)
                {
                    // Found module with matching ID.
                    return false;
                }
            }

            // Didn't find any module - slot is empty.
            return true;
        }

        /// <summary>
        /// Gets module info based on module ID.
        /// If module is not found, method returns false.
        /// </summary>
        /// <param name="moduleID">Module ID</param>
        /// <param name="upModuleID">UP Module ID (null if module is not UPM type)</param>
        /// <param name="vendorID">Vendor ID</param>
        /// <param name="prodType">Product Type</param>
        /// <param name="prodCode">Product Code</param>
        /// <param name="revision">Revision</param>
        /// <param name="dataAccessor">Module data accessor object</param>
        /// <returns>True when module is found, otherwise false</returns>
        public bool GetModuleInfoFromCCW(byte moduleID, ref ushort? upModuleID, ref ushort vendorID, ref ushort prodType, ref ushort prodCode, ref ushort revision, ref IConfigDataAccessor dataAccessor)
        {
            // An empty slot, or an ID with neither type bit set, ends the lookup here. None of the
            // ref outputs is changed in that case.
            if (IsEmptySlot(moduleID))
            {
                return false;
            }

            // The identity fields are filled first. When they are filled but no data accessor is
            // found, the method returns false with the identity outputs already changed.
            if (!this.GetModuleInfo(moduleID, ref upModuleID, ref vendorID, ref prodType, ref prodCode, ref revision))
            {
                return false;
            }

            // GetDataAccessor repeats the empty-slot check, so IsEmptySlot runs twice on this
            // path.
            return this.GetDataAccessor(moduleID, ref dataAccessor);
        }

        /// <summary>
        /// Reads the module's identity from the UP config (index slot minus 1) or from the
        /// expansion config (one-based slot), depending on the type bit.
        /// </summary>
        private bool GetModuleInfo(byte moduleID, ref ushort? upModuleId, ref ushort vendorId, ref ushort prodType, ref ushort prodCode, ref ushort revision)
        {
            // upModuleId is cleared on entry, so it stays null for any ID that is not a UP module.
            // Only the UP branch sets it.
            upModuleId = null;

            const uint slotMask = 0x1FU;
            uint slotID = (uint)moduleID & slotMask;

            if (IsUPType(moduleID))
            {
                UniversalPortConfig upConfigObj = this.GetUPConfigObj();
                if (upConfigObj != null && upConfigObj.Modules != null)
                {
                    // Every UP identity field is cast to ushort, so a value above 65535 would keep
                    // only its low 16 bits.
                    UPModuleConfig upModuleConfig = upConfigObj.Modules[(int)slotID - 1];
                    upModuleId = (ushort)upModuleConfig.UPModule.PhysicalID;
                    vendorId = (ushort)upModuleConfig.UPModule.VendorID;
                    prodType = (ushort)upModuleConfig.UPModule.ProductType;
                    prodCode = (ushort)upModuleConfig.UPModule.ProductCode;
                    revision = (ushort)upModuleConfig.UPModule.ModuleRev;
                }
                else
                {
                    return false;
                }
            }
            else if (IsExpType(moduleID))
            {
                // The expansion branch fills every output except upModuleId, and it takes the
                // revision from SeriesRev.
                ExpansionIOConfig neoConfigObj = this.GetExpConfigObj();
                if (neoConfigObj != null)
                {
                    var neoElement = neoConfigObj.FindModule(slotID) as IOObjectExpansion;
                    if (neoElement != null)
                    {
                        vendorId = neoElement.ConfigElement.VendorID;
                        prodType = neoElement.ConfigElement.ProductType;
                        prodCode = neoElement.ConfigElement.ProductCode;
                        revision = neoElement.ConfigElement.SeriesRev;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // When neither type bit is set, this is reached with only upModuleId changed. Public
            // callers exclude that case through IsEmptySlot.
            return true;
        }

        /// <summary>
        /// Gets data accessor object for this module.
        /// </summary>
        /// <param name="moduleID">Module ID of interest</param>
        /// <returns>Module data accessor</returns>
        public bool GetDataAccessor(byte moduleID, ref IConfigDataAccessor dataAccessor)
        {
            if (this.IsEmptySlot(moduleID))
            {
                return false;
            }

            // For example, ID 0x25 gives slot 5, and the expansion branch below looks up slot 5.
            const uint slotMask = 0x1FU;
            uint slotID = (uint)moduleID & slotMask;

            // A UP accessor comes from the general IOConfig object, indexed from zero by type. It
            // does not come from the UniversalPortConfig that IsEmptySlot checked.
            if (IsUPType(moduleID))
            {
                IOConfig ioConfigObj = this.GetIOConfigObj();
                if (ioConfigObj != null)
                {
                    // The object found is used as the accessor only when it is an IOObjectUP. Any
                    // other object leads to false.
                    var upObject = ioConfigObj.FindModule(IOObjectStructureElement.eIOType.eTypeUP, (int)slotID - 1) as IOObjectUP;
                    if (upObject != null)
                    {
                        dataAccessor = upObject;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (IsExpType(moduleID))
            {
                // The expansion accessor is the IOObjectExpansion element itself, found by its
                // one-based slot.
                ExpansionIOConfig neoConfigObj = this.GetExpConfigObj();
                if (neoConfigObj != null)
                {
                    var neoElement = neoConfigObj.FindModule(slotID) as IOObjectExpansion;
                    if (neoElement != null)
                    {
                        dataAccessor = neoElement;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Queries CCW API for module library version.
        /// </summary>
        /// <returns></returns>
        public Version GetCCWVersionInfo()
        {
            // Reports the version of the assembly that holds this type, read by reflection. No
            // external call is made.
            return GetType().Assembly.GetName().Version;
        }

        /// <summary>
        /// Returns controller online state.
        /// </summary>
        /// <returns>True if the controller is connected</returns>
        public bool IsOnline
        {
            get
            {
                // Online means a controller is attached and that controller reports online. With
                // no controller attached, this reads false.
                if (controller != null)
                {
                    return controller.IsOnline;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the maximum number of UPM modules supported.
        /// </summary>
        /// <returns>The maximum number of UPM modules supported.</returns>
        public int GetNumOfUPM()
        {
            // Returns the maximum count from the static device database, not the number of modules
            // configured now.
            return SuperTDB.Instance.NumUPM;
        }

        /// <summary>
        /// Returns the maximum number of Expansion I/O modules supported
        /// </summary>
        /// <returns>The maximum number of Expansion I/O modules supported.</returns>
        public int GetNumOfNEO()
        {
            return SuperTDB.Instance.NumNEO;
        }

        /// <summary>
        /// Returns the controller's firmware version.
        /// </summary>
        /// <returns></returns>
        public Version GetControllerFWOSVersion()
        {
            // The version of a live controller object is preferred. Only when there is none does
            // the static database revision give the answer.
            IMicro800Controller controller = DeviceInfo.Instance.Controller;
            if (controller != null)
            {
                return new Version(controller.FWOSRevision.MajorRev, controller.FWOSRevision.MinorRev);
            }
            // Only the major and minor parts are used, so build and revision of the returned
            // Version are undefined (-1).
            return new Version(SuperTDB.Instance.FWOSRevision.MajorRev, SuperTDB.Instance.FWOSRevision.MinorRev);
        }

        /// <summary>
        /// Returns the controller's catalog name which indicates the controller family.
        /// </summary>
        /// <returns></returns>
        public string GetControllerCatalogName()
        {
            // The name comes from the static device database, so it does not depend on a connected
            // controller.
            return SuperTDB.Instance.ProductID.Name;
        }

        /// <summary>
        /// Returns the number of inputs on the module.
        /// </summary>
        /// <param name="moduleID">Module ID of target module</param>
        /// <param name="numOfInputs">Number of inputs</param>
        /// <returns>True if successful. False if slot is empty.</returns>
        public bool GetNumOfInputs(byte moduleID, ref byte numOfInputs)
        {
            if (this.IsEmptySlot(moduleID))
            {
                return false;
            }

            // Unlike in IsEmptySlot, the UP count is read from the IOConfig element at index slot
            // minus 1. Either object may be missing while the other is present.
            if (IsUPType(moduleID))
            {
                IOConfig ioConfig = this.GetIOConfigObj();
                if (ioConfig != null)
                {
                    // moduleID & 0x1F is an int here, so for slot 3 the lookup index is 2.
                    IOObjectUP upObject = ioConfig.FindModule(IOObjectStructureElement.eIOType.eTypeUP, (moduleID & 0x1F) - 1) as IOObjectUP;
                    if (upObject != null && upObject.ConfigElement != null)
                    {
                        numOfInputs = upObject.ConfigElement.NumberOfInputChannels;
                        return true;
                    }
                }
            }
            else if (IsExpType(moduleID))
            {
                ExpansionIOConfig neo = this.GetExpConfigObj();
                if (neo != null)
                {
                    // The expansion lookup uses the one-based slot, the same as in IsEmptySlot and
                    // GetDataAccessor.
                    IOObjectExpansion expansion = neo.FindModule((uint)moduleID & 0x1F) as IOObjectExpansion;
                    if (expansion != null && expansion.ConfigElement != null)
                    {
                        numOfInputs = expansion.ConfigElement.NumberOfInputChannels;
                        return true;
                    }
                }
            }

            // Reached when a config object, module or config element is missing. numOfInputs is
            // then left unchanged.
            return false;
        }

        /// <summary>
        /// Returns the number outputs on the module.
        /// </summary>
        /// <param name="moduleID">Module ID of target module</param>
        /// <param name="numOfOutputs">Number of outputs</param>
        /// <returns>True if successful. False if slot is empty.</returns>
        public bool GetNumOfOutputs(byte moduleID, ref byte numOfOutputs)
        {
            if (this.IsEmptySlot(moduleID))
            {
                return false;
            }

            // Mirrors GetNumOfInputs but reads NumberOfOutputChannels. Every failure path leaves
            // numOfOutputs unchanged.
            if (IsUPType(moduleID))
            {
                IOConfig ioConfig = this.GetIOConfigObj();
                if (ioConfig != null)
                {
                    IOObjectUP upObject = ioConfig.FindModule(IOObjectStructureElement.eIOType.eTypeUP, (moduleID & 0x1F) - 1) as IOObjectUP;
                    if (upObject != null && upObject.ConfigElement != null)
                    {
                        numOfOutputs = upObject.ConfigElement.NumberOfOutputChannels;
                        return true;
                    }
                }
            }
            else if (IsExpType(moduleID))
            {
                ExpansionIOConfig neo = this.GetExpConfigObj();
                if (neo != null)
                {
                    IOObjectExpansion expansion = neo.FindModule((uint)moduleID & 0x1F) as IOObjectExpansion;
                    if (expansion != null && expansion.ConfigElement != null)
                    {
                        numOfOutputs = expansion.ConfigElement.NumberOfOutputChannels;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns module ID for given module slot.
        /// </summary>
        /// <param name="slot">Module's slot, starting from 0</param>
        /// <param name="moduleType">Type of module.</param>
        /// <returns></returns>
        public ushort GetModuleID(uint slot, ModuleType moduleType)
        {
            // The slot here is zero-based, unlike the slot bits inside a module ID.
            if (moduleType == ModuleType.UPM)
            {
                // UP IDs come from a static IOConfig method, so no config object has to exist.
                return IOConfig.GetModuleID(IOObjectStructureElement.eIOType.eTypeUP, slot);
            }
            else if (moduleType == ModuleType.NEO)
            {
#pragma warning disable 618
                ExpansionIOConfig expansionConfigObj = this.GetExpConfigObj();
                if (expansionConfigObj != null)
                {
                    // Expansion config entries use one-based slot IDs, so slot 0 is matched
                    // against ID 1.
                    var module = expansionConfigObj.ExpansionIOConfigs.FirstOrDefault(i => i.GetSlotID() == slot + 1);
                    if (module != null)
                    {
                        ExpansionIOConfigElement element = module.GetConfigElement() as ExpansionIOConfigElement;
                        if (element != null)
                        {
                            return element.ModuleID;
                        }
                    }
                }
                // Used when no config object exists, no entry matches the slot, or the entry's
                // element is not an ExpansionIOConfigElement. The ID is then computed from the
                // one-based slot alone.
                return ExpansionIOConfig.GetNEOModuleID(slot + 1);
#pragma warning restore 618
            }

            // Any module type other than UPM or NEO is rejected here with an ArgumentException.
            throw new ArgumentException("Invalid Module Type");
        }

        /// <summary>
        /// Method returns total count of modules available in library
        /// </summary>
        /// <param name="moduleType"></param>
        /// <returns></returns>
        public ushort GetModuleCount(ushort? upModuleID, ushort vendorID, ushort prodType, ushort prodCode, ushort revision, ModuleType moduleType)
        {
            // The NEO count is matched on vendor, product type, product code and revision. The UPM
            // count is matched on UP module ID, vendor and revision.
            switch (moduleType)
            {
                case ModuleType.NEO:
                    return GetExpModuleCount(vendorID, prodType, prodCode, revision);
                case ModuleType.UPM:
                    return GetUPMModuleCount(upModuleID, vendorID, revision);
            }

            // GetModuleCount signals an unknown type with InvalidOperationException, while
            // GetModuleID uses ArgumentException.
            throw new InvalidOperationException("Invalid module type.");
        }

        private ushort GetExpModuleCount(ushort vendorID, ushort prodType, ushort prodCode, ushort revision)
        {
            var expIOConfig = this.GetExpConfigObj();
            // The config object is used without a null test, so the count needs an expansion
            // config to be present.
            return expIOConfig.GetModuleCount(vendorID, prodType, prodCode, revision);
        }

        private ushort GetUPMModuleCount(ushort? upModuleID, ushort vendorID, ushort revision)
        {
            var upConfig = this.GetUniversalPortConfig();
            // The final argument is passed as false on every call from this class.
            return upConfig.GetModuleCount(upModuleID, vendorID, revision, false);
        }

        /// <summary>
        /// Return an object contains UPM configuration
        /// </summary>
        /// <returns>Object contains UPM configuration</returns>
        private UniversalPortConfig GetUniversalPortConfig()
        {
            return DeviceInfo.Instance.FindObject<UniversalPortConfig>(i => i.GetGuid() == SuperTDBConstants.GUID_UPConfig);
        }

        /// <summary>
        /// Returns the module information of expansion I/O physically present.
        /// </summary>
        /// <param name="slot">slot where physical module present. Valid range: 0 - MaxSupportedNeo - 1.</param>
        /// <param name="vendorID"></param>
        /// <param name="productType"></param>
        /// <param name="productCode"></param>
        /// <param name="revision"></param>
        public void GetPhysicalExpansionModuleInfo(ushort slot, out ushort vendorID, out ushort productType, out ushort productCode, out ushort revision)
        {
            // The outputs are zeroed first, so an offline controller, a failed upload or no
            // matching slot all leave the caller with zeros.
            vendorID = 0;
            productType = 0;
            productCode = 0;
            revision = 0;

            // This is a fresh upload and not the cached configuration, so each call makes a round
            // trip to the controller.
            ExpansionIOAutoConfig expansionIOAutoConfigObj = GetOnlineExpansionIOAutoConfigObject();
            if (expansionIOAutoConfigObj == null)
            {
                return;
            }

            // The value found here is the module ID for the zero-based slot, and it is compared
            // against each element's ModuleNumber.
            ushort slotID = GetModuleID(slot, ModuleType.NEO);

            // Index i addresses two parallel arrays: the I/O object type in one and the identity
            // fields in the other.
            for (int i = 0; i < expansionIOAutoConfigObj.NumberOfObjects; i++)
            {
                ExpansionIOAutoConfigurationStructureElement structureElement = expansionIOAutoConfigObj.ExpansionIOAutoStructureElements[i];

                // If slotID present.
                if ((expansionIOAutoConfigObj.IOObjectAutoStructureElements[i].IOObjectType != (byte)IOObjectStructureElement.eIOType.eTypeUnknown)
                    && (slotID == structureElement.ModuleNumber))
                {
                    // The controller's series revision is reported as the revision output.
                    vendorID = structureElement.VendorID;
                    productType = structureElement.ProductType;
                    productCode = structureElement.ProductCode;
                    revision = structureElement.SeriesRevision;
                    // Only the first present element with a matching module number is used. Later
                    // elements are not examined.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a freshly uploaded auto-config object, or null when the controller is offline or
        /// the upload reports failure.
        /// </summary>
        private ExpansionIOAutoConfig GetOnlineExpansionIOAutoConfigObject()
        {
            // A new, empty object is created on each call and is filled only by the upload.
            ExpansionIOAutoConfig expansionIOAutoConfigObj = new ExpansionIOAutoConfig();

            //Never rely on config data we have got earlier. Fetch fresh data from controller.
            if (this.IsOnline && DeviceInfo.AdHocUploadCIPObject(expansionIOAutoConfigObj))
            {
                // The && makes sure no upload is attempted while offline.
                return expansionIOAutoConfigObj;
            }

            return null;
        }
    }
}
