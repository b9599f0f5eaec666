/*
 * Builds an isolated controller configuration and resource, registers expansion and plug-in device
 * types on a local target, then creates, moves and removes expansion modules through the static
 * ExpansionIODevice methods and checks the devices, wirings and channel variable names left in the
 * resource. Micro800Utility is pointed at that resource, which is how those static methods find
 * it. xUnit creates a new instance per test, so the constructor and Dispose reset the shared slot
 * count and add or remove this instance's ExpansionIOConfig in DeviceInfo's object list. The last
 * test instead uses a project opened through the fixture and refreshes it with DeviceInfo.Read.
 */
using System;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using ISaGRAF.Acf.Control;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using SELDALOR.CCWShellUtilities;
using SELDALOR.IOFramework;
using SELDALOR.Micro800CamLibrary;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// Expansion I/O modules in the resource: each module is a complex device at slot + 201 with a
    /// simple device per direction; the project library names the channel variables from their
    /// wiring, and tells the status and control points of a known module from its data points.
    /// </summary>
    [Collection("Package")]
    public class ExpansionModuleTests : IDisposable
    {
        private readonly PackageFixture fixture;
        /// <summary>
        /// Resource that receives the devices and channel variables; the constructor creates it and
        /// sets it as Micro800Utility.Micro800Resource.
        /// </summary>
        private readonly Isa5Resource resource;
        /// <summary>
        /// Local target holding the device types this class adds.
        /// </summary>
        private readonly Isa5Target target = new Isa5Target { Name = "Micro800" };
        /// <summary>
        /// This instance's expansion configuration; the same object is inserted in the constructor
        /// and removed in Dispose.
        /// </summary>
        private readonly ExpansionIOConfig expansionConfig = new ExpansionIOConfig();

        public ExpansionModuleTests(PackageFixture fixture)
        {
            this.fixture = fixture;
            // Registers digital modules with DigitalBool channels and analog modules with
            // DigitalInt channels.
            AddTypes("digit", "IOEX_Digit", AcfStandardDataType.DigitalBool);
            AddTypes("analog", "IOEX_Analog", AcfStandardDataType.DigitalInt);

            // The resource belongs to a controller project, whose library names the channels.
            var device = new Isa5Configuration { Name = "Controller", Info = target, Parent = new Micro800CamLibrary.Micro800CamLibrary(fixture.Package) };
            resource = new Isa5Resource { Name = "Resource", Parent = device };
            device.Resources.Add(resource);
            // Static state pointed at this resource; the next test's constructor points it at a
            // new one.
            Micro800Utility.Micro800Device = device;
            Micro800Utility.Micro800Resource = resource;

            // The library asks the I/O framework about a module through the module keeper.
            Assert.NotNull(CCWModuleKeeper.Instance);
            // No configured slots until a test raises the count.
            ExpansionIOPresenter.Instance.NumSlotsProp.SetCurrValue(0);
            // Inserted at the front of DeviceInfo's object list.
            DeviceInfo.Instance.Objects.Insert(0, expansionConfig);
        }

        public void Dispose()
        {
            // Puts the shared slot count and DeviceInfo's object list back as the constructor
            // found them.
            ExpansionIOPresenter.Instance.NumSlotsProp.SetCurrValue(0);
            DeviceInfo.Instance.Objects.Remove(expansionConfig);
        }

        private void AddTypes(string prefix, string complexName, AcfStandardDataType dataType)
        {
            // Type names are built from prefix, e.g. digitIn_EX, digitOut_EX and IOEX_Digit for
            // the digital module.
            DeviceTypes.AddModule(target, prefix + "In_EX", prefix + "Out_EX", complexName, dataType, 16);
        }


        // CIP device types of modules: discrete I/O and analog I/O.
        private const int Discrete = 7;
        /// <summary>
        /// Device type 10 makes Create use the analog types, as
        /// UsedSlotIsRebuiltAndAnalogModuleIsNamedAnalog shows.
        /// </summary>
        private const int Analog = 10;

        /// <summary>
        /// Init fixes vendor 1, product code 150 and revision 3, the identity the known-module test
        /// registers, with the given device type and channel counts.
        /// </summary>
        private static ExpansionIOModule Module(int inputs, int outputs, int deviceType = Discrete)
        {
            var module = new ExpansionIOModule();
            module.Init(1, deviceType, 150, 3, inputs, outputs, 0, null);
            return module;
        }

        private string[] VariableNames()
        {
            // Sorted, so the asserts do not depend on the order of creation.
            return resource.Variables.Select(v => v.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ModuleInSlotBecomesDevicesAtSlotPlus201WithNamedChannels()
        {
            // Slot 2 gives device index 2 + 201 = 203 and the name suffix X3, one above the slot.
            ExpansionIODevice.Create(Module(2, 1), 2);

            IIsa5IODeviceInstance complex = ExpansionIODevice.FindComplexDevice(2);
            Assert.Equal(203, complex.Index);
            Assert.Equal("IOEX_Digit", complex.IODevice.Name);
            Assert.Equal(2, ExpansionIODevice.FindSimpleDevices(203).Count());
            var wirings = resource.ResourceIODevices.SelectMany(d => d.DirectVariables.Select(v => v.Name)).OrderBy(n => n);
            // Inputs wire as %IX203.1.n, the output as %QX203.0.0.
            Assert.Equal(new[] { "%IX203.1.0", "%IX203.1.1", "%QX203.0.0" }, wirings);
            Assert.Equal(new[] { "_IO_X3_DI_00", "_IO_X3_DI_01", "_IO_X3_DO_00" }, VariableNames());
        }

        [Fact]
        public void KnownModuleAddsItsStatusAndControlPointsNamedApart()
        {
            // Slot 1 of the expansion bus holds a module the I/O framework describes: inputs 0-3
            // with status points at 8-9, outputs 0-1 with a control point at 4.
            var element = new IOObjectExpansion(1);
            // The vendor, type, code and revision match Module's Init values and the layout
            // registered below, so the framework knows this module.
            element.ConfigElement = new ExpansionIOConfigElement { VendorID = 1, ProductType = Discrete, ProductCode = 150, SeriesRev = 3 };
            expansionConfig.ExpansionIOConfigs.Add(element);
            ((IOModuleManager)CCWModuleKeeper.Instance.IOModuleMgr).RegisterIOModule(null, 1, Discrete, 150, 3, new ModuleLayout());
            // One configured slot; the status query answers only for slots up to this count.
            ExpansionIOPresenter.Instance.NumSlotsProp.SetCurrValue(1);

            // Create's slot 0 is the bus slot 1 of the element above and names variables X1.
            ExpansionIODevice.Create(Module(4, 2), 0);

            // ST_00 and ST_01 come from the two status points at 8 and 9, CO_00 from the control
            // point at 4.
            Assert.Equal(new[]
            {
                "_IO_X1_CO_00", "_IO_X1_DI_00", "_IO_X1_DI_01", "_IO_X1_DI_02", "_IO_X1_DI_03",
                "_IO_X1_DO_00", "_IO_X1_DO_01", "_IO_X1_ST_00", "_IO_X1_ST_01",
            }, VariableNames());
            string name = null;
            int point = 0;
            // Input point 9 lies in the status range 8-9, so the name is ST and the point 9 - 8 =
            // 1.
            Assert.True(ExpansionIODevice.IsExpansionStatusOrControlVariable(1, 9, ref name, ref point, "I"));
            Assert.Equal("ST", name);
            Assert.Equal(1, point);
            // Point 3 lies within the inputs 0-3, so it is no status point.
            Assert.False(ExpansionIODevice.IsExpansionStatusOrControlVariable(1, 3, ref name, ref point, "I"));
            // With direction O, point 8 is not reported as status.
            Assert.False(ExpansionIODevice.IsExpansionStatusOrControlVariable(1, 8, ref name, ref point, "O"));
            // A slot beyond the configured count is not asked about.
            Assert.False(ExpansionIODevice.IsExpansionStatusOrControlVariable(2, 9, ref name, ref point, "I"));
        }

        [Fact]
        public void RemovingTheModuleTakesItsDevicesAndChannelVariablesAway()
        {
            ExpansionIODevice.Create(Module(2, 2), 0);
            ExpansionIODevice.Create(Module(1, 0), 1);

            // Slot 5 holds no module, so this second removal leaves the resource unchanged and
            // does not throw.
            ExpansionIODevice.RemoveComplexDevice(0);
            ExpansionIODevice.RemoveComplexDevice(5);

            Assert.Null(ExpansionIODevice.FindComplexDevice(0));
            // Returns null, not an empty sequence, once the slot's devices are gone.
            Assert.Null(ExpansionIODevice.FindSimpleDevices(201));
            Assert.DoesNotContain(resource.ResourceIODevices, d => d.Index == 201);
            // Only the slot 1 module's variable remains, named X2.
            Assert.Equal(new[] { "_IO_X2_DI_00" }, VariableNames());
            Assert.Equal(2, resource.ComplexInstanceLists.Count);
        }

        [Fact]
        public void UsedSlotIsRebuiltAndAnalogModuleIsNamedAnalog()
        {
            ExpansionIODevice.Create(Module(2, 2), 0);
            // Creating in an occupied slot replaces the module there rather than adding a second
            // one.
            ExpansionIODevice.Create(Module(1, 1, Analog), 0);

            IIsa5IODeviceInstance complex = Assert.Single(resource.ResourceIODevices, d => !d.IODevice.IsSimple);
            Assert.Equal("IOEX_Analog", complex.IODevice.Name);
            // Analog channels wire as words (W) instead of bits (X).
            Assert.Equal(new[] { "%IW201.1.0", "%QW201.0.0" }, resource.ResourceIODevices.SelectMany(d => d.DirectVariables.Select(v => v.Name)).OrderBy(n => n));
            Assert.Equal(new[] { "_IO_X1_AI_00", "_IO_X1_AO_00" }, VariableNames());
            // 200 lies below the 201 base, so it is refused with an exception.
            Assert.Throws<NotSupportedException>(() => ExpansionIODevice.FindSimpleDevices(200));
        }

        [Fact]
        public void RenamingMovesAModuleWithoutChannelsAndRefusesAnEmptySlot()
        {
            ExpansionIODevice.Create(Module(0, 0), 0);
            ExpansionIODevice.Create(Module(1, 0), 1);

            // A module without channels moves to its new slot.
            ExpansionIODevice.RenameIOVariables(Module(0, 0), 0, 3);
            Assert.Equal(204, ExpansionIODevice.FindComplexDevice(3).Index);
            Assert.Equal(2, ExpansionIODevice.FindSimpleDevices(204).Count());

            // Slot 6 holds no module, so renaming from it throws.
            Assert.Throws<NotSupportedException>(() => ExpansionIODevice.RenameIOVariables(Module(1, 0), 6, 7));
        }

        [Fact]
        public void CipRefreshWiresThePlugInAndExpansionModulesOfTheConfiguration()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject("Mixer", out project);
            // The project's controller offers this test's device types and names channels by
            // its library.
            var device = (Isa5Configuration)Micro800Utility.Micro800Device;
            // The opened project's device is given this class's target and the project library, so
            // the refresh uses the types added here.
            device.Info = target;
            device.Parent = library;
            var projectResource = (Isa5Resource)Micro800Utility.Micro800Resource;
            AddUPTypes();

            // Port 1 holds a digital plug-in module with one input; the second entry carries no
            // module.
            var ports = new UniversalPortConfig();
            ports.Modules = new[]
            {
                new UPModuleConfig { ModuleID = 0x41, UPModule = new UPIOModule { ProductType = 7, ProductCode = 31, NumInputChan = 1, Type = eUPIOAnalogDigital.Digital } },
                new UPModuleConfig(),
            };
            // Bus slot 1 holds an analog module with two inputs and no outputs.
            var element = new IOObjectExpansion(1);
            element.ConfigElement = new ExpansionIOConfigElement { VendorID = 1, ProductType = Analog, ProductCode = 99, NumberOfInputChannels = 2, NumberOfOutputChannels = 0 };
            expansionConfig.ExpansionIOConfigs.Add(element);
            ExpansionIOPresenter.Instance.NumSlotsProp.SetCurrValue(2);
            var modbus = new MB_Server();
            DeviceInfo.Instance.Objects.Insert(0, ports);
            // The Modbus server is inserted so the test can see the refresh initialize its
            // mapping.
            DeviceInfo.Instance.Objects.Insert(0, modbus);
            try
            {
                // The refresh wires the plug-in module as P1 and the expansion module as X1, with
                // two analog inputs.
                DeviceInfo.Instance.Read();

                Assert.Equal(new[] { "_IO_P1_DI_00", "_IO_X1_AI_00", "_IO_X1_AI_01" }, projectResource.Variables.Select(v => v.Name).OrderBy(n => n));
                Assert.True(modbus.IsMappingInitialized);

                // On the next refresh the unchanged plug-in module is kept; checking the expansion
                // module's names needs the project library, found through the shell (WPF).
                Record.Exception(() => DeviceInfo.Instance.Read());
                // Still three variables: the second refresh neither duplicated nor dropped any.
                Assert.Equal(3, projectResource.Variables.Count);
            }
            finally
            {
                // Only the objects added by this test are removed here; expansionConfig is removed
                // by Dispose.
                DeviceInfo.Instance.Objects.Remove(ports);
                DeviceInfo.Instance.Objects.Remove(modbus);
            }
        }

        private void AddUPTypes()
        {
            // Plug-in modules use Bool channels, while the expansion types use DigitalBool.
            DeviceTypes.AddModule(target, "digitIn_UP", "digitOut_UP", "IOUP_Digit", AcfStandardDataType.Bool, 16);
        }

        // The point layout the I/O framework gives for a module.
        private sealed class ModuleLayout : IIOModule
        {
            public int InputsOffset => 0;

            public int NumOfInputs => 4;

            public int OutputsOffset => 0;

            public int NumOfOutputs => 2;

            /// <summary>
            /// Status starts at 8, so with two status points, points 8 and 9 are status.
            /// </summary>
            public int StatusOffset => 8;

            public int NumOfStatus => 2;

            /// <summary>
            /// The one control point sits at 4, after the outputs 0-1.
            /// </summary>
            public int ControlOffset => 4;

            public int NumOfControls => 1;
        }
    }
}
