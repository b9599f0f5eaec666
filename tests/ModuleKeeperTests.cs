/*
 * Tests run the module keeper singleton against a device configuration built in the constructor.
 * It holds a UniversalPortConfig with a module on the first port and an empty second port, an
 * ExpansionIOConfig with one module, and an IOConfig holding the plug-in module's data accessor.
 * xUnit constructs the class and disposes it for each test, so each test gets its own three
 * objects in DeviceInfo's shared list. The tests check how the keeper codes slots into module IDs
 * and reads module identity and channel counts. They also check how it relays refresh,
 * configuration, CIP, online, build and project-close events to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using SELDALOR.DataAccessor;
using SELDALOR.IOFramework;
using SELDALOR.Micro800Controller;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The module keeper answers the I/O framework's slot and module questions from the device
    /// configuration and relays the configuration and controller events to it.
    /// </summary>
    [Collection("Package")]
    public class ModuleKeeperTests : IDisposable
    {
        /// <summary>
        /// Created per test instance and removed again in Dispose.
        /// </summary>
        private readonly UniversalPortConfig upConfig = new UniversalPortConfig();
        private readonly ExpansionIOConfig expansionConfig = new ExpansionIOConfig();
        private readonly IOConfig ioConfig = new IOConfig();

        /// <summary>
        /// The shared collection fixture, used here to open a controller project.
        /// </summary>
        private readonly PackageFixture fixture;

        public ModuleKeeperTests(PackageFixture fixture)
        {
            this.fixture = fixture;
            // Port 1 holds a plug-in module, port 2 is empty; expansion slot 2 holds a module.
            upConfig.Modules = new[]
            {
                new UPModuleConfig { ModuleID = 0x41, Slot = 0, UPModule = new UPIOModule { PhysicalID = 9, VendorID = 1, ProductType = 7, ProductCode = 31, ModuleRev = 2 } },
                new UPModuleConfig { Slot = 1 },
            };
            // Expansion slot 2 holds the module that the slot queries expect as ID 0x22, with 8
            // inputs and 4 outputs.
            var expansion = new IOObjectExpansion(2);
            expansion.ConfigElement = new ExpansionIOConfigElement { ModuleID = 0x22, VendorID = 1, ProductType = 10, ProductCode = 150, SeriesRev = 3, NumberOfInputChannels = 8, NumberOfOutputChannels = 4 };
            expansionConfig.ExpansionIOConfigs.Add(expansion);
            // The plug-in module's data accessor for port 1, with 2 inputs and 1 output.
            var up = new IOObjectUP(1);
            up.ConfigElement = new UPModuleConfigElement { ModuleID = 0x41, NumberOfInputChannels = 2, NumberOfOutputChannels = 1 };
            ioConfig.Modules.Add(up);

            // Inserted at the front of the list, ahead of any objects of these types already
            // present.
            DeviceInfo.Instance.Objects.Insert(0, upConfig);
            DeviceInfo.Instance.Objects.Insert(0, expansionConfig);
            DeviceInfo.Instance.Objects.Insert(0, ioConfig);
        }

        /// <summary>
        /// Runs after every test, so the next test's constructor starts from the list as it was
        /// before.
        /// </summary>
        public void Dispose()
        {
            DeviceInfo.Instance.Objects.Remove(upConfig);
            DeviceInfo.Instance.Objects.Remove(expansionConfig);
            DeviceInfo.Instance.Objects.Remove(ioConfig);
        }

        [Fact]
        public void KeeperRegistersItselfAndRelaysConfigurationAndControllerEvents()
        {
            CCWModuleKeeper keeper = CCWModuleKeeper.Instance;
            // The keeper is the registered service provider, and its module manager points back to
            // it.
            Assert.Same(keeper, CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_IOModuleKeeper));
            var manager = Assert.IsType<IOModuleManager>(keeper.IOModuleMgr);
            Assert.Same(keeper, manager.Keeper);

            // Every relayed event appends a tag, so the final assertion checks both which events
            // arrived and their order.
            var heard = new List<string>();
            EventHandler refreshed = (s, e) => heard.Add("refreshed");
            EventHandler changed = (s, e) => heard.Add("cip " + ((CIPObjectChangedEventArgs)e).ConfigObject.GetGuid());
            EventHandler<OnlineStateChangeEventArgs> online = (s, e) => heard.Add("online " + e.IsOnline);
            EventHandler<ModuleConfigurationChangedEventArgs> modules = (s, e) => heard.Add("modules " + e.ModuleType);
            keeper.ConfigDataRefreshed += refreshed;
            keeper.CIPObjectDataChanged += changed;
            keeper.OnlineStateChanged += online;
            manager.ConfigurationChanged += modules;
            // The shared dirty flag is saved here and restored in finally, so the edits below
            // leave it as it was for other tests.
            bool wasDirty = DeviceInfo.Instance.IsWorkingConfigDirty;
            try
            {
                // A refresh hooks the keeper to the configuration objects there now (no ports
                // yet, so the package's own refresh handler has no I/O to wire).
                upConfig.Modules = new UPModuleConfig[0];
                DeviceInfo.Instance.Read();
                // After the refresh, SetModule on the port configuration raises a UPM change and
                // AddModule on the expansion configuration raises a NEO change.
                upConfig.Modules = new UPModuleConfig[1];
                upConfig.SetModule(0, new UPModuleConfig { ModuleID = 0x41, Slot = 0 });
                expansionConfig.AddModule(new IOObjectExpansion(3));
                // Raises the CIP event carrying the port configuration, whose guid appears in the
                // tag.
                DeviceInfo.Instance.NotifyCIPObjectDataChanged(upConfig);
                // Setting the controller online and offline gives two online events, and the
                // keeper's IsOnline follows the controller.
                ConnectedController.Instance.IsOnline = true;
                Assert.True(keeper.IsOnline);
                ConnectedController.Instance.IsOnline = false;
            }
            finally
            {
                // Handlers are detached before the assertion, so the list can no longer grow.
                keeper.ConfigDataRefreshed -= refreshed;
                keeper.CIPObjectDataChanged -= changed;
                keeper.OnlineStateChanged -= online;
                manager.ConfigurationChanged -= modules;
                DeviceInfo.Instance.IsWorkingConfigDirty = wasDirty;
            }

            // The order is the refresh from Read, then the two module changes, the CIP change, and
            // online true then false.
            Assert.Equal(new[] { "refreshed", "modules UPM", "modules NEO", "cip " + upConfig.GetGuid(), "online True", "online False" }, heard);
        }

        [Fact]
        public void ConfigurationEditsBeforeTheFirstRefreshReachTheModuleManager()
        {
            // A keeper made while these configuration objects exist, with no refresh since; the
            // singleton stays the registered keeper.
            CCWModuleKeeper registered = CCWModuleKeeper.Instance;
            // The true argument lets Activator call the keeper's non-public parameterless
            // constructor.
            var keeper = (CCWModuleKeeper)Activator.CreateInstance(typeof(CCWModuleKeeper), true);
            // Constructing a keeper registers it, so the singleton is registered again as the
            // provider.
            CCWSingleton.Instance.AddServiceProvider(CCWSingleton.Provider_IOModuleKeeper, registered);
            var heard = new List<string>();
            ((IOModuleManager)keeper.IOModuleMgr).ConfigurationChanged += (s, e) => heard.Add("modules " + e.ModuleType);

            // These edits come before any refresh of the new keeper and must still reach its
            // manager, UPM first.
            upConfig.SetModule(0, new UPModuleConfig { ModuleID = 0x41, Slot = 0 });
            expansionConfig.AddModule(new IOObjectExpansion(3));

            Assert.Equal(new[] { "modules UPM", "modules NEO" }, heard);
        }

        [Fact]
        public void BuildOfAnOpenProjectAndProjectCloseReachTheKeepersSubscribers()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Boiler", out project);
            // BuildEvents is a transparent proxy, and its real proxy is the automation object that
            // can raise events by name.
            var buildEvents = (WorkbenchHost.AutomationObject)RemotingServices.GetRealProxy(FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.ApplicationObject.Events.BuildEvents);
            var heard = new List<string>();
            EventHandler build = (s, e) => heard.Add("build");
            EventHandler<ProjectEventArgs> closed = (s, e) => heard.Add("closed " + e.ProjectPath);
            EventHandler<BridgedObjectUpdatedEventArgs> bridge = (s, e) => heard.Add("bridge " + e.Key);
            CCWModuleKeeper.Instance.StartBuild += build;
            CCWModuleKeeper.Instance.ProjectClosed += closed;
            CCWBridgeManager.Instance.BridgedObjectUpdated += bridge;
            // The controller's Building flag is saved and restored in finally, because a build
            // raised below may change it on the shared singleton.
            bool wasBuilding = ConnectedController.Instance.Building;
            try
            {
                buildEvents.Raise("OnBuildBegin", EnvDTE.vsBuildScope.vsBuildScopeSolution, EnvDTE.vsBuildAction.vsBuildActionBuild);
                // Closing the project is also published through the bridge manager with the
                // project-closed key.
                CCWModuleKeeper.Instance.OnProjectClosed("Boiler");
            }
            finally
            {
                CCWModuleKeeper.Instance.StartBuild -= build;
                CCWModuleKeeper.Instance.ProjectClosed -= closed;
                CCWBridgeManager.Instance.BridgedObjectUpdated -= bridge;
                ConnectedController.Instance.Building = wasBuilding;
            }

            // The order is build begin, the keeper's close event with the project path, then the
            // bridge notification.
            Assert.Equal(new[] { "build", "closed Boiler", "bridge " + CCWBridgeManagerConstants.CCWProjectClosed }, heard);
        }

        [Fact]
        public void SlotQueriesReadThePortOrExpansionSlotInTheLowFiveBits()
        {
            CCWModuleKeeper keeper = CCWModuleKeeper.Instance;

            // Bit 6 is a plug-in port, bit 5 an expansion slot, neither is no slot at all.
            Assert.False(keeper.IsEmptySlot(0x41));
            // Worked example: 0x42 has bit 6 set and low bits 2, port 2, whose config has no
            // module. 0x22 has bit 5 set and low bits 2, the filled expansion slot. 0x01 has
            // neither bit set.
            Assert.True(keeper.IsEmptySlot(0x42));
            Assert.False(keeper.IsEmptySlot(0x22));
            Assert.True(keeper.IsEmptySlot(0x23));
            Assert.True(keeper.IsEmptySlot(0x01));

            ushort? upModuleID = null;
            ushort vendor = 0, type = 0, code = 0, revision = 0;
            IConfigDataAccessor accessor = null;
            // For a port module, upModuleID receives the PhysicalID 9; vendor, type, code and
            // revision come from the port's module entry.
            Assert.True(keeper.GetModuleInfoFromCCW(0x41, ref upModuleID, ref vendor, ref type, ref code, ref revision, ref accessor));
            Assert.Equal(new ushort[] { 9, 1, 7, 31, 2 }, new[] { upModuleID.Value, vendor, type, code, revision });
            // The accessor handed back is the IOConfig's plug-in object, not the port
            // configuration.
            Assert.Same(ioConfig.Modules[0], accessor);

            // For an expansion module, upModuleID is set back to null, and the revision comes from
            // SeriesRev.
            Assert.True(keeper.GetModuleInfoFromCCW(0x22, ref upModuleID, ref vendor, ref type, ref code, ref revision, ref accessor));
            Assert.Null(upModuleID);
            Assert.Equal(new ushort[] { 1, 10, 150, 3 }, new[] { vendor, type, code, revision });
            Assert.Same(expansionConfig.ExpansionIOConfigs[0], accessor);
            // An empty slot returns false.
            Assert.False(keeper.GetModuleInfoFromCCW(0x23, ref upModuleID, ref vendor, ref type, ref code, ref revision, ref accessor));

            byte inputs = 0, outputs = 0;
            // The inputs come from the plug-in element's 2 channels and the outputs from the
            // expansion element's 4.
            Assert.True(keeper.GetNumOfInputs(0x41, ref inputs));
            Assert.True(keeper.GetNumOfOutputs(0x22, ref outputs));
            Assert.Equal(2, inputs);
            Assert.Equal(4, outputs);
            Assert.False(keeper.GetNumOfInputs(0x42, ref inputs));

            // Without the I/O configuration the port's module has no data accessor to give.
            DeviceInfo.Instance.Objects.Remove(ioConfig);
            // The port still has a module, but without the IOConfig no accessor is found and the
            // call returns false.
            Assert.False(keeper.GetModuleInfoFromCCW(0x41, ref upModuleID, ref vendor, ref type, ref code, ref revision, ref accessor));
        }

        [Fact]
        public void ModuleIdsAndCountsFollowTheModuleKind()
        {
            CCWModuleKeeper keeper = CCWModuleKeeper.Instance;

            // Slots given to the keeper count from 0.
            Assert.Equal(0x41, keeper.GetModuleID(0, ModuleType.UPM));
            Assert.Equal(0x22, keeper.GetModuleID(1, ModuleType.NEO));
            Assert.Equal(0x25, keeper.GetModuleID(4, ModuleType.NEO));
            // An unknown module kind makes GetModuleID throw ArgumentException, while
            // GetModuleCount below throws InvalidOperationException.
            Assert.Throws<ArgumentException>(() => keeper.GetModuleID(0, (ModuleType)7));

            // Counts the expansion modules whose vendor, type, code and revision match, here only
            // the 0x22 module; code 151 matches none.
            Assert.Equal(1, keeper.GetModuleCount(null, 1, 10, 150, 3, ModuleType.NEO));
            Assert.Equal(0, keeper.GetModuleCount(null, 1, 10, 151, 3, ModuleType.NEO));
            // The port module still counts although revision 5 differs from its 2, so revision
            // does not decide the match for this kind.
            Assert.Equal(1, keeper.GetModuleCount(9, 1, 0, 0, 5, ModuleType.UPM));
            Assert.Throws<InvalidOperationException>(() => keeper.GetModuleCount(null, 1, 10, 150, 3, (ModuleType)7));
        }

        [Fact]
        public void PhysicalExpansionModuleIsReadFromTheOnlineControllerOnly()
        {
            // Two detected expansion entries, with module numbers 0x21 and 0x22, each paired with
            // an I/O object entry of expansion type.
            var detected = new ExpansionIOAutoConfig();
            detected.ExpansionIOAutoStructureElements.Add(new ExpansionIOAutoConfigurationStructureElement { ModuleNumber = 0x21, VendorID = 1, ProductType = 10, ProductCode = 40, SeriesRevision = 1 });
            detected.IOObjectAutoStructureElements.Add(new IOObjectAutoStructureElement { IOObjectType = (byte)IOObjectStructureElement.eIOType.eTypeExpansion });
            detected.ExpansionIOAutoStructureElements.Add(new ExpansionIOAutoConfigurationStructureElement { ModuleNumber = 0x22, VendorID = 1, ProductType = 10, ProductCode = 150, SeriesRevision = 3 });
            detected.IOObjectAutoStructureElements.Add(new IOObjectAutoStructureElement { IOObjectType = (byte)IOObjectStructureElement.eIOType.eTypeExpansion });
            ConnectedController.Instance.ControllerConfigObjects.Add(detected);
            ushort vendor, type, code, revision;
            try
            {
                // While the controller is offline, every output is 0.
                CCWModuleKeeper.Instance.GetPhysicalExpansionModuleInfo(1, out vendor, out type, out code, out revision);
                Assert.Equal(new ushort[] { 0, 0, 0, 0 }, new[] { vendor, type, code, revision });

                ConnectedController.Instance.IsOnline = true;
                // Online, slot 1 yields the entry with module number 0x22, the same ID that
                // GetModuleID gives for NEO slot 1.
                CCWModuleKeeper.Instance.GetPhysicalExpansionModuleInfo(1, out vendor, out type, out code, out revision);
            }
            finally
            {
                // The controller goes offline and the detected configuration is removed, so the
                // shared controller singleton is as before.
                ConnectedController.Instance.IsOnline = false;
                ConnectedController.Instance.ControllerConfigObjects.Remove(detected);
            }

            // Checked after the finally block; the values were read while the controller was
            // online.
            Assert.Equal(new ushort[] { 1, 10, 150, 3 }, new[] { vendor, type, code, revision });
        }
    }
}
