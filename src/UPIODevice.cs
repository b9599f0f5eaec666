/*
 * Keeps the ISaGRAF resource's I/O devices in step with the modules in the universal-port slots.
 * UpdateIOWiringForUP walks the slots and, for each one, leaves it alone, rebuilds it through
 * Create, or tears it down through RemoveComplexDevice. Create removes any old complex device,
 * adds a new analog or digital complex device with default OEM values, then adds one simple input
 * or output device per board list of that type, each with one direct variable per channel, and
 * links it to its parent through a complex instance list. Complex and simple devices are tied
 * together only by sharing the same Index, slot plus UPSlotZeroIndex. Removal reverses this order,
 * finding a device's channel variables by parsing their wiring names with NamingRegex.
 */
using System;
using System.Linq;
using InfoModelBase = FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using ISaGRAF5 = ISaGRAF.ISaGRAF5;
using Acf = ISaGRAF.Acf;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ISaGRAF.ISaGRAF5;
using ISaGRAF.ISaGRAF5.Control;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.Acf.Control;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using SELDALOR.Vsx;
using SELDALOR.CCWShellUtilities;

namespace SELDALOR.Micro800CamLibrary
{
    public static class UPIODevice
    {
        /// <summary>
        /// Any complex device already at this slot is removed, children first, before the new one
        /// is added, so a slot never holds two complex devices.
        /// </summary>
        public static void Create(InfoModelBase.IUPIOModule ioModule, int slot)
        {
			// A module reporting both product type and product code as zero leaves the slot's
			// existing devices untouched.
			if(IsUnknownModule(ioModule))
			{
				return;
			}

			// FindComplexDevice and CreateSimpleUPIODevice compute this same slot-plus-offset
			// value, so the complex device and its children end up sharing one Index.
			int index = slot + UPDeviceTypeConstants.UPSlotZeroIndex;

			IIsa5IODeviceInstance complexIODevInstance = FindComplexDevice(slot);
			if (null != complexIODevInstance)
			{
				RemoveComplexDevice(complexIODevInstance);
			}

			IAcfResource resource = Micro800Utility.GetMicro800Resource();

			// Any module type other than Analog picks the digital complex type.
			string strDevTypeString = ioModule.Type == InfoModelBase.eUPIOAnalogDigital.Analog ? UPDeviceTypeConstants.ComplexDeviceNameAnalog : UPDeviceTypeConstants.ComplexDeviceNameDigital;
			// False asks for a complex (non-simple) type; the lookup yields null when no type of
			// that name exists for this package and driver.
			IIsa5IODevice devType = FindDeviceType(strDevTypeString, false);

			// Takes the first free Order among complex devices and adds the instance to the
			// resource before any OEM values or children are attached.
			complexIODevInstance = CreateComplexIODeviceInstance(resource, devType, index);

			CreateIODeviceOEMParam(complexIODevInstance);

			// Must follow the complex device's creation, because the links made for each child use
			// the parent's Id.
			CreateSimpleUPIODevice(ioModule, slot, complexIODevInstance, resource);
		}

		/// <summary>
		/// A null module is not treated as unknown; only a non-null module with both product type
		/// and product code equal to zero is.
		/// </summary>
		private static bool IsUnknownModule(InfoModelBase.IUPIOModule ioModule)
				=> null != ioModule &&
						ioModule.ProductType == 0 &&
						ioModule.ProductCode == 0;

