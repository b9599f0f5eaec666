using System;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using WorkbenchHost;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The package exists once in a process, so every test shares the one the host created,
    /// sited and initialized.
    /// </summary>
    public sealed class PackageFixture
    {
        public PackageFixture()
        {
            Package = new CcwVsxPackage();
            Host = new Host(Package);
            Host.Initialize();
        }

        public CcwVsxPackage Package { get; }

        public Host Host { get; }

        // A controller project as the workbench opens it: the CAM library with one configuration
        // holding one resource.
        public Micro800CamLibrary.Micro800CamLibrary OpenControllerProject(string name, out ISaGRAF.Acf.Core.Authoring.AcfProject project)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Micro800Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(path);
            var library = new Micro800CamLibrary.Micro800CamLibrary(Package);
            var device = new Isa5Configuration { Name = name, Parent = library };
            var resource = new Isa5Resource { Name = "Resource", Parent = device };
            device.Resources.Add(resource);
            library.Configurations.Add(device);
            var product = new FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID { Name = "2080-LC30-24QWB", UniqueKey = "2080-LC30-24QWB", VendorID = 1, DeviceType = 14, ProductCode = 200 };
            project = Host.OpenProject(name, library, device, resource, path, product);
            return library;
        }
    }

    [CollectionDefinition("Package")]
    public class PackageCollection : ICollectionFixture<PackageFixture>
    {
    }

    /// <summary>
    /// The target's I/O device types, as the workbench's target definition lists them.
    /// </summary>
    internal static class DeviceTypes
    {
        // A module type with an input and an output board, added to the target with its two
        // simple device types.
        public static void AddModule(ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Target target, string inputName, string outputName, string complexName, ISaGRAF.Acf.Control.AcfStandardDataType dataType, int maxChannels)
        {
            var input = Make(inputName, true, ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Direction.Input, dataType, maxChannels);
            var output = Make(outputName, true, ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Direction.Output, dataType, maxChannels);
            var complex = Make(complexName, false, ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Direction.Input, dataType, maxChannels);
            complex.BoardLists.Add(new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5BoardList { Order = 0, SimpleIODevice = input });
            complex.BoardLists.Add(new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5BoardList { Order = 1, SimpleIODevice = output });
            target.Items.Add(input);
            target.Items.Add(output);
            target.Items.Add(complex);
        }

        public static ISaGRAF.ISaGRAF5.DeviceManagement.Isa5IODevice Make(string name, bool simple, ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Direction direction, ISaGRAF.Acf.Control.AcfStandardDataType dataType, int maxChannels)
        {
            return new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5IODevice
            {
                Name = name,
                IsSimple = simple,
                Direction = direction,
                DataType = new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5DataType { StandardDataType = dataType },
                PackageName = Utility.PackageName,
                DriverName = Utility.DriverName,
                NbMaxChannel = maxChannels,
            };
        }
    }
}
