// Stand-in for the ISaGRAF 5 I/O device management (ISaGRAF.ISaGRAF5.DeviceManagement): device types, device instances of a resource and their channels, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.ISaGRAF5.Control.Iec61131;

namespace ISaGRAF.ISaGRAF5.DeviceManagement
{
    public enum Isa5Direction
    {
        Input,
        Output,
    }

    public interface IIsa5DataType
    {
        AcfStandardDataType StandardDataType { get; }
    }

    public interface IIsa5BoardListCollectionProvider
    {
        IEnumerable<IIsa5BoardList> BoardLists { get; }
    }

    public interface IIsa5OemParameterCollectionProvider
    {
        IEnumerable<IIsa5OemParameter> OemParameters { get; }
    }

    // A device type offered by the target.
    public interface IIsa5IODevice : IIsa5BoardListCollectionProvider, IIsa5OemParameterCollectionProvider
    {
        string Name { get; }

        string PackageName { get; }

        string DriverName { get; }

        bool IsSimple { get; }

        Isa5Direction Direction { get; }

        IIsa5DataType DataType { get; }

        int NbMaxChannel { get; }
    }

    // One board of a complex device type, made of a simple device type.
    public interface IIsa5BoardList
    {
        int Order { get; }

        IIsa5IODevice SimpleIODevice { get; }
    }

    public interface IIsa5OemParameter
    {
        object Default { get; }
    }

    public interface IIsa5OemParameterValue
    {
        IIsa5OemParameter OemParameter { get; set; }

        object Value { get; set; }
    }

    public interface IIsa5OemParameterValueCollectionProvider
    {
        ICollection<IIsa5OemParameterValue> OemParameterValues { get; }

        IIsa5OemParameterValue CreateOemParameterValue();
    }

    // A channel of a device instance: its wiring name and the variable bound to it.
    public interface IIsa5IOSymbol : IAcfChannel
    {
        IIsa5IODevice IODevice { get; }

        bool IsWired { get; set; }

        IAcfVariable SymbolicVariable { get; set; }

        // The variable wired to this channel; null once the channel is detached.
        IAcfVariable Channel { get; set; }
    }

    public interface IIsa5DirectVariableCollectionProvider
    {
        ICollection<IIsa5IOSymbol> DirectVariables { get; }

        IIsa5IOSymbol AddNewDirectVariable(string wiringName);

        void RemoveDirectVariable(IIsa5IOSymbol channel);
    }

    public interface IIsa5IODeviceInstance : IIsa5DirectVariableCollectionProvider, IIsa5OemParameterValueCollectionProvider
    {
        IntPtr Id { get; }

        int Index { get; set; }

        int Order { get; set; }

        int NbOfChannels { get; set; }

        IIsa5IODevice IODevice { get; set; }

        IAcfResource Parent { get; set; }
    }

    public interface IIsa5IODeviceInstanceCollectionProvider
    {
        ICollection<IIsa5IODeviceInstance> ResourceIODevices { get; }

        IIsa5IODeviceInstance CreateResourceIODevice();
    }

    // Links a simple device instance to its complex device instance.
    public interface IIsa5ComplexInstanceList
    {
        int RefCpxInstance { get; set; }

        int RefSpleInstance { get; set; }

        int Order { get; set; }
    }

    public interface IIsa5ComplexInstanceListCollectionProvider
    {
        IIsa5ComplexInstanceList CreateComplexInstanceList();

        void AddComplexInstanceList(IIsa5ComplexInstanceList complexInstanceList);

        // Removes the links of the simple instance with that Id.
        void DeleteComplexInstanceList(int simpleInstanceId);
    }

    // The target description of a device: the device types (and other items) it offers.
    public interface IIsa5Target : IAcfDeviceInfo
    {
        IEnumerable<T> GetCollectionsItems<T>();
    }

    public interface IIsa5TargetCustomInvoke
    {
        void Invoke(object sender, EventArgs args);
    }