		/// <summary>
		/// Whether this module can create variables in Embedded UDFB mode
		/// </summary>
		/// <param name="ioModule"></param>
		/// <param name="slot"></param>
		/// <returns></returns>
		public static bool CanCreateVariablesForHSCModule(InfoModelBase.IUPIOModule ioModule, int slot)
		{
			// The physical ID is cut to ushort before the HSC test; both the HSC test and UDFB
			// mode for this slot must hold, and UpdateIOWiringForUP then removes the slot's
			// devices rather than building them.
			if (PPICDConstants.IsUPHSC((ushort)ioModule.PhysicalID) &&
				UPConfigPresenter.Instance.IsConfiguredUDFBMode(slot))
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Walks the board lists of the complex device's type; each board list's simple device
        /// direction picks an input or output child sized by the module's input or output channel
        /// count, and board lists with any other direction are skipped.
        /// </summary>
        public static void CreateSimpleUPIODevice(InfoModelBase.IUPIOModule ioModule, int slot, IIsa5IODeviceInstance complexIODevice, IAcfResource resource)
        {
            IIsa5ComplexInstanceListCollectionProvider isa5resource = resource as IIsa5ComplexInstanceListCollectionProvider;

            foreach (IIsa5BoardList isa5BoardList in complexIODevice.IODevice.BoardLists)
            {
                int boardOrder = isa5BoardList.Order;

                IIsa5IODeviceInstance simpleIODevInstance = null;

                if (Isa5Direction.Input == isa5BoardList.SimpleIODevice.Direction)
                {
                    // The parent index repeats the slot offset used for the complex device, so
                    // FindSimpleDevices can later find this child by its parent's Index.
                    simpleIODevInstance = CreateSimpleUPDeviceInstance(UPDeviceTypeConstants.eInputOutput.input, ioModule.Type,
                                                                        ioModule.NumInputChan, (slot + UPDeviceTypeConstants.UPSlotZeroIndex));
                }
                else if (Isa5Direction.Output == isa5BoardList.SimpleIODevice.Direction)
                {
                    simpleIODevInstance = CreateSimpleUPDeviceInstance(UPDeviceTypeConstants.eInputOutput.output, ioModule.Type,
                                                                        ioModule.NumOutputChan, (slot + UPDeviceTypeConstants.UPSlotZeroIndex));
                }
                else
                {
                    continue;
                }

                if (null != simpleIODevInstance)
                {
                    // The board list's Order becomes the link's Order, placing the child within
                    // its parent.
                    AddComplexInstanceList(isa5resource, complexIODevice, simpleIODevInstance, boardOrder);
                }
            }
        }

        /// <summary>
        /// The device type is looked up by name among simple types for this package and driver,
        /// chosen from direction and analog or digital kind.
        /// </summary>
        public static IIsa5IODeviceInstance CreateSimpleUPDeviceInstance(UPDeviceTypeConstants.eInputOutput inOut,
                                InfoModelBase.eUPIOAnalogDigital analogDigital, int nbOfChannels, int parentIndex)
        {
            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            string deviceTypeName = GetDeviceTypeNameString((int)inOut, analogDigital);

            IIsa5IODevice isa5DeviceType = FindDeviceType(deviceTypeName, true);

            return CreateSimpleIODeviceInstance(resource, isa5DeviceType, (int)inOut, nbOfChannels, parentIndex);
        }

        /// <summary>
        /// The new instance takes parentIndex as its own Index, not a separate number; that shared
        /// Index is the only thing FindSimpleDevices and RemoveSimpleDevices use to find it again.
        /// </summary>
        private static IIsa5IODeviceInstance CreateSimpleIODeviceInstance(IAcfResource resource, IIsa5IODevice isa5DeviceType,
                                                                        int index, int nbOfChannels, int parentIndex)
        {
            IIsa5IODeviceInstanceCollectionProvider isa5resource = resource as IIsa5IODeviceInstanceCollectionProvider;

            IIsa5IODeviceInstance isa5IODevInstance = isa5resource.CreateResourceIODevice();

            // add your own parameters
            isa5IODevInstance.Index = parentIndex;
            isa5IODevInstance.IODevice = isa5DeviceType;
            isa5IODevInstance.NbOfChannels = nbOfChannels;
            isa5IODevInstance.Parent = resource;
            // Simple devices keep Order 0; FindNextOrder looks only at complex devices, so these
            // never take up an order slot.
            isa5IODevInstance.Order = 0;

            for (int i = 0; i < nbOfChannels; i++)
            {
                // Set wiring name and variable name for I/O modules
                string strWiringName = String.Empty;
                string strVarName = String.Empty;
				// The wiring name built here becomes the direct variable's name, and its shape is
				// what NamingRegex parses when the device is removed.
				InitChannelName(isa5IODevInstance.IODevice.Direction,
								isa5IODevInstance.IODevice.DataType.StandardDataType,
								isa5IODevInstance.Index,
								i,
								out strWiringName,
								out strVarName,
								parentIndex);
				// One direct variable is added per channel, so the device's DirectVariables count
				// equals nbOfChannels, which IsSameDevice later compares with the module's channel
				// counts.
				_ = (IIsa5IOSymbol)isa5IODevInstance.AddNewDirectVariable(strWiringName);
			}

            // OEM DATA
            foreach (var oemParameter in isa5IODevInstance.IODevice.OemParameters)
            {
                // Each OEM parameter of the device type gets a value set to its default.
                IIsa5OemParameterValue isa5OemParameterValue = isa5IODevInstance.CreateOemParameterValue();
                isa5OemParameterValue.OemParameter = oemParameter;
                isa5OemParameterValue.Value = oemParameter.Default;
                isa5IODevInstance.OemParameterValues.Add(isa5OemParameterValue);

            }

            // The device is added to the resource only after its channels and OEM values are in
            // place.
            isa5resource.ResourceIODevices.Add(isa5IODevInstance);
            isa5IODevInstance.Order = 0;
            return isa5IODevInstance;
        }

        /// <summary>
        /// Returns the first complex device of this package and driver whose Index is the slot plus
        /// UPSlotZeroIndex, or null when the slot has none.
        /// </summary>
        public static IIsa5IODeviceInstance FindComplexDevice(int slot)
        {
            int index = slot + UPDeviceTypeConstants.UPSlotZeroIndex;
            IIsa5IODeviceInstance device = null;
            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            IIsa5IODeviceInstanceCollectionProvider isaRes = resource as IIsa5IODeviceInstanceCollectionProvider;

            device = isaRes.ResourceIODevices
                .Where(g => false == g.IODevice.IsSimple && g.IODevice.PackageName == Utility.PackageName && g.IODevice.DriverName == Utility.DriverName && g.Index == index)
                .FirstOrDefault();

            if (null != device)
                return device;

            return null;
        }

        /// <summary>
        /// Throws NotSupportedException for an index below UPSlotZeroIndex, that is a negative
        /// slot. The query returned is lazy and reads ResourceIODevices each time it is enumerated;
        /// null stands for no match, and an empty sequence is never returned.
        /// </summary>
        public static IEnumerable<IIsa5IODeviceInstance> FindSimpleDevices(int parentIndex)
        {
            if (parentIndex < UPDeviceTypeConstants.UPSlotZeroIndex)
                throw new NotSupportedException("Index out of range");

            IEnumerable<IIsa5IODeviceInstance> deviceList = null;
            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            IIsa5IODeviceInstanceCollectionProvider isaRes = resource as IIsa5IODeviceInstanceCollectionProvider;

            deviceList = isaRes.ResourceIODevices.Where(g => g.IODevice.IsSimple && g.IODevice.PackageName == Utility.PackageName &&
                                                    g.IODevice.DriverName == Utility.DriverName && g.Index == parentIndex);

            if (deviceList.Count() > 0)
            {
                return deviceList;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when the slot has no complex device, so it can be called for empty slots.
        /// </summary>
        public static void RemoveComplexDevice(int slot)
        {
            IIsa5IODeviceInstance complexIODevInstance = FindComplexDevice(slot);
            if (null != complexIODevInstance)
            {
                RemoveComplexDevice(complexIODevInstance);
            }
        }

        /// <summary>
        /// Throws NotSupportedException for null or simple devices; children are removed before the
        /// parent, so no simple device is left pointing at a removed index.
        /// </summary>
        private static void RemoveComplexDevice(IIsa5IODeviceInstance isa5IODevInstance)
        {
            if (null != isa5IODevInstance && !isa5IODevInstance.IODevice.IsSimple)
            {
                RemoveSimpleDevices(isa5IODevInstance);
                IIsa5IODeviceInstanceCollectionProvider isa5resource = Micro800Utility.GetMicro800Resource() as IIsa5IODeviceInstanceCollectionProvider;
                isa5resource.ResourceIODevices.Remove(isa5IODevInstance);
            }
            else
                throw new NotSupportedException("Complex device is null or not complex");
        }

        /// <summary>
        /// Throws NotSupportedException when the parent is null or is itself simple.
        /// </summary>
        public static void RemoveSimpleDevices(IIsa5IODeviceInstance parent)
        {
            if (null != parent && !parent.IODevice.IsSimple)
            {
                var simpleDevices = FindSimpleDevices(parent.Index);
                if (null != simpleDevices)
                {
                    // ToList snapshots the lazy query, because each RemoveSimpleDevice call
                    // removes from the same ResourceIODevices collection the query reads.
                    foreach (IIsa5IODeviceInstance simpleDev in simpleDevices.ToList())
                    {
                        RemoveSimpleDevice(simpleDev, parent.Index);
                    }
                }
            }
            else
                throw new NotSupportedException("Simple device is null or not simple");
        }

        /// <summary>
        /// Picks the channel variables whose wiring name has a Complex group equal to parentIndex
        /// and whose device direction matches this device's direction. The direction test is needed
        /// because the input and output children share one parent index; without it, removing one
        /// would also strip the other's channels.
        /// </summary>
        private static void RemoveSimpleDevice(IIsa5IODeviceInstance simpleDev, int parentIndex)
        {
            Isa5Direction refDir = simpleDev.IODevice.Direction;

            var variables = Utility.GetAllChannelVariables(c =>
            {
                bool keep = false;
                var wiring = c.Channel.Name;
                var match = NamingRegex.Match(wiring);
                if (null == match)
                {
                    throw new ArgumentException("Invalid ISaGRAF 5 wiring", "wiring");
                }
                // For a wiring name such as "%IX101.1.0" the Complex group is "101". A name that
                // does not fit the pattern gives an unsuccessful match whose group value is empty,
                // so its variable is never selected.
                var complexIndex = match.Groups["Complex"].Value;

                keep = parentIndex.ToString() == complexIndex;

                if (true == keep)
                {
                    var toDelete = c.Channel as IIsa5IOSymbol;
                    keep = toDelete.IODevice.Direction == refDir;
                }

                return keep;
            });

            IIsa5Resource resource = Micro800Utility.GetMicro800Resource() as IIsa5Resource;

            // ToList snapshots the selection before variables are detached and removed.
            foreach (var variable in variables.ToList())
            {
                var channel = variable.Channel as IIsa5IOSymbol;

                // Each variable is detached from the device and has its channel link cleared; only
                // variables that are not of Channel kind are also removed from the resource.
                simpleDev.RemoveDirectVariable(channel);
                channel.Channel = null;

                if (variable.Kind != AcfVariableKind.Channel)
                {
                    resource.Variables.Remove(variable);
                }
            }

            // remove OEM parameters
            {
                // ToList takes a snapshot, because the OEM values are removed from the same
                // collection.
                IIsa5OemParameterValueCollectionProvider oems = simpleDev;

                foreach (var oem in simpleDev.OemParameterValues.ToList())
                {
                    if (null != oem)
                        oems.OemParameterValues.Remove(oem);
                }
            }

            // The link entry is found by the simple device's Id cut to int, the same value
            // AddComplexInstanceList stored. The device itself leaves the resource last.
            RemoveComplexInstanceListSimpleDevice(resource, simpleDev);
            IIsa5IODeviceInstanceCollectionProvider isa5resource = Micro800Utility.GetMicro800Resource() as IIsa5IODeviceInstanceCollectionProvider;
            isa5resource.ResourceIODevices.Remove(simpleDev);
        }

        /// <summary>
        /// Returns null when the resource cannot create an instance, and throws when every order
        /// from 1 to 254 is taken; the channel count is set to the type's maximum.
        /// </summary>
        private static IIsa5IODeviceInstance CreateComplexIODeviceInstance(IAcfResource resource, IIsa5IODevice isa5DeviceType, int index)
        {
            IIsa5IODeviceInstanceCollectionProvider isa5resource = resource as IIsa5IODeviceInstanceCollectionProvider;
            IIsa5IODeviceInstance isa5IODevInstance = isa5resource.CreateResourceIODevice();

            if (isa5IODevInstance == null)
                return null;

            int order = FindNextOrder(isa5resource);

            if (0 == order)
                throw new NotSupportedException("Unable to find free order for new simple device");

            // add your own parameters
            isa5IODevInstance.Index = index;
            isa5IODevInstance.IODevice = isa5DeviceType;
            isa5IODevInstance.NbOfChannels = isa5DeviceType.NbMaxChannel;
            isa5IODevInstance.Parent = resource;

            isa5IODevInstance.Order = order;

            isa5resource.ResourceIODevices.Add(isa5IODevInstance);

            return isa5IODevInstance;
        }

        /// <summary>
        /// Returns the smallest number from 1 to 254 not used as the Order of a complex device, or
        /// 0 when all are used. With orders 1, 2 and 4 in use the result is 3. FirstOrDefault
        /// yields 0 for a missing value, which is never mistaken for a hit because the loop starts
        /// at 1.
        /// </summary>
        private static int FindNextOrder(IIsa5IODeviceInstanceCollectionProvider resIoCollectionProv)
        {
            IEnumerable<int> orderSequence = resIoCollectionProv.ResourceIODevices.Where(el => false == el.IODevice.IsSimple).Select(el => el.Order);
            int order = 0;

            for (int i = 1; i < 255; ++i)
            {
                int found = orderSequence.FirstOrDefault(n => n == i);
                if (0 == found)
                {
                    order = i;
                    break;
                }
            }
            return order;
        }

        /// <summary>
        /// Gives every OEM parameter of the complex device type a value set to its default.
        /// </summary>
        private static void CreateIODeviceOEMParam(IIsa5IODeviceInstance complexDevInstance)
        {
            IIsa5OemParameterValueCollectionProvider complexDevOemParamCollection = complexDevInstance;
            foreach (var oemParameter in complexDevInstance.IODevice.OemParameters)
            {
                IIsa5OemParameterValue isaOemParameterValue = complexDevOemParamCollection.CreateOemParameterValue();
                isaOemParameterValue.Value = oemParameter.Default;
                isaOemParameterValue.OemParameter = oemParameter;
                complexDevOemParamCollection.OemParameterValues.Add(isaOemParameterValue);
            }
        }

        /// <summary>
        /// Returns the first device type in the target's collections that matches simplicity, name,
        /// package and driver, or null when none does.
        /// </summary>
        public static IIsa5IODevice FindDeviceType(string strDevType, bool bIsSimple)
        {
            IIsa5Configuration device = Micro800Utility.GetMicro800Device() as IIsa5Configuration;
            IIsa5Target target = device.Info as IIsa5Target;

            IIsa5IODevice isa5DeviceType = target.GetCollectionsItems<IIsa5IODevice>().FirstOrDefault(
                c => c.IsSimple == bIsSimple && c.Name == strDevType && c.PackageName == Utility.PackageName &&
                c.DriverName == Utility.DriverName);

            return isa5DeviceType;
        }
 
        /// <summary>
        /// Provide the simple device type name for a given direction and kind of module
        /// </summary>
        /// <param name="index"></param>
        /// <param name="analogDigital"></param>
        private static string GetDeviceTypeNameString(int index, InfoModelBase.eUPIOAnalogDigital analogDigital)
        {
            // Any index other than input is treated as output.
            if ((int)UPDeviceTypeConstants.eInputOutput.input == index)
            {
                return analogDigital == InfoModelBase.eUPIOAnalogDigital.Analog ? UPDeviceTypeConstants.SimpleDeviceAnalogInput :
                                                                                    UPDeviceTypeConstants.SimpleDeviceDigitalInput;
            }
            return analogDigital == InfoModelBase.eUPIOAnalogDigital.Analog ? UPDeviceTypeConstants.SimpleDeviceAnalogOutput :
                                                                                 UPDeviceTypeConstants.SimpleDeviceDigitalOutput;
        }

        /// <summary>
        /// Both device Ids are cut to int when stored; nothing is added when the resource creates
        /// no list entry.
        /// </summary>
        private static void AddComplexInstanceList(IIsa5ComplexInstanceListCollectionProvider resource, IIsa5IODeviceInstance parentDev, IIsa5IODeviceInstance simpleDev, int order)
        {
            IIsa5ComplexInstanceList isa5ComplexInstanceList = resource.CreateComplexInstanceList();
            if (null != isa5ComplexInstanceList)
            {
                isa5ComplexInstanceList.RefSpleInstance = (int)simpleDev.Id.ToInt64();
                isa5ComplexInstanceList.RefCpxInstance = (int)parentDev.Id.ToInt64();
                isa5ComplexInstanceList.Order = order;
                resource.AddComplexInstanceList(isa5ComplexInstanceList);
            }
        }

        private static void RemoveComplexInstanceListSimpleDevice(IIsa5ComplexInstanceListCollectionProvider resource, IIsa5IODeviceInstance simpleDev)
        {
            resource.DeleteComplexInstanceList((int)simpleDev.Id.ToInt64());
        }

        /// <summary>
        /// Builds both names from the parent index, data type, direction and channel. For
        /// parentIndex 101, a Bool input and channel 0, the wiring name is "%IX101.1.0", and the
        /// variable name is "_IO_Plugin", then 101 minus UPSlotZeroIndex plus 1, then
        /// "_Digital_Input_1".
        /// </summary>
        public static void InitChannelName(Isa5Direction RefDirection, AcfStandardDataType DataType, int DeviceIndex, int ChannelIndex, out string wiringName, out string varName, int parentIndex)
        {
            wiringName = "%";
            varName = "_IO_";

            // Above 200 adds "Expansion_" with its underscore; above 100 adds "Plugin" and
            // anything lower adds "Embedded", both without one.
            if (parentIndex > 200)
                varName += "Expansion_";
            else if (parentIndex > 100)
                varName += "Plugin";
            else
                varName += "Embedded";


            // The position number is one-based, counted from UPSlotZeroIndex.
            varName += (parentIndex - UPDeviceTypeConstants.UPSlotZeroIndex + 1).ToString() + "_";

            // Only Bool counts as digital; every other data type is named analog.
            if (DataType == AcfStandardDataType.Bool)
                varName += "Digital_";
            else
                varName += "Analog_";

            // A direction that is neither input nor output adds no letter to the wiring name and
            // no direction part to the variable name.
            if (Isa5Direction.Input == RefDirection)
            {
                wiringName += "I";
                varName += "Input_";
            }
            else if (Isa5Direction.Output == RefDirection)
            {
                wiringName += "Q";
                varName += "Output_";
            }

            // Channels are one-based in the variable name but zero-based in the wiring name.
            varName += (ChannelIndex + 1).ToString();

            // Adds a size letter for the data type. A type not listed adds nothing, and the
            // resulting wiring name then fails NamingRegex, which needs exactly one capital letter
            // there.
            switch (DataType)
            {
                case AcfStandardDataType.Bool:
                    wiringName += "X";
                    break;
                case AcfStandardDataType.Byte:
                    wiringName += "B";
                    break;
                case AcfStandardDataType.SInt:
                    wiringName += "B";
                    break;
                case AcfStandardDataType.USInt:
                    wiringName += "B";
                    break;
                case AcfStandardDataType.Word:
                    wiringName += "W";
                    break;
                case AcfStandardDataType.Int:
                    wiringName += "W";
                    break;
                case AcfStandardDataType.UInt:
                    wiringName += "W";
                    break;
                case AcfStandardDataType.DWord:
                    wiringName += "D";
                    break;
                case AcfStandardDataType.DInt:
                    wiringName += "D";
                    break;
                case AcfStandardDataType.UDInt:
                    wiringName += "D";
                    break;
                case AcfStandardDataType.Time:
                    wiringName += "D";
                    break;
                case AcfStandardDataType.LWord:
                    wiringName += "L";
                    break;
                case AcfStandardDataType.LInt:
                    wiringName += "L";
                    break;
                case AcfStandardDataType.ULInt:
                    wiringName += "L";
                    break;
                case AcfStandardDataType.LTime:
                    wiringName += "L";
                    break;
                case AcfStandardDataType.Real:
                    wiringName += "R";
                    break;
                case AcfStandardDataType.LReal:
                    wiringName += "T";
                    break;
                case AcfStandardDataType.Char:
                    wiringName += "S";
                    break;
                case AcfStandardDataType.WChar:
                    wiringName += "U";
                    break;
            }

            // The middle field is "1" for input and "0" for any other direction, giving the Simple
            // group that NamingRegex reads.
            wiringName = wiringName + parentIndex + "." +
                        (Isa5Direction.Input == RefDirection ? "1" : "0") +
                        "." + ChannelIndex;

        }


        // this method is used in Organizer.cs for checking whether it really has changed the module without
        // changing any variables or HDH settings. If this is true, then we do not show variable dialog in Organizer.cs
        internal static bool IsSameDevice(InfoModelBase.IUPIOModule module, int slot)
        {
            // Returns true only when the slot has a complex device of the module's analog or
            // digital type and every child has as many direct variables as the module has input or
            // output channels.
            IIsa5IODeviceInstance curDevInstance = FindComplexDevice(slot);

            if (null == curDevInstance)
                return false;

            var complexName = module.Type == InfoModelBase.eUPIOAnalogDigital.Analog ? UPDeviceTypeConstants.ComplexDeviceNameAnalog : UPDeviceTypeConstants.ComplexDeviceNameDigital;

            var curModName = curDevInstance.IODevice.Name;

            if (curModName != complexName)
                return false;

            // FindSimpleDevices returns null when a complex device has no simple devices.
            var lstSimpleDev = FindSimpleDevices(curDevInstance.Index);

            // A complex device with no children counts as different, so Create rebuilds it.
            if (null == lstSimpleDev)
                return false;

            foreach (var dev in lstSimpleDev)
            {
                // Children that are not input are compared with the module's output channel count.
                if (dev.IODevice.Direction == Isa5Direction.Input)
                {
                    if (dev.DirectVariables.Count != module.NumInputChan)
                        return false;
                }
                else if (dev.DirectVariables.Count != module.NumOutputChan)
                {
                    return false;
                }
            }
            // the first check would have revealed if the module were different. So  just return true if we get here.
            return true;
        }

        private static Regex NamingRegex = new Regex(@"\A%(?<Direction>I|Q)(?<DataType>[A-Z])(?<Complex>\d+)\.?(?<Simple>\d+)\.(?<Channel>\d+)\z");

        /// <summary>
        /// Rebuilds the plug-in module devices from the universal port configuration. UP slots are
        /// numbered from 0. A slot keeps its complex device only if the module is present, the slot
        /// ID is valid and the module cannot create HSC variables. Any other slot has its complex
        /// device removed.
        /// </summary>
        public static void UpdateIOWiringForUP(UniversalPortConfig uniPortConfigObj)
        {
            // A null configuration changes nothing.
            if (uniPortConfigObj != null)
            {
                for (int i = 0; i < uniPortConfigObj.NumberOfUniversalPort; i++)
                {
                    // Slots are passed to Create and the removal methods as zero-based numbers;
                    // those methods add UPSlotZeroIndex themselves.
                    ushort moduleId = uniPortConfigObj.Modules[i].ModuleID;

                    InfoModelBase.IUPIOModule moduleObj = uniPortConfigObj.Modules[i].UPModule as InfoModelBase.IUPIOModule;
                    if ((moduleObj != null) && (moduleId != PPICDConstants.UPPlugIn_SLOT_INVALID) && !CanCreateVariablesForHSCModule(moduleObj, i))
                    {
                        // An unchanged module keeps its existing devices and variables instead of
                        // having them deleted and rebuilt.
                        if (IsSameDevice(moduleObj, i))
                        {
                            continue;
                        }

                        Create(moduleObj, i);
                    }
                    else
                    {
                        // Empty slots, invalid slot IDs and HSC modules in UDFB mode all lose
                        // their complex device; slots that have none are left as they are.
                        RemoveComplexDevice(i);
                    }
                }
            }
        }
    }
}
