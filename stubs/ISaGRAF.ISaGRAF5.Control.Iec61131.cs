// Stand-in for the ISaGRAF 5 IEC 61131 project model (ISaGRAF.ISaGRAF5.Control.Iec61131): the project library, configurations, resources and wiring names, kept in memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.ISaGRAF5.Internal.Control;

namespace ISaGRAF.ISaGRAF5.Control.Iec61131
{
    public interface IIsa5Library : IAcfCamProject, IAcfConfigurationCollectionProvider
    {
    }

    public interface IIsa5Configuration : IAcfConfiguration, IAcfDeviceNode
    {
    }

    public interface IIsa5Resource : IAcfResource, IAcfVariableCollectionProvider, IIsa5ComplexInstanceListCollectionProvider
    {
    }

    public interface IIsa5Variable : IAcfVariable
    {
        void SetUserAddressFlag(int index, bool isSet);
    }

    // The project library (the CAM project and its document).
    public class Isa5Library : IIsa5Library, IAcfDocument, INotifyPropertyChanged, IDisposable
    {
        private readonly IServiceProvider host;

        public Isa5Library(IServiceProvider host)
        {
            this.host = host;
            Configurations = new AcfCollection<IAcfConfiguration>(this);

            // The built-in upload reads the image the controller runs and puts its programs into
            // the project's resource.
            TargetExecution.Upload.BuiltIn = () =>
                (SELDALOR.Micro800Controller.ConnectedController.Instance.RunningImageInfo as Isa5ResourceImageInfo)?.CopyProgramsTo(Configurations.SelectMany(c => c.Resources).FirstOrDefault());
        }

        public event EventHandler<AcfDocumentSavedEventArgs> DocumentSaved;

        public event PropertyChangedEventHandler PropertyChanged;

        public IAcfCollection<IAcfConfiguration> Configurations { get; }

        public List<IAcfDeviceInfo> DeviceInfos { get; } = new List<IAcfDeviceInfo>();

        public FileInfo ProjectFile { get; set; }

        public bool IsDirty { get; set; }

        // The images compiled from the project: the last build's and the one before it.
        public IIsa5ResourceImageInfo CompiledImageInfo { get; set; }

        public IIsa5ResourceImageInfo PreviousCompiledImageInfo { get; set; }

        public IAcfElement Parent { get; set; }

        public IAcfElement Root
        {
            get { return Parent != null ? Parent.Root : this; }
        }

        public bool IsDisposed { get; private set; }

        public string OpcdaUri
        {
            get { return GetOpcdaUri(); }
        }

        public IAcfConfiguration CreateConfiguration()
        {
            return new Isa5Configuration();
        }

        public object GetService(Type serviceType)
        {
            return GetServiceCustomCore(serviceType);
        }

        // Builds the variable name of a simple I/O point, for example "%IX1.3" gives
        // "_IO_IX_1_03".
        public virtual string MakeNameFromWiringProtocol(string wiring)
        {
            Isa5DirectVariable.ValidateWiringProtocol(wiring);
            Match match = Isa5DirectVariable.WiringPattern.Match(wiring);
            string[] numbers = match.Groups["Numbers"].Value.Split('.');
            string simple = numbers.Length > 1 ? numbers[numbers.Length - 2] : "0";
            int channel = int.Parse(numbers[numbers.Length - 1]);
            return string.Format("_IO_{0}{1}_{2}_{3:00}", match.Groups["Direction"].Value, match.Groups["DataType"].Value, simple, channel);
        }

        public void OnBeforeDebugLaunch()
        {
            OnBeforeDebugLaunchCore();
        }

        public void Save(FileInfo projectFile)
        {
            SaveProject(projectFile, false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        protected virtual string GetOpcdaUri()
        {
            return string.Empty;
        }

        // The library answers for the interfaces it implements; other services come from the host.
        // The project's download, upload and online change commands.
        public Isa5TargetExecution TargetExecution { get; } = new Isa5TargetExecution();

        protected virtual object GetServiceCustomCore(Type serviceType)
        {
            if (serviceType != null && serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (serviceType == typeof(IIsa5TargetExecution))
            {
                return TargetExecution;
            }

            return host?.GetService(serviceType);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnBeforeDebugLaunchCore()
        {
        }

        // Saving clears the dirty flag and raises DocumentSaved; isChangeFile moves the project
        // to the given file.
        protected virtual void SaveProject(FileInfo projectFile, bool isChangeFile)
        {
            if (isChangeFile || ProjectFile == null)
            {
                ProjectFile = projectFile;
            }

            IsDirty = false;
            DocumentSaved?.Invoke(this, new AcfDocumentSavedEventArgs());
        }
    }

    public class Isa5Configuration : IIsa5Configuration
    {
        private string name;

        public Isa5Configuration()
        {
            Resources = new AcfCollection<IAcfResource>(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public IAcfElement Parent { get; set; }

        public IAcfElement Root
        {
            get { return Parent != null ? Parent.Root : this; }
        }

        // The configuration is stored in the document at the top of its element tree.
        public IAcfDocument Document
        {
            get { return Root as IAcfDocument; }
        }

        public IAcfDeviceInfo Info { get; set; }

        public IAcfCollection<IAcfResource> Resources { get; }

        public IAcfResource CreateResource()
        {
            return new Isa5Resource();
        }
    }

    // A resource holds its variables, its POUs and its I/O device instances.
    public class Isa5Resource : Isa5ResourceDevices, IIsa5Resource, IIsa5IODeviceInstanceCollectionProvider, IAcfPouCollectionProvider
    {
        public Isa5Resource()
        {
            Variables = new AcfCollection<IAcfVariable>(this);
            Pous = new AcfCollection<IAcfPou>(this);
        }

        public string Name { get; set; }

        public IAcfElement Parent { get; set; }

        public IAcfElement Root
        {
            get { return Parent != null ? Parent.Root : this; }
        }

        public IAcfCollection<IAcfVariable> Variables { get; }

        public IAcfCollection<IAcfPou> Pous { get; }

        // A resource gives its name.
        public override string ToString()
        {
            return Name;
        }
    }

    public static class Isa5DirectVariable
    {
        // %<I|Q|M><data type letter><n>[.<n>...], for example %IX0.3 or %QW102.1.2.
        internal static readonly Regex WiringPattern = new Regex(@"\A%(?<Direction>[IQM])(?<DataType>[A-Z])(?<Numbers>\d+(?:\.\d+)*)\z");

        public static void ValidateWiringProtocol(string wiring)
        {
            if (wiring == null)
            {
                throw new ArgumentNullException("wiring");
            }

            if (!WiringPattern.IsMatch(wiring))
            {
                throw new ArgumentException("Invalid wiring: " + wiring, "wiring");
            }
        }
    }
}
