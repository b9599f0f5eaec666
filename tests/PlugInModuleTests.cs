using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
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

        public PlugInModuleTests()
        {
            // The target's device types: a digital plug-in module with an input and an output board.
            var input = DeviceType("digitIn_UP", true, Isa5Direction.Input, AcfStandardDataType.Bool);
            var output = DeviceType("digitOut_UP", true, Isa5Direction.Output, AcfStandardDataType.Bool);
            var complex = DeviceType("IOUP_Digit", false, Isa5Direction.Input, AcfStandardDataType.Bool);
            complex.BoardLists.Add(new Isa5BoardList { Order = 0, SimpleIODevice = input });
            complex.BoardLists.Add(new Isa5BoardList { Order = 1, SimpleIODevice = output });
            var target = new Isa5Target { Name = "Micro800" };
            target.Items.Add(input);
            target.Items.Add(output);
            target.Items.Add(complex);

            var device = new Isa5Configuration { Name = "Controller", Info = target };
            resource = new Isa5Resource { Name = "Resource", Parent = device };
            device.Resources.Add(resource);
            Micro800Utility.Micro800Device = device;
            Micro800Utility.Micro800Resource = resource;
        }

        private static Isa5IODevice DeviceType(string name, bool simple, Isa5Direction direction, AcfStandardDataType dataType)
        {
            return new Isa5IODevice
            {
                Name = name,
                IsSimple = simple,
                Direction = direction,
                DataType = new Isa5DataType { StandardDataType = dataType },
                PackageName = Utility.PackageName,
                DriverName = Utility.DriverName,
                NbMaxChannel = 8,
            };
        }

        private static UPIOModule Module(int inputs, int outputs)
        {
            return new UPIOModule { ProductType = 7, ProductCode = 31, NumInputChan = inputs, NumOutputChan = outputs, Type = eUPIOAnalogDigital.Digital };
        }

        [Fact]
        public void ModuleInSlotBecomesDevicesAtSlotPlus101WithWiredChannels()
        {
            UPIODevice.Create(Module(2, 1), 1);

            IIsa5IODeviceInstance complex = UPIODevice.FindComplexDevice(1);
            Assert.NotNull(complex);
            Assert.Equal(102, complex.Index);
            var simples = resource.ResourceIODevices.Where(d => d.IODevice.IsSimple).ToList();
            Assert.Equal(2, simples.Count);
            Assert.All(simples, d => Assert.Equal(102, d.Index));

            var wirings = simples.SelectMany(d => d.DirectVariables.Select(v => v.Name)).OrderBy(n => n).ToList();
            Assert.Equal(new[] { "%IX102.1.0", "%IX102.1.1", "%QX102.0.0" }, wirings);
        }

        [Fact]
        public void RemovingTheModuleTakesItsDevicesAndChannelVariablesAway()
        {
            UPIODevice.Create(Module(2, 2), 0);
            UPIODevice.Create(Module(1, 0), 1);

            UPIODevice.RemoveComplexDevice(0);

            Assert.Null(UPIODevice.FindComplexDevice(0));
            Assert.NotNull(UPIODevice.FindComplexDevice(1));
            Assert.DoesNotContain(resource.ResourceIODevices, d => d.Index == 101);
            Assert.DoesNotContain(resource.Variables, v => v.Channel != null && v.Channel.Name.Contains("101."));
        }

        [Fact]
        public void UnknownModuleCreatesNothing()
        {
            UPIODevice.Create(new UPIOModule { ProductType = 0, ProductCode = 0, NumInputChan = 4 }, 2);

            Assert.Null(UPIODevice.FindComplexDevice(2));
            Assert.Empty(resource.ResourceIODevices);
        }
    }
}
