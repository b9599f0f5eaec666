/*
 * Drives the plug-in module wiring helpers against an in-memory resource. The constructor builds a
 * target with a digital and an analog module type, then publishes its configuration and resource
 * through Micro800Utility's static properties, which UPIODevice works on. Tests create, replace
 * and remove modules by slot, or pass a whole port configuration to UpdateIOWiringForUP. They then
 * read back the complex and simple device instances, their direct-variable wiring names and the
 * resource's channel variables. Shared statics a test changes, such as the HSC physical id list
 * and UDFB mode, are put back in finally blocks.
 */
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Micro800CamLibrary;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// Plug-in I/O modules in the resource: each module is a complex device at slot + 101 with a
    /// simple device per direction, whose channels are wired under that index.
    /// </summary>
    [Collection("Package")]
    public class PlugInModuleTests
    {
        private readonly Isa5Resource resource;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an empty resource
        /// and overwrites the static device and resource left by the one before.
        /// </summary>
        public PlugInModuleTests()
        {
            // The target's device types: a digital and an analog plug-in module, each with an
            // input and an output board.
            var target = new Isa5Target { Name = "Micro800" };
            DeviceTypes.AddModule(target, "digitIn_UP", "digitOut_UP", "IOUP_Digit", AcfStandardDataType.Bool, 8);
            DeviceTypes.AddModule(target, "analogIn_UP", "analogOut_UP", "IOUP_Analog", AcfStandardDataType.Word, 8);

            var device = new Isa5Configuration { Name = "Controller", Info = target };
            resource = new Isa5Resource { Name = "Resource", Parent = device };
            device.Resources.Add(resource);
            Micro800Utility.Micro800Device = device;
            Micro800Utility.Micro800Resource = resource;
        }


        /// <summary>
        /// ProductType 7 with ProductCode 31 is the pair these tests use as a known module, while
        /// the zero pair used elsewhere yields nothing. The type argument picks digital or analog
        /// channels.
        /// </summary>
        private static UPIOModule Module(int inputs, int outputs, eUPIOAnalogDigital type = eUPIOAnalogDigital.Digital)
        {
            return new UPIOModule { ProductType = 7, ProductCode = 31, NumInputChan = inputs, NumOutputChan = outputs, Type = type };
        }

        [Fact]
        public void ModuleInSlotBecomesDevicesAtSlotPlus101WithWiredChannels()
        {
            // Slot 1 maps to index 1 + 101 = 102. Two inputs and one output give two simple
            // devices, both under index 102.
            UPIODevice.Create(Module(2, 1), 1);

            IIsa5IODeviceInstance complex = UPIODevice.FindComplexDevice(1);
            Assert.NotNull(complex);
            Assert.Equal(102, complex.Index);
            var simples = resource.ResourceIODevices.Where(d => d.IODevice.IsSimple).ToList();
            Assert.Equal(2, simples.Count);
            Assert.All(simples, d => Assert.Equal(102, d.Index));

            var wirings = simples.SelectMany(d => d.DirectVariables.Select(v => v.Name)).OrderBy(n => n).ToList();
            // Sorted, the two inputs wire as %IX102.1.0 and %IX102.1.1 and the single output as
            // %QX102.0.0.
            Assert.Equal(new[] { "%IX102.1.0", "%IX102.1.1", "%QX102.0.0" }, wirings);
        }

        [Fact]
        public void RemovingTheModuleTakesItsDevicesAndChannelVariablesAway()
        {
            UPIODevice.Create(Module(2, 2), 0);
            UPIODevice.Create(Module(1, 0), 1);

            // Removing slot 0 (index 101) must leave slot 1 (index 102) in place and drop every
            // variable whose channel name holds 101.
            UPIODevice.RemoveComplexDevice(0);

            Assert.Null(UPIODevice.FindComplexDevice(0));
            Assert.NotNull(UPIODevice.FindComplexDevice(1));
            Assert.DoesNotContain(resource.ResourceIODevices, d => d.Index == 101);
            Assert.DoesNotContain(resource.Variables, v => v.Channel != null && v.Channel.Name.Contains("101."));
        }

        [Fact]
        public void UnknownModuleCreatesNothing()
        {
            // A product type and code of zero match no module type, so slot 2 gets no devices even
            // though the module claims four inputs.
            UPIODevice.Create(new UPIOModule { ProductType = 0, ProductCode = 0, NumInputChan = 4 }, 2);

            Assert.Null(UPIODevice.FindComplexDevice(2));
            Assert.Empty(resource.ResourceIODevices);
        }

        [Fact]
        public void ChannelVariablesAreNamedByThePortAndTheModuleKind()
        {
            // In a controller project the library names the channels from their wiring.
            ((Isa5Configuration)Micro800Utility.Micro800Device).Parent = new Micro800CamLibrary.Micro800CamLibrary(null);

            UPIODevice.Create(Module(2, 1), 0);
            // Slot 0 becomes port P1 with digital DI/DO names and slot 1 becomes port P2 with
            // analog AI/AO names. Analog wiring uses W where digital uses X.
            UPIODevice.Create(Module(1, 1, eUPIOAnalogDigital.Analog), 1);

            Assert.Equal("IOUP_Analog", UPIODevice.FindComplexDevice(1).IODevice.Name);
            Assert.Equal(2, UPIODevice.FindSimpleDevices(102).Count());
            // Index 103 (slot 2) holds no module and answers null. Index 100 lies below the first
            // slot's 101 and throws.
            Assert.Null(UPIODevice.FindSimpleDevices(103));
            Assert.Throws<System.NotSupportedException>(() => UPIODevice.FindSimpleDevices(100));
            Assert.Equal(new[] { "%IW102.1.0", "%QW102.0.0" }, UPIODevice.FindSimpleDevices(102).SelectMany(d => d.DirectVariables.Select(v => v.Name)).OrderBy(n => n));
            Assert.Equal(new[] { "_IO_P1_DI_00", "_IO_P1_DI_01", "_IO_P1_DO_00", "_IO_P2_AI_00", "_IO_P2_AO_00" }, resource.Variables.Select(v => v.Name).OrderBy(n => n));
        }

        [Fact]
        public void UsedSlotIsRebuiltUnlessTheNewModuleIsUnknown()
        {
            UPIODevice.Create(Module(2, 1), 0);
            UPIODevice.Create(Module(1, 0), 1);

            // Slot 0 is rebuilt from 2 inputs and 1 output to 3 inputs and 0 outputs. The unknown
            // module placed after it leaves slot 0 as it was.
            UPIODevice.Create(Module(3, 0), 0);
            UPIODevice.Create(new UPIOModule { ProductType = 0, ProductCode = 0, NumInputChan = 5 }, 0);

            var complexes = resource.ResourceIODevices.Where(d => !d.IODevice.IsSimple).ToList();
            // Two complex devices remain. Slot 0's simple devices hold 3 and 0 channels, and the
            // resource has 3 variables from slot 0 plus 1 from slot 1, which makes 4.
            Assert.Equal(new[] { 1, 2 }, complexes.Select(d => d.Order).OrderBy(o => o));
            Assert.Equal(new[] { 3, 0 }, UPIODevice.FindSimpleDevices(101).Select(d => d.DirectVariables.Count));
            Assert.Equal(4, resource.Variables.Count);
        }

        [Fact]
        public void PortUpdateRebuildsAndRemovesAModuleWhoseTypeHasNoBoards()
        {
            // The target's digital module type has no boards, so its module is a complex device alone.
            var target = new Isa5Target { Name = "Micro800" };
            target.Items.Add(DeviceTypes.Make("IOUP_Digit", false, Isa5Direction.Input, AcfStandardDataType.Bool, 8));
            ((Isa5Configuration)Micro800Utility.Micro800Device).Info = target;
            var ports = new UniversalPortConfig();
            ports.Modules = new[] { new UPModuleConfig { ModuleID = 0x41, UPModule = Module(1, 0) } };

            // Updating twice with the same ports must not add a second device for the unchanged
            // module.
            UPIODevice.UpdateIOWiringForUP(ports);
            UPIODevice.UpdateIOWiringForUP(ports);
            Assert.Single(resource.ResourceIODevices);

            // An empty module config on the same port removes the board-less complex device.
            ports.Modules[0] = new UPModuleConfig();
            UPIODevice.UpdateIOWiringForUP(ports);
            Assert.Empty(resource.ResourceIODevices);
        }

        [Fact]
        public void PortUpdateWiresModulesButNotAnEmptyPortOrAnHscModuleInUdfbMode()
        {
            var ports = new UniversalPortConfig();
            // Port 0 carries a plain module, port 1 a module whose PhysicalID is registered as HSC
            // below, and port 2 is empty. Slots 1 and 2 are prefilled so the update has devices to
            // remove.
            ports.Modules = new[]
            {
                new UPModuleConfig { ModuleID = 0x41, UPModule = Module(1, 1) },
                new UPModuleConfig { ModuleID = 0x42, UPModule = new UPIOModule { PhysicalID = 77, ProductType = 7, ProductCode = 40, NumInputChan = 2, Type = eUPIOAnalogDigital.Digital } },
                new UPModuleConfig(),
            };
            UPIODevice.Create(Module(4, 0), 1);
            UPIODevice.Create(Module(4, 0), 2);
            PPICDConstants.UPHSCPhysicalIDs.Add(77);
            UPConfigPresenter.Instance.SetUDFBMode(1, true);
            try
            {
                Assert.True(UPIODevice.CanCreateVariablesForHSCModule((IUPIOModule)ports.Modules[1].UPModule, 1));
                // The update keeps slot 0 and must remove both prefilled slots: slot 2 because its
                // port is empty, and slot 1 while UDFB mode is on for it.
                UPIODevice.UpdateIOWiringForUP(ports);
                IIsa5IODeviceInstance kept = UPIODevice.FindComplexDevice(0);
                Assert.NotNull(kept);
                Assert.Null(UPIODevice.FindComplexDevice(1));
                Assert.Null(UPIODevice.FindComplexDevice(2));

                // Out of UDFB mode the counter module gets its channels; the unchanged module stays.
                UPConfigPresenter.Instance.SetUDFBMode(1, false);
                UPIODevice.UpdateIOWiringForUP(ports);
                // The same instance is expected: an unchanged module is kept, not rebuilt, when
                // another port changes.
                Assert.Same(kept, UPIODevice.FindComplexDevice(0));
                Assert.Equal(new[] { "%IX102.1.0", "%IX102.1.1" }, UPIODevice.FindSimpleDevices(102).SelectMany(d => d.DirectVariables.Select(v => v.Name)));
            }
            finally
            {
                // These statics outlive the test, so they are restored even when an assertion
                // fails, and other tests never see the HSC id or UDFB mode.
                PPICDConstants.UPHSCPhysicalIDs.Remove(77);
                UPConfigPresenter.Instance.SetUDFBMode(1, false);
            }
        }
    }
}
