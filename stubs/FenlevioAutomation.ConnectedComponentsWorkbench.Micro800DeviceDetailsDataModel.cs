// Stand-in for the workbench's device data model (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel): the device info and the configuration objects it holds, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using SELDALOR.DataAccessor;
using SELDALOR.IOFramework;
using SELDALOR.Micro800Controller;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel
{
    // Base of the configuration objects: identified by GUID and instance, with named attribute
    // values that are compared and copied as a whole.
    public class CIPConfigObject : ICIPConfigObject
    {
        public CIPConfigObject(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; set; }

        public ushort Instance { get; set; } = ushort.MaxValue;

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public Guid GetGuid()
        {
            return Guid;
        }

        public virtual void CopyFrom(CIPConfigObject source)
        {
            Attributes.Clear();
            foreach (KeyValuePair<string, object> attribute in source.Attributes)
            {
                Attributes[attribute.Key] = attribute.Value;
            }
        }
    }

    public class CIPObjectChangedEventArgs : EventArgs
    {
        public CIPObjectChangedEventArgs(ICIPConfigObject configObject)
        {
            ConfigObject = configObject;
        }

        public ICIPConfigObject ConfigObject { get; }
    }

    // The device configuration: the configuration objects of the project, found by GUID.
    public class DeviceInfo : IDeviceInfo
    {
        private bool isWorkingConfigDirty;

        public static DeviceInfo Instance { get; } = new DeviceInfo();

        public event EventHandler<CIPObjectChangedEventArgs> CIPObjectDataChanged;

        public event EventHandler CIPObjectsRefreshed;

        public event EventHandler ConfigurationRefreshing;

        public event EventHandler ConfigurationRefreshed;

        public event EventHandler IsWorkingConfigDirtyChanged;

        public event EventHandler ModuleAutoDiscovered;

        public event EventHandler UnInitialized;

        // Objects FindObject searches; code adds the configuration objects here.
        public IList<ICIPConfigObject> Objects { get; } = new List<ICIPConfigObject>();

        public IMicro800Controller Controller { get; set; }

        public bool Initialized { get; private set; }

        public CIPProductID ProductID { get; private set; }

        public string Name { get; private set; }

        public string PersistenceFileName { get; private set; }

        public string LastWrittenFile { get; private set; }

        public string LastImportFile { get; private set; }

        public DeviceInfoState CurrentDeviceInfoState { get; set; }

        public string UserDefinedConfigName { get; set; }

        public bool IsWorkingConfigDirty
        {
            get
            {
                return isWorkingConfigDirty;
            }

            set
            {
                if (isWorkingConfigDirty != value)
                {
                    isWorkingConfigDirty = value;
                    IsWorkingConfigDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // There is no controller: the controller's copy of the object (held by the connected
        // controller) is copied into it. False when offline or the controller has no such object.
        public static bool AdHocUploadCIPObject(CIPConfigObject configObject)
        {
            if (configObject == null || !ConnectedController.Instance.IsOnline)
            {
                return false;
            }

            CIPConfigObject source = ConnectedController.Instance.UploadCipObject(configObject.GetGuid(), false) as CIPConfigObject;
            if (source == null)
            {
                return false;
            }

            configObject.CopyFrom(source);
            return true;
        }

        // Returns whether the attributes differ; result tells whether both objects were there to
        // compare, changedEthernetInfo lists the names of the differing attributes.
        public static bool GetEthernetSettingsChange(CIPConfigObject deviceValue, CIPConfigObject ccwValue, out bool result, out string changedEthernetInfo)
        {
            changedEthernetInfo = string.Empty;
            result = deviceValue != null && ccwValue != null;
            if (!result)
            {
                return false;
            }

            List<string> changed = deviceValue.Attributes.Keys.Union(ccwValue.Attributes.Keys)
                .Where(key => !object.Equals(GetAttribute(deviceValue, key), GetAttribute(ccwValue, key)))
                .ToList();
            changedEthernetInfo = string.Join(", ", changed);
            return changed.Count > 0;
        }

        public T FindObject<T>(Func<T, bool> predicate) where T : class, ICIPConfigObject
        {
            return Objects.OfType<T>().FirstOrDefault(predicate);
        }

        public T FindObject<T>(Guid guid) where T : class, ICIPConfigObject
        {
            return Objects.OfType<T>().FirstOrDefault(configObject => configObject.GetGuid() == guid);
        }

        // Matches the GUID and the instance (objects that are not CIPConfigObject count as
        // instance ushort.MaxValue).
        public ICIPConfigObject FindObject(Guid guid, ushort instance)
        {
            return Objects.FirstOrDefault(configObject =>
                configObject.GetGuid() == guid &&
                ((configObject as CIPConfigObject)?.Instance ?? ushort.MaxValue) == instance);
        }

        public void Initialize(CIPProductID id, string name, string persistenceFileName)
        {
            ProductID = id;
            Name = name;
            PersistenceFileName = persistenceFileName;
            Controller = new SELDALOR.Micro800Controller.Micro800Controller(id);

            // A controller's configuration holds its I/O configuration, without modules at first.
            if (!Objects.OfType<IOConfig>().Any())
            {
                Objects.Add(new IOConfig());
            }

            Initialized = true;
        }

        public void Uninitialize()
        {
            Initialized = false;
            UnInitialized?.Invoke(this, EventArgs.Empty);
        }

        // Reloading keeps the objects in memory; only the refresh notifications are raised.
        public void Read()
        {
            Apply(PersistenceFileName);
            Refresh();
        }

        private void Refresh()
        {
            ConfigurationRefreshing?.Invoke(this, EventArgs.Empty);
            CIPObjectsRefreshed?.Invoke(this, EventArgs.Empty);
            ConfigurationRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public void Write()
        {
            Write(PersistenceFileName);
            IsWorkingConfigDirty = false;
        }

        // The persisted form: the configuration's user-defined name and the controller's name.
        public void Write(string fileName)
        {
            LastWrittenFile = fileName;
            System.IO.File.WriteAllLines(fileName, new[] { UserDefinedConfigName ?? string.Empty, Controller?.UserName ?? string.Empty });
        }

        public void AfterImport(string importFile)
        {
            LastImportFile = importFile;
            Apply(importFile);
            Refresh();
        }

        private void Apply(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                return;
            }

            string[] lines = System.IO.File.ReadAllLines(fileName);
            UserDefinedConfigName = lines.Length > 0 && lines[0].Length > 0 ? lines[0] : null;
            if (Controller != null && lines.Length > 1 && lines[1].Length > 0)
            {
                Controller.UserName = lines[1];
            }
        }

        public void NotifyCIPObjectDataChanged(ICIPConfigObject configObject)
        {
            IsWorkingConfigDirty = true;
            CIPObjectDataChanged?.Invoke(this, new CIPObjectChangedEventArgs(configObject));
        }

        public void NotifyModuleAutoDiscovered()
        {
            ModuleAutoDiscovered?.Invoke(this, EventArgs.Empty);
        }

        private static object GetAttribute(CIPConfigObject configObject, string name)
        {
            object value;
            return configObject.Attributes.TryGetValue(name, out value) ? value : null;
        }
    }

    public class DevicePreferenceManager
    {
        public static DevicePreferenceManager Instance { get; } = new DevicePreferenceManager();

        public DevicePreferences DevicePreferences { get; set; } = new DevicePreferences();
    }

    public class DevicePreferences
    {
        public string Micro800ConnectionPath { get; set; }
    }

    public class EthernetLinkObject : CIPConfigObject
    {
        public EthernetLinkObject()
            : base(SuperTDBConstants.GUID_EthernetLink)
        {
        }
    }

    public class TCPIPObject : CIPConfigObject
    {
        public TCPIPObject()
            : base(SuperTDBConstants.GUID_TCPIP)
        {
        }
    }

    // The CIP identity of the controller.
    public class IdentityObject : CIPConfigObject
    {
        private const byte GetAttributesAllService = 0x01;
        private const byte IdentityClass = 0x01;

        public IdentityObject()
            : base(SuperTDBConstants.GUID_Identify)
        {
        }

        public string Assigned_Name { get; set; }

        public CIPProductID ProductID { get; set; }

        public MajorMinorRevision Revision { get; set; }

        public string ProductName { get; set; }

        // Request packet: service, class, instance (little endian), then the request data.
        public byte[] GetAttributesAll(ushort instance, byte[] requestData)
        {
            List<byte> packet = new List<byte> { GetAttributesAllService, IdentityClass, (byte)(instance & 0xFF), (byte)(instance >> 8) };
            if (requestData != null)
            {
                packet.AddRange(requestData);
            }

            return packet.ToArray();
        }

        // Response layout read here: vendor ID, device type, product code (16-bit little endian),
        // major and minor revision (one byte each), status (16 bits), serial number (32 bits),
        // then the product name as a length-prefixed string. The product ID is the known product
        // with the same identity and major revision, else one built from the response.
        public void FromPacket(byte[] requestPacket, byte[] responseData)
        {
            if (responseData == null || responseData.Length < 8)
            {
                throw new ArgumentException("The identity response is too short.", "responseData");
            }

            ushort vendorID = BitConverter.ToUInt16(responseData, 0);
            ushort deviceType = BitConverter.ToUInt16(responseData, 2);
            ushort productCode = BitConverter.ToUInt16(responseData, 4);
            Revision = new MajorMinorRevision(responseData[6], responseData[7]);

            ProductName = null;
            if (responseData.Length > 14)
            {
                int length = Math.Min(responseData[14], responseData.Length - 15);
                ProductName = System.Text.Encoding.ASCII.GetString(responseData, 15, length);
            }

            ProductID = SuperTDB.ControllerProductIDs.FirstOrDefault(id =>
                id.VendorID == vendorID &&
                id.DeviceType == deviceType &&
                id.ProductCode == productCode &&
                id.Revision != null &&
                id.Revision.MajorRev == Revision.MajorRev);
            if (ProductID == null)
            {
                ProductID = new CIPProductID
                {
                    VendorID = vendorID,
                    DeviceType = deviceType,
                    ProductCode = productCode,
                    Revision = Revision,
                    Name = ProductName,
                    DisplayName = ProductName,
                };
            }
        }
    }

    public class MB_Server : CIPConfigObject
    {
        public MB_Server()
            : base(SuperTDBConstants.GUID_MODBUSMAP)
        {
        }

        public bool IsMappingInitialized { get; private set; }

        public void InitializeMapping()
        {
            IsMappingInitialized = true;
        }
    }

    public class IOObjectStructureElement
    {
        public enum eIOType
        {
            eTypeUnknown,
            eTypeUP,
            eTypeExpansion,
        }
    }

    // A module of the I/O configuration. Its configuration items are the public properties of its
    // config element, read and written by name.
    public abstract class IOObject : IConfigDataAccessor
    {
        protected IOObject(int slotID)
        {
            SlotID = slotID;
        }

        // 1-based slot number.
        public int SlotID { get; set; }

        public abstract IOObjectStructureElement.eIOType IOType { get; }

        public string ConfigObjectName
        {
            get { return GetType().Name; }
        }

        public int GetSlotID()
        {
            return SlotID;
        }

        public abstract object GetConfigElement();

        public SortedList<int, string> GetConfigItemNameList()
        {
            SortedList<int, string> names = new SortedList<int, string>();
            foreach (PropertyInfo property in GetConfigProperties())
            {
                names.Add(names.Count, property.Name);
            }

            return names;
        }

        public Type GetConfigItemType(string name)
        {
            return FindConfigProperty(name)?.PropertyType;
        }

        public object GetConfigItemValue(string name)
        {
            PropertyInfo property = FindConfigProperty(name);
            return property != null ? property.GetValue(GetConfigElement(), null) : null;
        }

        // 0 when the item was set; 1 when there is no such item or the value does not fit.
        public int SetConfigItemValue(string name, object newData)
        {
            PropertyInfo property = FindConfigProperty(name);
            if (property == null || !property.CanWrite)
            {
                return 1;
            }

            try
            {
                object value = newData == null ? null : Convert.ChangeType(newData, property.PropertyType);
                property.SetValue(GetConfigElement(), value, null);
                return 0;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return 1;
            }
        }

        private IEnumerable<PropertyInfo> GetConfigProperties()
        {
            object element = GetConfigElement();
            return element == null
                ? Enumerable.Empty<PropertyInfo>()
                : element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => property.CanRead);
        }

        private PropertyInfo FindConfigProperty(string name)
        {
            return GetConfigProperties().FirstOrDefault(property => property.Name == name);
        }
    }

    public class ExpansionIOConfigElement
    {
        public ushort ModuleID { get; set; }

        public bool IsOptionalModule { get; set; }

        public ushort VendorID { get; set; }

        public ushort ProductType { get; set; }

        public ushort ProductCode { get; set; }

        public ushort SeriesRev { get; set; }

        public byte NumberOfInputChannels { get; set; }

        public byte NumberOfOutputChannels { get; set; }

        public int SizeOfIOData { get; set; }
    }

    public class ExpansionIODataElement
    {
        public byte[] Data { get; set; }
    }

    public class IOObjectExpansion : IOObject
    {
        public IOObjectExpansion(int slotID)
            : base(slotID)
        {
        }

        public override IOObjectStructureElement.eIOType IOType
        {
            get { return IOObjectStructureElement.eIOType.eTypeExpansion; }
        }

        public ExpansionIOConfigElement ConfigElement { get; set; } = new ExpansionIOConfigElement();

        public ExpansionIODataElement DataElement { get; set; } = new ExpansionIODataElement();

        public override object GetConfigElement()
        {
            return ConfigElement;
        }
    }

    // A power supply in the expansion bus: it takes a physical slot but no logical slot.
    public class PowerSupplyObjectExpansion : IOObjectExpansion
    {
        public PowerSupplyObjectExpansion(int slotID)
            : base(slotID)
        {
        }
    }

    public class UPModuleConfigElement
    {
        public ushort ModuleID { get; set; }

        public byte NumberOfInputChannels { get; set; }

        public byte NumberOfOutputChannels { get; set; }
    }

    public class IOObjectUP : IOObject
    {
        public IOObjectUP(int slotID)
            : base(slotID)
        {
        }

        public override IOObjectStructureElement.eIOType IOType
        {
            get { return IOObjectStructureElement.eIOType.eTypeUP; }
        }

        public UPModuleConfigElement ConfigElement { get; set; } = new UPModuleConfigElement();

        public override object GetConfigElement()
        {
            return ConfigElement;
        }
    }

    // All I/O modules of the controller, plug-in and expansion.
    public class IOConfig : CIPConfigObject
    {
        public IOConfig()
            : base(SuperTDBConstants.GUID_IOConfig)
        {
        }

        public IList<IOObject> Modules { get; } = new List<IOObject>();

        // Module IDs carry the kind in bit 6 (plug-in) or bit 5 (expansion) and the 1-based slot
        // in the low five bits; slot is 0-based here, so plug-in slot 2 gives 0x43.
        public static ushort GetModuleID(IOObjectStructureElement.eIOType ioType, uint slot)
        {
            uint slotID = (slot + 1) & 0x1F;
            switch (ioType)
            {
                case IOObjectStructureElement.eIOType.eTypeUP:
                    return (ushort)(0x40 | slotID);
                case IOObjectStructureElement.eIOType.eTypeExpansion:
                    return (ushort)(0x20 | slotID);
                default:
                    throw new ArgumentException("Invalid I/O type", "ioType");
            }
        }

        // index is the 0-based slot of the module.
        public IOObject FindModule(IOObjectStructureElement.eIOType ioType, int index)
        {
            return Modules.FirstOrDefault(module => module.IOType == ioType && module.GetSlotID() == index + 1);
        }
    }

    public class UPModule
    {
        public ushort PhysicalID { get; set; }

        public ushort VendorID { get; set; }

        public int ProductType { get; set; }

        public int ProductCode { get; set; }

        public ushort ModuleRev { get; set; }
    }

    public class UPIOModule : UPModule, IUPIOModule
    {
        public int NumInputChan { get; set; }

        public int NumOutputChan { get; set; }

        public eUPIOAnalogDigital Type { get; set; }
    }

    public class UPModuleConfig
    {
        // An empty port has the invalid module ID and no module.
        public ushort ModuleID { get; set; } = PPICDConstants.UPPlugIn_SLOT_INVALID;

        public int Slot { get; set; }

        public UPModule UPModule { get; set; }
    }

    public class UPMConfigChangedEventArgs : EventArgs
    {
        public int Slot { get; set; }

        public bool IsUpIOModule { get; set; }
    }

    // The plug-in ports of the controller, one entry per port.
    public class UniversalPortConfig : CIPConfigObject
    {
        public UniversalPortConfig()
            : base(SuperTDBConstants.GUID_UPConfig)
        {
        }

        public event EventHandler<UPMConfigChangedEventArgs> ConfigurationChanged;

        public UPModuleConfig[] Modules { get; set; } = new UPModuleConfig[0];

        public int NumberOfUniversalPort
        {
            get { return Modules != null ? Modules.Length : 0; }
        }

        // Puts a module in a port and raises ConfigurationChanged for that slot.
        public void SetModule(int slot, UPModuleConfig module)
        {
            Modules[slot] = module;
            ConfigurationChanged?.Invoke(this, new UPMConfigChangedEventArgs
            {
                Slot = slot,
                IsUpIOModule = module != null && module.UPModule is IUPIOModule,
            });
        }

        // Counts the configured modules with this physical ID (any when null) and vendor; the
        // revision must match only when matchRevision is set.
        public ushort GetModuleCount(ushort? upModuleID, ushort vendorID, ushort revision, bool matchRevision)
        {
            return (ushort)(Modules ?? new UPModuleConfig[0]).Count(config =>
                config != null && config.UPModule != null &&
                (!upModuleID.HasValue || config.UPModule.PhysicalID == upModuleID.Value) &&
                config.UPModule.VendorID == vendorID &&
                (!matchRevision || config.UPModule.ModuleRev == revision));
        }
    }

    public class NEOConfigChangedEventArgs : EventArgs
    {
        public enum eOperationType
        {
            AddNew,
            Discard,
            Insert,
            InsertNew,
            Move,
            MoveInsert,
        }

        public eOperationType OperationType { get; set; }

        // 0-based physical slots.
        public int? OldSlot { get; set; }

        public int? NewSlot { get; set; }

        public object ModuleObject { get; set; }

        public IList<SlidingAction> SlidingActions { get; set; } = new List<SlidingAction>();

        // A module whose variables move from one logical slot to another.
        public class SlidingAction
        {
            public SlidingAction(int oldSlot, int newSlot)
            {
                OldSlot = oldSlot;
                NewSlot = newSlot;
            }

            public int OldSlot { get; set; }

            public int NewSlot { get; set; }
        }
    }

    // The expansion I/O bus: modules and power supplies by slot.
    public class ExpansionIOConfig : CIPConfigObject
    {
        public ExpansionIOConfig()
            : base(SuperTDBConstants.GUID_ExpansionIOConfig)
        {
        }

        public event EventHandler<NEOConfigChangedEventArgs> ConfigurationChanged;

        // Kept in ascending slot order.
        public IList<IOObject> ExpansionIOConfigs { get; } = new List<IOObject>();

        // Expansion module ID of a 1-based slot: bit 5 plus the slot.
        public static ushort GetNEOModuleID(uint slotID)
        {
            return (ushort)(0x20 | (slotID & 0x1F));
        }

        public IOObject FindModule(uint slotID)
        {
            return ExpansionIOConfigs.FirstOrDefault(module => module.GetSlotID() == slotID);
        }

        public ushort GetModuleCount(ushort vendorID, ushort prodType, ushort prodCode, ushort revision)
        {
            return (ushort)ExpansionIOConfigs.OfType<IOObjectExpansion>().Count(module =>
                module.ConfigElement != null &&
                module.ConfigElement.VendorID == vendorID &&
                module.ConfigElement.ProductType == prodType &&
                module.ConfigElement.ProductCode == prodCode &&
                module.ConfigElement.SeriesRev == revision);
        }

        // Adds a module in its slot and raises ConfigurationChanged (AddNew).
        public void AddModule(IOObject module)
        {
            int position = 0;
            while (position < ExpansionIOConfigs.Count && ExpansionIOConfigs[position].GetSlotID() < module.GetSlotID())
            {
                position++;
            }

            ExpansionIOConfigs.Insert(position, module);
            ConfigurationChanged?.Invoke(this, new NEOConfigChangedEventArgs
            {
                OperationType = NEOConfigChangedEventArgs.eOperationType.AddNew,
                NewSlot = module.GetSlotID() - 1,
                ModuleObject = module,
            });
        }

        // Removes a module and raises ConfigurationChanged (Discard).
        public void RemoveModule(IOObject module)
        {
            if (ExpansionIOConfigs.Remove(module))
            {
                ConfigurationChanged?.Invoke(this, new NEOConfigChangedEventArgs
                {
                    OperationType = NEOConfigChangedEventArgs.eOperationType.Discard,
                    OldSlot = module.GetSlotID() - 1,
                    ModuleObject = module,
                });
            }
        }
    }

    public class ExpansionIOAutoConfigurationStructureElement
    {
        public ushort ModuleNumber { get; set; }

        public ushort VendorID { get; set; }

        public ushort ProductType { get; set; }

        public ushort ProductCode { get; set; }

        public ushort SeriesRevision { get; set; }
    }

    public class IOObjectAutoStructureElement
    {
        // An IOObjectStructureElement.eIOType value.
        public byte IOObjectType { get; set; }
    }

    // The expansion modules the controller detected; element i of both lists describes object i.
    public class ExpansionIOAutoConfig : CIPConfigObject
    {
        public ExpansionIOAutoConfig()
            : base(SuperTDBConstants.GUID_ExpansionIOAutoConfig)
        {
        }

        public IList<ExpansionIOAutoConfigurationStructureElement> ExpansionIOAutoStructureElements { get; } = new List<ExpansionIOAutoConfigurationStructureElement>();

        public IList<IOObjectAutoStructureElement> IOObjectAutoStructureElements { get; } = new List<IOObjectAutoStructureElement>();

        public int NumberOfObjects
        {
            get { return Math.Min(ExpansionIOAutoStructureElements.Count, IOObjectAutoStructureElements.Count); }
        }

        public override void CopyFrom(CIPConfigObject source)
        {
            base.CopyFrom(source);
            ExpansionIOAutoConfig autoConfig = source as ExpansionIOAutoConfig;
            if (autoConfig != null)
            {
                ExpansionIOAutoStructureElements.Clear();
                IOObjectAutoStructureElements.Clear();
                foreach (ExpansionIOAutoConfigurationStructureElement element in autoConfig.ExpansionIOAutoStructureElements)
                {
                    ExpansionIOAutoStructureElements.Add(element);
                }

                foreach (IOObjectAutoStructureElement element in autoConfig.IOObjectAutoStructureElements)
                {
                    IOObjectAutoStructureElements.Add(element);
                }
            }
        }
    }

    // An expansion module described from its configuration; its kind follows its CIP device type
    // (general purpose analog I/O, else discrete).
    public class ExpansionIOModule : IExpansionIOModule
    {
        private const int AnalogIODeviceType = 0x0A;

        public bool IsOptionalModule { get; set; }

        public int VendorID { get; set; }

        public ushort ProductType { get; set; }

        public int ProductCode { get; set; }

        public int SeriesRev { get; set; }

        public int NumInputChan { get; set; }

        public int NumOutputChan { get; set; }

        public int SizeOfIOData { get; set; }

        public byte[] Data { get; set; }

        public eExpansionIOAnalogDigital Type { get; set; } = eExpansionIOAnalogDigital.Digital;

        public void Init(int vendorID, int productType, int productCode, int seriesRev, int numberOfInputChannels, int numberOfOutputChannels, int sizeOfIOData, byte[] data)
        {
            Init(false, vendorID, productType, productCode, seriesRev, numberOfInputChannels, numberOfOutputChannels, sizeOfIOData, data);
        }

        public void Init(bool isOptionalModule, int vendorID, int productType, int productCode, int seriesRev, int numberOfInputChannels, int numberOfOutputChannels, int sizeOfIOData, byte[] data)
        {
            IsOptionalModule = isOptionalModule;
            VendorID = vendorID;
            ProductType = (ushort)productType;
            Type = productType == AnalogIODeviceType ? eExpansionIOAnalogDigital.Analog : eExpansionIOAnalogDigital.Digital;
            ProductCode = productCode;
            SeriesRev = seriesRev;
            NumInputChan = numberOfInputChannels;
            NumOutputChan = numberOfOutputChannels;
            SizeOfIOData = sizeOfIOData;
            Data = data;
        }
    }

    public static class IOModuleManagerCreator
    {
        public static IIOModuleManager CreateIOModuleManager(IModuleKeeper keeper)
        {
            return new IOModuleManager(keeper);
        }
    }

    // Slot arithmetic of the expansion bus. Physical slot indexes are 0-based and count every
    // module; logical indexes skip the power supplies.
    public static class ExpansionIOUtility
    {
        // Product types that are power supplies; empty until filled (for example by a test).
        public static ISet<ushort> PowerSupplyProductTypes { get; } = new HashSet<ushort>();

        public static bool IsExpansionPowerSupply(ushort productType)
        {
            return PowerSupplyProductTypes.Contains(productType);
        }

        // -1 when the slot is empty or holds a power supply.
        public static int GetExpansionIOLogicalSlotIndex(ExpansionIOConfig expansionConfig, int slotIndex)
        {
            IOObject module = expansionConfig?.FindModule((uint)(slotIndex + 1));
            if (module == null || module is PowerSupplyObjectExpansion)
            {
                return -1;
            }

            return slotIndex - GetPowerSupplyCountBeforeTargetSlotId(expansionConfig, slotIndex);
        }

        // -1 when no module has that logical index.
        public static int GetExpansionIOPhysicalSlotIndex(ExpansionIOConfig expansionConfig, int logicalSlotIndex)
        {
            if (expansionConfig != null)
            {
                foreach (IOObject module in expansionConfig.ExpansionIOConfigs)
                {
                    int slotIndex = module.GetSlotID() - 1;
                    if (GetExpansionIOLogicalSlotIndex(expansionConfig, slotIndex) == logicalSlotIndex)
                    {
                        return slotIndex;
                    }
                }
            }

            return -1;
        }

        public static int GetPowerSupplyCountBeforeTargetSlotId(ExpansionIOConfig expansionConfig, int physicalOldSlotIndex)
        {
            if (expansionConfig == null)
            {
                return 0;
            }

            return expansionConfig.ExpansionIOConfigs.Count(module =>
                module is PowerSupplyObjectExpansion && module.GetSlotID() - 1 < physicalOldSlotIndex);
        }
    }

    // Modbus mapping export; nothing is written, the requests are recorded.
    public static class MappingUtility
    {
        public static bool SkipSaveToFileDuringExport { get; set; }

        public static string LastExportFile { get; private set; }

        // The Modbus mapping of the project is its MbSrvConf.xml file.
        public static void ExportMBConfiguration(string fileName)
        {
            LastExportFile = fileName;
            string source = System.IO.Path.Combine(SELDALOR.CCWShellUtilities.Micro800Utility.Micro800ProjectPath ?? string.Empty, "MbSrvConf.xml");
            if (System.IO.File.Exists(source))
            {
                System.IO.File.Copy(source, fileName, true);
            }
        }

        public static void ClearTargetFile()
        {
            LastExportFile = null;
        }
    }
}