    public interface IIsa5TargetCustomQuery
    {
        void Query(object sender, EventArgs args);
    }

    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("7BEC2F2E-83D8-5E33-B7B1-EBC3C838C00C")]
    public interface IIsa5TargetExecution
    {
        Isa5TargetCommand Download { get; }

        Isa5TargetCommand Upload { get; }

        Isa5TargetCommand OnlineChange { get; }
    }

    // A target command (download, upload, online change). A custom invoke action, when set,
    // runs instead of the built-in command.
    public class Isa5TargetCommand
    {
        public event EventHandler BeforeInvoke;

        public event EventHandler AfterInvoke;

        public IIsa5TargetCustomInvoke CustomInvoke { get; set; }

        public IIsa5TargetCustomQuery CustomQuery { get; set; }

        // Times the built-in command ran, and what it does (the workbench's own work, if any).
        public int BuiltInInvokeCount { get; private set; }

        public Action BuiltIn { get; set; }

        public void Query(object sender, EventArgs args)
        {
            CustomQuery?.Query(sender, args);
        }

        public void Invoke(object sender, EventArgs args)
        {
            BeforeInvoke?.Invoke(sender, args);
            if (CustomInvoke != null)
            {
                CustomInvoke.Invoke(sender, args);
            }
            else
            {
                BuiltInInvokeCount++;
                BuiltIn?.Invoke();
            }

            AfterInvoke?.Invoke(sender, args);
        }
    }

    public class Isa5TargetExecution : IIsa5TargetExecution
    {
        public Isa5TargetCommand Download { get; } = new Isa5TargetCommand();

        public Isa5TargetCommand Upload { get; } = new Isa5TargetCommand();

        public Isa5TargetCommand OnlineChange { get; } = new Isa5TargetCommand();
    }

    public class Isa5MissingEmbeddedFileException : Exception
    {
        public Isa5MissingEmbeddedFileException()
        {
        }

        public Isa5MissingEmbeddedFileException(string message)
            : base(message)
        {
        }
    }

    public class Isa5Target : IIsa5Target
    {
        public string Name { get; set; }

        // Everything the target offers; GetCollectionsItems picks the items of one kind.
        public IList<object> Items { get; } = new List<object>();

        public IEnumerable<T> GetCollectionsItems<T>()
        {
            return Items.OfType<T>().ToList();
        }
    }

    public class Isa5DataType : IIsa5DataType
    {
        public AcfStandardDataType StandardDataType { get; set; }
    }

    public class Isa5IODevice : IIsa5IODevice
    {
        public string Name { get; set; }

        public string PackageName { get; set; }

        public string DriverName { get; set; }

        public bool IsSimple { get; set; }

        public Isa5Direction Direction { get; set; }

        public IIsa5DataType DataType { get; set; }

        public int NbMaxChannel { get; set; }

        public IList<IIsa5BoardList> BoardLists { get; } = new List<IIsa5BoardList>();

        public IList<IIsa5OemParameter> OemParameters { get; } = new List<IIsa5OemParameter>();

        IEnumerable<IIsa5BoardList> IIsa5BoardListCollectionProvider.BoardLists
        {
            get { return BoardLists; }
        }

        IEnumerable<IIsa5OemParameter> IIsa5OemParameterCollectionProvider.OemParameters
        {
            get { return OemParameters; }
        }
    }

    public class Isa5BoardList : IIsa5BoardList
    {
        public int Order { get; set; }

        public IIsa5IODevice SimpleIODevice { get; set; }
    }

    public class Isa5OemParameter : IIsa5OemParameter
    {
        public string Name { get; set; }

        public object Default { get; set; }
    }

    public class Isa5OemParameterValue : IIsa5OemParameterValue
    {
        public IIsa5OemParameter OemParameter { get; set; }

        public object Value { get; set; }
    }

    public class Isa5ComplexInstanceList : IIsa5ComplexInstanceList
    {
        public int RefCpxInstance { get; set; }

        public int RefSpleInstance { get; set; }

        public int Order { get; set; }
    }

    public class Isa5IOSymbol : IIsa5IOSymbol
    {
        public Isa5IOSymbol(string name, IIsa5IODevice ioDevice)
        {
            Name = name;
            IODevice = ioDevice;
        }

        public string Name { get; set; }

        public IIsa5IODevice IODevice { get; }

        public bool IsWired { get; set; }

        public IAcfVariable SymbolicVariable { get; set; }

        public IAcfVariable Channel { get; set; }
    }

    // The variable created for a new channel.
    public class Isa5ChannelVariable : IAcfVariable
    {
        public string Name { get; set; }

        public IAcfElement Parent { get; set; }

        public IAcfElement Root
        {
            get { return Parent != null ? Parent.Root : this; }
        }

        public IAcfChannel Channel { get; set; }

        public AcfVariableKind Kind { get; set; }
    }

    public class Isa5IODeviceInstance : IIsa5IODeviceInstance
    {
        private static long lastId;

        public Isa5IODeviceInstance()
        {
            Id = new IntPtr(System.Threading.Interlocked.Increment(ref lastId));
        }

        public IntPtr Id { get; }

        public int Index { get; set; }

        public int Order { get; set; }

        public int NbOfChannels { get; set; }

        public IIsa5IODevice IODevice { get; set; }

        public IAcfResource Parent { get; set; }

        public ICollection<IIsa5IOSymbol> DirectVariables { get; } = new Isa5Collection<IIsa5IOSymbol>();

        public ICollection<IIsa5OemParameterValue> OemParameterValues { get; } = new Isa5Collection<IIsa5OemParameterValue>();

        // Adds the channel and a channel variable wired to it; the variable goes into the parent
        // resource's variables and is named from the wiring by the project library when there is
        // one (otherwise it takes the wiring name).
        public IIsa5IOSymbol AddNewDirectVariable(string wiringName)
        {
            Isa5IOSymbol symbol = new Isa5IOSymbol(wiringName, IODevice);
            Isa5ChannelVariable variable = new Isa5ChannelVariable
            {
                Name = MakeVariableName(wiringName),
                Parent = Parent,
                Channel = symbol,
                Kind = AcfVariableKind.Channel,
            };
            symbol.SymbolicVariable = variable;
            symbol.Channel = variable;

            (Parent as IAcfVariableCollectionProvider)?.Variables.Add(variable);
            DirectVariables.Add(symbol);
            return symbol;
        }

        public void RemoveDirectVariable(IIsa5IOSymbol channel)
        {
            DirectVariables.Remove(channel);

            // The channel variable that came with the channel goes with it.
            IAcfVariable variable = channel.Channel as IAcfVariable;
            if (variable != null && variable.Kind == AcfVariableKind.Channel)
            {
                (Parent as IAcfVariableCollectionProvider)?.Variables.Remove(variable);
            }
        }

        public IIsa5OemParameterValue CreateOemParameterValue()
        {
            return new Isa5OemParameterValue();
        }

        private string MakeVariableName(string wiringName)
        {
            Isa5Library library = Parent?.Root as Isa5Library;
            if (library != null)
            {
                try
                {
                    return library.MakeNameFromWiringProtocol(wiringName);
                }
                catch (ArgumentException)
                {
                    // A wiring the library cannot parse keeps its own name.
                }
            }

            return wiringName;
        }
    }

    // The I/O devices of a resource and the links between complex and simple instances. A
    // resource can implement both providers by delegating to one of these.
    public class Isa5ResourceDevices : IIsa5IODeviceInstanceCollectionProvider, IIsa5ComplexInstanceListCollectionProvider
    {
        public ICollection<IIsa5IODeviceInstance> ResourceIODevices { get; } = new Isa5Collection<IIsa5IODeviceInstance>();

        public ICollection<IIsa5ComplexInstanceList> ComplexInstanceLists { get; } = new Isa5Collection<IIsa5ComplexInstanceList>();

        // The new instance is not part of the resource until added to ResourceIODevices.
        public IIsa5IODeviceInstance CreateResourceIODevice()
        {
            return new Isa5IODeviceInstance();
        }

        public IIsa5ComplexInstanceList CreateComplexInstanceList()
        {
            return new Isa5ComplexInstanceList();
        }

        public void AddComplexInstanceList(IIsa5ComplexInstanceList complexInstanceList)
        {
            ComplexInstanceLists.Add(complexInstanceList);
        }

        public void DeleteComplexInstanceList(int simpleInstanceId)
        {
            foreach (IIsa5ComplexInstanceList link in ComplexInstanceLists.Where(l => l.RefSpleInstance == simpleInstanceId).ToList())
            {
                ComplexInstanceLists.Remove(link);
            }
        }
    }

    // A collection that enumerates a snapshot, so items can be added or removed while it is
    // being enumerated.
    public class Isa5Collection<T> : ICollection<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
