/*
 * Keeps the ISaGRAF I/O device instances of the Micro800 resource in step with the configured
 * expansion I/O modules. Each slot gets a complex device instance whose index is the slot plus
 * ExpansionIOSlotZeroIndex, and one simple instance per input or output board list of its type,
 * sharing that index and linked to it by a complex instance list entry holding both ids and the
 * board order. Simple instances carry direct variables named by InitChannelName, and removal and
 * renaming find them again by that index, by parsing the names or by recomputing them.
 * UpdateIOWiringForExpansionIO drives the whole flow: it skips slots whose devices already match
 * the module, rebuilds the others through Create, and removes devices for empty slots. Removal
 * works bottom-up: variables, OEM values, link entry and instance of each simple device go first,
 * then the complex instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.Control.IIsa5IODevices;
using ISaGRAF.Acf.Control;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using ISaGRAF.ISaGRAF5.Control;
using ISaGRAF.ISaGRAF5.DeviceManagement;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.ISaGRAF5;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SELDALOR.Micro800Controller;
using SELDALOR.Logger;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using SELDALOR.IOFramework;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using SELDALOR.Vsx;
using SELDALOR.CCWShellUtilities;

namespace SELDALOR.Micro800CamLibrary
{
    /// <summary>
    /// Keeps no changing state besides the lazily created logger, so each call works on whatever
    /// the current Micro800 resource holds at that moment.
    /// </summary>
    public static class ExpansionIODevice
    {
        #region Variables and Properties

        private static CCWLogger logger;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static CCWLogger Logger
        {
            get
            {
                if (ExpansionIODevice.logger == null)
                {
                    // GetCurrentMethod here is the property getter, so its DeclaringType is this
                    // class and the logger is named after it.
                    ExpansionIODevice.logger = (CCWLogger)CCWLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                }
                return ExpansionIODevice.logger;
            }
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Rebuilds the devices for one slot from scratch: any complex device already at the slot
        /// is removed with its children first, so each index ends with at most one complex instance
        /// from this code.
        /// </summary>
        public static void Create(IExpansionIOModule ioModule, int slot)
        {
            // The slot is 0-based; slot 0 maps to ExpansionIOSlotZeroIndex and each later slot to
            // the next index.
            int parentIndex = slot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex;
            IIsa5IODeviceInstance complexDevInstance = FindComplexDevice(slot);
            if (complexDevInstance != null)
            {
                RemoveComplexDevice(complexDevInstance);
            }

            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            string strDevKind = (ioModule.Type == eExpansionIOAnalogDigital.Analog) ?
                    ExpansionIODeviceTypeConstants.ComplexDeviceNameAnalog : ExpansionIODeviceTypeConstants.ComplexDeviceNameDigital;
            // false restricts the search to complex device types, which carry the board lists read
            // later.
            IIsa5IODevice isa5DeviceType = FindDeviceType(strDevKind, false);

            // The complex instance is added to the resource before its children are made, because
            // the children are linked to its Id and read its type's board lists.
            complexDevInstance = CreateComplexIODeviceInstance(resource, isa5DeviceType, parentIndex);

            CreateIODeviceOEMParam(complexDevInstance);
            CreateSimpleExpansionIODevice(ioModule, slot, complexDevInstance, resource);
        } // Create

        /// <summary>
        /// Creates one simple instance per board list of the complex device's type and links each
        /// to the complex device; a board list whose simple type is neither input nor output yields
        /// no instance.
        /// </summary>
        public static void CreateSimpleExpansionIODevice(IExpansionIOModule ioModule, 
            int slot, IIsa5IODeviceInstance complexIODevice, IAcfResource resource)
        {
            // The resource itself keeps the link entries between complex and simple instances.
            IIsa5ComplexInstanceListCollectionProvider complexInstanceListProvider = resource as IIsa5ComplexInstanceListCollectionProvider;

            IEnumerable<IIsa5BoardList> cpxBoardsList = (complexIODevice.IODevice as IIsa5BoardListCollectionProvider).BoardLists;
            foreach (IIsa5BoardList boardList in cpxBoardsList)
            {
                // The board list's order is copied into the link, so each simple instance keeps
                // the position its type has inside the complex type.
                int order = boardList.Order;
                IIsa5IODeviceInstance simpleIODevice = null;
                if (boardList.SimpleIODevice.Direction == Isa5Direction.Input)
                {
                    // The simple instance takes the same index as its complex parent;
                    // FindSimpleDevices relies on that shared index to find the children.
                    simpleIODevice = CreateSimpleExpansionIODeviceInstance(ExpansionIODeviceTypeConstants.eInputOutput.input,
                        ioModule.Type, ioModule.NumInputChan, slot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex);
                }
                else if (boardList.SimpleIODevice.Direction == Isa5Direction.Output)
                {
                    simpleIODevice = CreateSimpleExpansionIODeviceInstance(ExpansionIODeviceTypeConstants.eInputOutput.output,
                        ioModule.Type, ioModule.NumOutputChan, slot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex);
                }

                if (simpleIODevice != null)
                {
                    AddComplexInstanceList(complexInstanceListProvider, complexIODevice, simpleIODevice, order);
                }
            }
        }

        /// <summary>
        /// Picks the simple device type from direction and analog/digital kind, then creates and
        /// registers an instance of it under parentIndex.
        /// </summary>
        public static IIsa5IODeviceInstance CreateSimpleExpansionIODeviceInstance(
            ExpansionIODeviceTypeConstants.eInputOutput inOut, eExpansionIOAnalogDigital analogDigital, int nbOfChannels, int parentIndex)
        {
            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            string deviceTypeName = GetDeviceTypeNameString((int)inOut, analogDigital);
            IIsa5IODevice isa5DeviceType = FindDeviceType(deviceTypeName, true);
            // The enum value is passed on as an int and only decides whether the input or the
            // output layout is used.
            return CreateSimpleIODeviceInstance(resource, isa5DeviceType, (int)inOut, nbOfChannels, parentIndex);
        }

        /// <summary>
        /// Builds a simple instance, gives it one direct variable per channel, fills its OEM
        /// parameter values with defaults and adds it to the resource.
        /// </summary>
        private static IIsa5IODeviceInstance CreateSimpleIODeviceInstance(
             IAcfResource resource, IIsa5IODevice isa5DeviceType, int index, int nbOfChannels, int parentIndex)
        {

            IIsa5IODeviceInstanceCollectionProvider resourceIoDeviceCollection = resource as IIsa5IODeviceInstanceCollectionProvider;
            IIsa5IODeviceInstance simpleIODevInst = resourceIoDeviceCollection.CreateResourceIODevice();
            // The simple instance reuses the parent's index rather than getting its own.
            simpleIODevInst.Index = parentIndex;
            simpleIODevInst.IODevice = isa5DeviceType;
            simpleIODevInst.NbOfChannels = nbOfChannels;
            simpleIODevInst.Parent = resource;
            simpleIODevInst.Order = 0;

            var ioModuleMgr = GetIOModuleManager();
            // The module lookup takes the instance index minus 200 as its slot number.
            var expansionIOModule = GetExpansionIOModule(ioModuleMgr, simpleIODevInst.Index - 200);
            // When the module manager knows the module, channel numbers come from its offsets;
            // otherwise they run from 0 to nbOfChannels - 1.
            if (expansionIOModule != null)
            {
                int start;
                int number;

                int startingStatus;
                int numStatus;
                // Every value other than input takes the output and control layout.
                if (index == (int)ExpansionIODeviceTypeConstants.eInputOutput.input)
                {
                    // An input device takes the input channels and then the status words, an
                    // output device the output channels and then the control words.
                    start = expansionIOModule.InputsOffset;
                    number = expansionIOModule.NumOfInputs;

                    startingStatus = expansionIOModule.StatusOffset;
                    numStatus = expansionIOModule.NumOfStatus;
                }
                else
                {
                    start = expansionIOModule.OutputsOffset;
                    number = expansionIOModule.NumOfOutputs;

                    startingStatus = expansionIOModule.ControlOffset;
                    numStatus = expansionIOModule.NumOfControls;
                }
                // With InputsOffset 0, NumOfInputs 8, StatusOffset 8 and NumOfStatus 2, this loop
                // makes channels 0 to 7 and the next loop channels 8 and 9, so status words follow
                // the data channels in one numbering.
                for (int channelIndex = start; channelIndex < start + number; channelIndex++)
                {
                    string wiringName = string.Empty;
                    string varName = string.Empty;
                    // Only the wiring name is used; the variable name computed alongside it is
                    // dropped here.
                    InitChannelName(simpleIODevInst.IODevice.Direction, simpleIODevInst.IODevice.DataType.StandardDataType,
                                    simpleIODevInst.Index, channelIndex, out wiringName, out varName, parentIndex);

                    // The wiring name becomes the direct variable's name, which RemoveSimpleDevice
                    // and RenameIOVariables later parse or match.
                    _ = (IIsa5IOSymbol)((IIsa5DirectVariableCollectionProvider)simpleIODevInst).AddNewDirectVariable(wiringName);                    
                }
                for (int statusIndex = startingStatus; statusIndex < startingStatus + numStatus; statusIndex++)
                {
                    string wiringName = string.Empty;
                    string varName = string.Empty;
                    InitChannelName(simpleIODevInst.IODevice.Direction, simpleIODevInst.IODevice.DataType.StandardDataType,
                                    simpleIODevInst.Index, statusIndex, out wiringName, out varName, parentIndex);

                    _ = (IIsa5IOSymbol)((IIsa5DirectVariableCollectionProvider)simpleIODevInst).AddNewDirectVariable(wiringName);
                }
            }
            else
            {
                // Without module data the count passed in sets the channels, numbered from 0.
                for (int i = 0; i < nbOfChannels; i++)
                {
                    string wiringName = string.Empty;
                    string varName = string.Empty;
                    InitChannelName(simpleIODevInst.IODevice.Direction, simpleIODevInst.IODevice.DataType.StandardDataType,
                                    simpleIODevInst.Index, i, out wiringName, out varName, parentIndex);

                    _ = (IIsa5IOSymbol)((IIsa5DirectVariableCollectionProvider)simpleIODevInst).AddNewDirectVariable(wiringName);
                }
            }

            // Every OEM parameter of the simple type gets a value set to that parameter's default.
            foreach (IIsa5OemParameter oemParam in simpleIODevInst.IODevice.OemParameters)
            {
                var oemParamValue = simpleIODevInst.CreateOemParameterValue();
                oemParamValue.OemParameter = oemParam;
                oemParamValue.Value = oemParam.Default;

                simpleIODevInst.OemParameterValues.Add(oemParamValue);
            }

            // Order was already set to 0 above; it is set again below because it has to follow the
            // add.
            resourceIoDeviceCollection.ResourceIODevices.Add(simpleIODevInst);

            //need to set order after adding the object to its parent
            simpleIODevInst.Order = 0;

            return simpleIODevInst;
        }

        /// <summary>
        /// Returns the first complex instance of this package and driver whose index matches the
        /// slot, or null when none does.
        /// </summary>
        public static IIsa5IODeviceInstance FindComplexDevice(int slot)
        {
            int parentIndex = slot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex;

            IIsa5IODeviceInstance filteredDevice = null;

            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            IIsa5IODeviceInstanceCollectionProvider resourceIoDeviceCollection = resource as IIsa5IODeviceInstanceCollectionProvider;
            filteredDevice = resourceIoDeviceCollection.ResourceIODevices.
                Where(el => el.IODevice.IsSimple == false
                    && el.IODevice.PackageName == Utility.PackageName
                    && el.IODevice.DriverName == Utility.DriverName
                    && el.Index == parentIndex
                ).FirstOrDefault();

            if (filteredDevice != null)
            {
                return filteredDevice;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the simple instances of this package and driver sharing the given parent index,
        /// or null rather than an empty sequence when there are none.
        /// </summary>
        public static IEnumerable<IIsa5IODeviceInstance> FindSimpleDevices(int parentIndex)
        {
            // Indexes below the slot-zero index are refused with a logged error and an exception.
            if (parentIndex < ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex)
            {
                Logger.Error("Index out of range");
                throw new NotSupportedException("Index out of range");
            }

            IAcfResource resource = Micro800Utility.GetMicro800Resource();
            IIsa5IODeviceInstanceCollectionProvider resourceIoDeviceCollection = resource as IIsa5IODeviceInstanceCollectionProvider;
            // The query is lazy and is evaluated again over ResourceIODevices each time it is
            // enumerated, so callers that remove or re-index devices copy it with ToList first.
            IEnumerable<IIsa5IODeviceInstance> filteredDevice = resourceIoDeviceCollection.ResourceIODevices.
                Where(el => el.IODevice.IsSimple == true
                    && el.IODevice.PackageName == Utility.PackageName
                    && el.IODevice.DriverName == Utility.DriverName
                    && el.Index == parentIndex
                );
            // Count runs the query once only to choose between returning it and returning null.
            if (filteredDevice.Count() > 0)
            {
                return filteredDevice;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing when the slot has no complex device.
        /// </summary>
        public static void RemoveComplexDevice(int slot)
        {
            var foundDevice = FindComplexDevice(slot);
            if (foundDevice != null)
            {
                RemoveComplexDevice(foundDevice);
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Throws for null or simple instances; otherwise removes every child found by the complex
        /// device's index before the complex instance itself.
        /// </summary>
        private static void RemoveComplexDevice(IIsa5IODeviceInstance isa5IODevInstance)
        {
            if (isa5IODevInstance != null
                && isa5IODevInstance.IODevice.IsSimple != true)
            {
                RemoveSimpleDevices(isa5IODevInstance);

                IIsa5IODeviceInstanceCollectionProvider resourceIoDeviceCollection = (Micro800Utility.GetMicro800Resource())
                    as IIsa5IODeviceInstanceCollectionProvider;
                resourceIoDeviceCollection.ResourceIODevices.Remove(isa5IODevInstance);
            }
            else
            {
                Logger.Error("Complex device is null or not complex");
                throw new NotSupportedException("Complex device is null or not complex");
            }
        }

        /// <summary>
        /// Records the parent-child relation as a link entry holding both instance ids, narrowed to
        /// int, and the board order; if no entry can be created, no link is added.
        /// </summary>
        private static void AddComplexInstanceList(IIsa5ComplexInstanceListCollectionProvider complexInstanceListProvider,
            IIsa5IODeviceInstance parentDev, IIsa5IODeviceInstance simpleDev, int order)
        {
            IIsa5ComplexInstanceList complexInstanceList = complexInstanceListProvider.CreateComplexInstanceList();
            if (complexInstanceList != null)
            {
                complexInstanceList.RefSpleInstance = (int)simpleDev.Id.ToInt64();
                complexInstanceList.RefCpxInstance = (int)parentDev.Id.ToInt64();
                complexInstanceList.Order = order;

                complexInstanceListProvider.AddComplexInstanceList(complexInstanceList);
            }
        }

        private static void RemoveComplexInstanceListSimpleDevice(IIsa5ComplexInstanceListCollectionProvider complexInstanceListProvider,
            IIsa5IODeviceInstance simpleDev)
        {
            // The link is deleted by the simple instance's id alone.
            complexInstanceListProvider.DeleteComplexInstanceList((int)simpleDev.Id.ToInt64());
        }

        /// <summary>
        /// Remove the IO instances in the complex IO device
        /// </summary>
        /// <param name="parent">the complex device object</param>
        public static void RemoveSimpleDevices(IIsa5IODeviceInstance parent)
        {
            // A null or simple parent is logged and rejected with an exception.
            if (parent != null && parent.IODevice.IsSimple != true)
            {
                var simpleDevices = FindSimpleDevices(parent.Index);
                if (simpleDevices != null)
                {
                    // ToList snapshots the lazy query, because each removal changes
                    // ResourceIODevices, which the query reads.
                    foreach (IIsa5IODeviceInstance simpleDev in simpleDevices.ToList())
                    {
                        // The children are matched by index, so every simple device with the
                        // parent's index is removed.
                        RemoveSimpleDevice(simpleDev, parent.Index);
                    }
                }
            }
            else
            {
                Logger.Error("Complex device is null or not complex");
                throw new NotSupportedException("Simple device is null or not simple");
            }
        }

        /// <summary>
        /// Removes the variables wired to this device, its OEM values, its link entry and finally
        /// the instance itself from the resource.
        /// </summary>
        private static void RemoveSimpleDevice(IIsa5IODeviceInstance simpleDev, int parentIndex)
        {
            var direction = simpleDev.IODevice.Direction;
            // Variables are chosen by parsing their channel's wiring name, not by following the
            // simple device's own collection.
            var variables = Utility.GetAllChannelVariables(c =>
            {
                bool isMatch = false;
                string variableName = c.Channel.Name;
                Match match = NamingRegex.Match(variableName);

                if (match == null)
                {
                    throw new ArgumentException("Invalid ISaGRAF 5 wiring", "wiring");
                }
                // Complex holds the digits after the direction and type letters; for "%IX201.1.3"
                // it is "201", compared as text with parentIndex.
                string complex = match.Groups["Complex"].Value;

                isMatch = parentIndex.ToString() == complex;

                if (isMatch)
                {
                    var isa5 = c.Channel as IIsa5IOSymbol;
                    // Input and output devices share one index, so direction tells them apart.
                    isMatch = isa5.IODevice.Direction == direction;
                }

                return isMatch;
            });

            IIsa5Resource resource = Micro800Utility.GetMicro800Resource() as IIsa5Resource;
            // ToList copies the matches, since the loop removes variables from the collection they
            // come from.
            foreach (var variable in variables.ToList())
            {
                // need to cast here to access the standard Remove method
                var isaChannel = variable.Channel as IIsa5IOSymbol;
                ((IIsa5DirectVariableCollectionProvider)simpleDev).RemoveDirectVariable(isaChannel);
                // The symbol's link to its variable is cleared once the direct variable has left
                // the device.
                isaChannel.Channel = null;

                // High speed counter variables stay in the resource's variable list; only their
                // wiring to this device is removed.
                if (variable.Kind != AcfVariableKind.HighSpeedCounter)
                {
                    resource.Variables.Remove(variable);
                }
            }

            // ToList copies the values, since each removal changes the collection they come from.
            foreach (var oemParamVal in simpleDev.OemParameterValues.ToList())
            {
                if (oemParamVal != null)
                {
                    simpleDev.OemParameterValues.Remove(oemParamVal);
                }
            }

            // The link entry is removed before the instance leaves the resource.
            RemoveComplexInstanceListSimpleDevice(resource, simpleDev);

            (Micro800Utility.GetMicro800Resource() as IIsa5IODeviceInstanceCollectionProvider).ResourceIODevices.Remove(simpleDev);
        }

        /// <summary>
        /// Creates and registers a complex instance with the first free order; returns null when
        /// the resource cannot create one, and throws when no order is free.
        /// </summary>
        private static IIsa5IODeviceInstance CreateComplexIODeviceInstance(
            IAcfResource resource, IIsa5IODevice isa5DeviceType, int index)
        {
            IIsa5IODeviceInstanceCollectionProvider resourceIoDeviceCollection = resource as IIsa5IODeviceInstanceCollectionProvider;
            IIsa5IODeviceInstance complexIODevInstance = resourceIoDeviceCollection.CreateResourceIODevice();

            if (complexIODevInstance == null)
            {
                return null;
            }

            int order = FindNextOrder(resourceIoDeviceCollection);
            // FindNextOrder never hands out 0, so 0 here means orders 1 to 254 are all taken.
            if (order == default(int))
            {
                Logger.Error("Unable to find free order for new simple device");
                throw new NotSupportedException("Unable to find free order for new simple device");
            }

            complexIODevInstance.Index = index;
            complexIODevInstance.IODevice = isa5DeviceType;
            // The complex instance takes the maximum channel count of its type.
            complexIODevInstance.NbOfChannels = isa5DeviceType.NbMaxChannel;
            complexIODevInstance.Parent = resource;
            complexIODevInstance.Order = order;

            resourceIoDeviceCollection.ResourceIODevices.Add(complexIODevInstance);

            return complexIODevInstance;
        }

        /// <summary>
        /// Returns the smallest order from 1 to 254 not used by any complex instance in the
        /// resource, whatever its package; with orders 1, 2 and 4 in use it returns 3, and with all
        /// taken it returns 0.
        /// </summary>
        private static int FindNextOrder(IIsa5IODeviceInstanceCollectionProvider resIoCollectionProv)
        {
            var orders = resIoCollectionProv.ResourceIODevices.Where(
                el => el.IODevice.IsSimple == false
                ).Select(el => el.Order);
            int order = default(int);
            // we start at 1 because 0 is default coming from the DK, so order 0 must not be used by any other object
            for (int i = 1; i < 255; i++)
            {
                // FirstOrDefault yields 0 when i is absent, which cannot clash with a used order
                // because i starts at 1.
                int foundOrder = orders.FirstOrDefault(n => n == i);
                if (foundOrder == default(int))
                {
                    order = i;
                    break;
                }
            }
            return order;
        }

        /// <summary>
        /// Gives the complex instance one OEM parameter value per parameter of its type, each set
        /// to that parameter's default.
        /// </summary>
        private static void CreateIODeviceOEMParam(IIsa5IODeviceInstance complexDevInstance)
        {
            IIsa5OemParameterValueCollectionProvider complexDevOemParamCollection = complexDevInstance;
            IEnumerable<IIsa5OemParameter> oemParameters = ((IIsa5OemParameterCollectionProvider)complexDevInstance.IODevice).OemParameters;
            foreach (IIsa5OemParameter oemPara in oemParameters)
            {
                var oemParamValue = complexDevOemParamCollection.CreateOemParameterValue();
                oemParamValue.Value = oemPara.Default;
                oemParamValue.OemParameter = oemPara;
                complexDevOemParamCollection.OemParameterValues.Add(oemParamValue);
            }
        }
        /// <summary>
        /// Searches the target's device types for one of this package and driver with the given
        /// name and simplicity; returns null when none fits.
        /// </summary>
        public static IIsa5IODevice FindDeviceType(string strDevType, bool bIsSimple)
        {
            IIsa5Configuration device = Micro800Utility.GetMicro800Device() as IIsa5Configuration;
            IIsa5Target target = ((IAcfDeviceNode)device).Info as IIsa5Target;

            target.GetCollectionsItems<IIsa5IODevice>();
            var isa5Device = target.GetCollectionsItems<IIsa5IODevice>().FirstOrDefault(
                c => c.IsSimple == bIsSimple
                    && c.Name == strDevType
                    && c.PackageName == Utility.PackageName
                    && c.DriverName == Utility.DriverName);

            return isa5Device;
        }

        /// <summary>
        /// The input value gives the analog or digital input type name; any other value gives the
        /// output type name.
        /// </summary>
        private static string GetDeviceTypeNameString(int index, eExpansionIOAnalogDigital analogDigital)
        {
            if (ExpansionIODeviceTypeConstants.eInputOutput.input == (ExpansionIODeviceTypeConstants.eInputOutput)index)
            {
                return ((eExpansionIOAnalogDigital.Analog == analogDigital)
                    ? ExpansionIODeviceTypeConstants.SimpleDeviceAnalogInput
                    : ExpansionIODeviceTypeConstants.SimpleDeviceDigitalInput);
            }
            else
            {
                return ((eExpansionIOAnalogDigital.Analog == analogDigital)
                    ? ExpansionIODeviceTypeConstants.SimpleDeviceAnalogOutput
                    : ExpansionIODeviceTypeConstants.SimpleDeviceDigitalOutput);
            }
        }

        /// <summary>
        /// Builds a channel's wiring name and variable name. For Input, DigitalBool, parentIndex
        /// 201 and ChannelIndex 3 the wiring name is "%IX201.1.3" and the variable name ends with
        /// "_Digital_Input_4".
        /// </summary>
        public static void InitChannelName(Isa5Direction RefDirection, AcfStandardDataType DataType, int DeviceIndex,
            int ChannelIndex, out string wiringName, out string varName, int parentIndex)
        {
            wiringName = "%";
            varName = "_IO_";

            // Index ranges choose the prefix: above 200 is expansion, 101 to 200 is plug-in, and
            // anything lower is embedded.
            if (parentIndex > 200)
            {
                varName += "Expansion_";
            }
            else if (parentIndex > 100)
            {
                varName += "Plugin";
            }
            else
            {
                varName += "Embedded";
            }
            // The number is 1-based from the slot-zero index: that index gives 1, the next gives
            // 2.
            varName += (parentIndex - ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex + 1).ToString() + "_";

            // Only DigitalBool counts as digital in the variable name; every other type is called
            // analog.
            if (DataType == AcfStandardDataType.DigitalBool)
            {
                varName += "Digital_";
            }
            else
            {
                varName += "Analog_";
            }

            // A direction other than input or output adds no letter to either name.
            if (RefDirection == Isa5Direction.Input)
            {
                wiringName += "I";
                varName += "Input_";
            }
            else
            {
                if (RefDirection == Isa5Direction.Output)
                {
                    wiringName += "Q";
                    varName += "Output_";
                }
            }

            // Variable names number channels from 1 while wiring names keep the 0-based index.
            varName += (ChannelIndex + 1).ToString();

            // The type letter follows the direction letter; AbstractStruct and any type not listed
            // add none.
            switch (DataType)
            {
                case AcfStandardDataType.DigitalBool:       // DIGITAL
                    wiringName += "X";
                    break;
                case AcfStandardDataType.DigitalByte:   // SINT
                case AcfStandardDataType.DigitalUsint: // USINT
                case AcfStandardDataType.DigitalByteMod: // BYTE
                    wiringName += "B";
                    break;
                case AcfStandardDataType.DigitalInt:       // INT
                case AcfStandardDataType.DigitalSint:       // SINT
                case AcfStandardDataType.DigitalWord:    //  WORD
                    wiringName += "W";
                    break;
                case AcfStandardDataType.DigitalDint:       // DINT
                case AcfStandardDataType.DigitalDword:  // DWORD
                case AcfStandardDataType.DigitalTime: // TIME (Not KnowDB)
                case AcfStandardDataType.DigitalUint:              // UINT
                    wiringName += "D";
                    break;
                case AcfStandardDataType.DigitalLint:       // 64-bit value, Long integer
                case AcfStandardDataType.DigitalLreal:      // 64-bit value
                case AcfStandardDataType.DigitalLword:      // 64-bit value, Long Word
                case AcfStandardDataType.DigitalUlint:      // 64-bit value, Unsigned Long integer
                    wiringName += "L";
                    break;
                case AcfStandardDataType.DigitalReal:   // FLOAT
                    wiringName += "R";
                    break;
                case AcfStandardDataType.DigitalContext:
                    wiringName += "T";  // context type 32-bit
                    break;
                case AcfStandardDataType.DigitalString: // STRING
                    wiringName += "S";
                    break;
                case AcfStandardDataType.AnalogWstring:   // New Integer type WSTRING (values 0 to 65,535).
                    wiringName += "U";
                    break;
                case AcfStandardDataType.AbstractStruct:
                default:
                    break;
            }
            // The middle segment is 1 for input and 0 for any other direction.
            wiringName += parentIndex.ToString() + "." +
                ((RefDirection == Isa5Direction.Input) ? "1" : "0") + "." + ChannelIndex.ToString();
        }
        /// <summary>
        /// Rename the IO variables
        /// The convention is to append _1, _2, _3... to the IO variable names
        /// When the I/O of a device is renamed, the _1, _2... is renamed accordingly
        /// Because device name also require index, rename them according to index
        /// </summary>
        /// <param name="ioModule">The expansion IO module</param>
        /// <param name="oldSlot">Slot of the IO to be renamed</param>
        /// <param name="newSlot">New slot</param>
        public static void RenameIOVariables(IExpansionIOModule ioModule, int oldSlot, int newSlot)
        {
            // find the complex device instance
            IIsa5IODeviceInstance complexDevInstance = FindComplexDevice(oldSlot);
            // Throws when the old slot has no complex device; otherwise every simple child and the
            // complex device itself are moved to the new slot's index.
            if (complexDevInstance != null)
            {
                // find simple (children) device instance
                if (false == complexDevInstance.IODevice.IsSimple)
                {
                    // The children are found under the old index, since their Index is only
                    // changed after their channels are renamed.
                    var simpleDevices = FindSimpleDevices(complexDevInstance.Index);
                    if (simpleDevices != null)
                    {
                        // ToList keeps the set fixed while each child's Index changes, which would
                        // otherwise drop it from the lazy query.
                        foreach (IIsa5IODeviceInstance simpleDev in simpleDevices.ToList())
                        {
                            // for every channel in the device, rename its variables
                            for (int channelIndex = 0; channelIndex < simpleDev.NbOfChannels; ++channelIndex)
                            {
                                string oldWiringName = string.Empty;
                                string oldVarName = string.Empty;
                                // Both names are rebuilt from channel 0 up to NbOfChannels - 1,
                                // with the slot mapped to its index in both arguments.
                                InitChannelName(simpleDev.IODevice.Direction, simpleDev.IODevice.DataType.StandardDataType,
                                                oldSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex, channelIndex, out oldWiringName, out oldVarName, oldSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex);

                                string newWiringName = string.Empty;
                                string newVarName = string.Empty;
                                InitChannelName(simpleDev.IODevice.Direction, simpleDev.IODevice.DataType.StandardDataType,
                                                newSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex, channelIndex, out newWiringName, out newVarName, newSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex);

                                Micro800CamLibrary micro800CAM = Micro800CamLibrary.GetMicro800Document();
                                // The new variable name comes from the document's wiring-based
                                // naming, replacing the one InitChannelName produced.
                                newVarName = micro800CAM.MakeNameFromWiringProtocol(newWiringName);

                                var acfVar = simpleDev.DirectVariables;
                                var symbols = acfVar.Cast<IIsa5IOSymbol>();
                                // A symbol is found either by its old wiring name or by its
                                // variable's old name.
                                IIsa5IOSymbol symbol = symbols.FirstOrDefault(
                                    dv => dv.Name == oldWiringName || (dv.SymbolicVariable != null && dv.SymbolicVariable.Name == oldVarName)
                                    );

                                if (symbol != null)
                                {
                                    /// set wiring name before variable name, wiring name must match variable name
                                    /// otherwise setting wiring name will erase variable name
                                    symbol.Name = newWiringName;

                                    // if wiring is NOT done, then we can rename the variable name
                                    // if wiring is done, the compiler will will rename the variable to match the wiring name
                                    if (symbol.IsWired == false
                                        && symbol.SymbolicVariable != null)
                                    {
                                        // Only unwired symbols with a variable get their variable
                                        // renamed here.
                                        symbol.SymbolicVariable.Name = newVarName;
                                    }
                                }
                            }
                            simpleDev.Index = newSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex;
                        }
                    }

                }
                // The complex device moves even when it has no simple children.
                complexDevInstance.Index = (newSlot + ExpansionIODeviceTypeConstants.ExpansionIOSlotZeroIndex);
            }
            else
            {
                Logger.Error("Complex device is null or not complex");
                throw new NotSupportedException("Complex device is null or not complex");
            }
        }

        private static IIOModuleManager GetIOModuleManager()
        {
            // The module manager comes from the shared service provider under the IO module keeper
            // key.
            var moduleKeeper = (IModuleKeeper)CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_IOModuleKeeper);
            return moduleKeeper.IOModuleMgr;
        }

        /// <summary>
        /// Returns the module manager's description of the module configured in a slot, or null
        /// when the slot is above the presenter's current slot count.
        /// </summary>
        private static IIOModule GetExpansionIOModule(IIOModuleManager ioMgr, int slot)
        {
            // Verify the slot number against the number of configured expansion IO slots
            // before accessing the module data structure.
            // Simply "return null" when the verification fails.
            
            if (slot > ExpansionIOPresenter.Instance.NumSlotsProp.GetCurrValue())
            {
                return null;
            }

            // The expansion I/O configuration is the device info object whose GUID matches the
            // expansion I/O config GUID.
            var entry = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj =>
            {
                return configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig;
            });

            IOObjectExpansion module = (IOObjectExpansion)entry.FindModule((uint)slot);

            ExpansionIOConfigElement ioElem = module.ConfigElement;



            // The module is looked up by its vendor, product type, product code and series
            // revision.
            return ioMgr.GetIOModule(null, ioElem.VendorID, ioElem.ProductType, ioElem.ProductCode, ioElem.SeriesRev);
        }

        /// <summary>
        /// Tells whether a channel number falls in a module's status range (direction "I") or
        /// control range (direction "O"); on a hit it sets the name to "ST" or "CO" and the channel
        /// relative to the range start. With StatusOffset 8, NumOfStatus 2 and channel 9, it gives
        /// "ST" and 1; on a miss both ref values stay unchanged.
        /// </summary>
        public static bool IsExpansionStatusOrControlVariable(int slot, int channel, ref string nameString,
            ref int outputChannel, string direction)
        {
            IIOModuleManager ioModuleMgr = GetIOModuleManager();
            var expansionIOModule = GetExpansionIOModule(ioModuleMgr, slot);
            if (expansionIOModule != null)
            {
                if (direction == "I" &&
                    channel >= expansionIOModule.StatusOffset &&
                    channel <= expansionIOModule.StatusOffset + expansionIOModule.NumOfStatus - 1)
                {
                    nameString = "ST";
                    outputChannel = channel - expansionIOModule.StatusOffset;
                    return true;
                }
                else if (direction == "O" &&
                    channel >= expansionIOModule.ControlOffset &&
                    channel <= expansionIOModule.ControlOffset + expansionIOModule.NumOfControls - 1)
                {
                    nameString = "CO";
                    outputChannel = channel - expansionIOModule.ControlOffset;
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Matches a whole wiring name such as "%QW201.0.5": direction letter, one type letter,
        /// then the complex, simple and channel numbers; the dot after the complex number is
        /// optional.
        /// </summary>
        static readonly Regex NamingRegex = new Regex("\\A%(?<Direction>I|Q)(?<DataType>[A-Z])(?<Complex>\\d+)\\.?(?<Simple>\\d+)\\.(?<Channel>\\d+)\\z");

        /// <summary>
        /// Reports whether the slot's devices still fit the module: a complex device of the right
        /// analog or digital type, at least one simple child, channel counts equal to the module's
        /// input or output count, and every direct variable named as the document derives from its
        /// wiring.
        /// </summary>
        internal static bool IsSameDevice(IExpansionIOModule module, int slot)
        {
            string deviceTypeName;

            IIsa5IODeviceInstance complexDev = FindComplexDevice(slot);
            if (complexDev == null)
            {
                return false;
            }

            deviceTypeName = ((module.Type == eExpansionIOAnalogDigital.Analog) ?
            ExpansionIODeviceTypeConstants.ComplexDeviceNameAnalog :
            ExpansionIODeviceTypeConstants.ComplexDeviceNameDigital);

            if (complexDev.IODevice.Name != deviceTypeName)
            {
                return false;
            }

            var simpleDevInstances = FindSimpleDevices(complexDev.Index);
            if (simpleDevInstances == null)
            {
                return false;
            }
            foreach (IIsa5IODeviceInstance simpleDev in simpleDevInstances)
            {

                if (simpleDev.IODevice.Direction == Isa5Direction.Input)
                {
                    // Input children are compared with the input count; every other direction with
                    // the output count.
                    if (simpleDev.NbOfChannels != module.NumInputChan)
                    {
                        return false;
                    }
                }
                else
                {
                    if (simpleDev.NbOfChannels != module.NumOutputChan)
                    {
                        return false;
                    }
                }
                var myChannels = simpleDev.DirectVariables;
                var isa5Channels = myChannels.Cast<IIsa5IOSymbol>();
                // A child without direct variables passes the name check.
                if (isa5Channels != null && isa5Channels.Count() > 0)
                {
                    foreach (IIsa5IOSymbol isa5Channel in isa5Channels)
                    {
                        Micro800CamLibrary micro800CAM = Micro800CamLibrary.GetMicro800Document();
                        if(micro800CAM == null)
                        {
                            // Without a document the names cannot be checked, so the slot counts
                            // as changed.
                            return false;
                        }
                        string symbVariablename = micro800CAM.MakeNameFromWiringProtocol(isa5Channel.Name);
                        // check if names are correct
                        if (symbVariablename != isa5Channel.SymbolicVariable.Name)
                            return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Rebuilds the expansion module devices from the expansion I/O configuration. The
        /// presenter's current slot count sets the range. FindModule is called with 1-based slot
        /// numbers, while the ExpansionIODevice calls use the 0-based index i.
        /// </summary>
        public static void UpdateIOWiringForExpansionIO(ExpansionIOConfig expansionIOConfigObj)
        {
            // A null configuration leaves all devices as they are.
            if (expansionIOConfigObj != null)
            {
                // The loop runs over the presenter's current slot count, so devices in slots
                // beyond it are left alone.
                for (int i = 0; i < ExpansionIOPresenter.Instance.NumSlotsProp.GetCurrValue(); i++)
                {
                    IOObjectExpansion expansionIOModuleObj = expansionIOConfigObj.FindModule((uint)(i + 1)) as IOObjectExpansion;
                    if (expansionIOModuleObj != null)
                    {
                        // A module object is built from the slot's configuration element and data
                        // so it can be compared with the existing devices.
                        var moduleObj = new ExpansionIOModule();
                        int vendorId = expansionIOModuleObj.ConfigElement.VendorID;
                        int productType = expansionIOModuleObj.ConfigElement.ProductType;
                        int productCode = expansionIOModuleObj.ConfigElement.ProductCode;
                        int seriesRev = expansionIOModuleObj.ConfigElement.SeriesRev;
                        int numInputChannels = expansionIOModuleObj.ConfigElement.NumberOfInputChannels;
                        int numOutputChannels = expansionIOModuleObj.ConfigElement.NumberOfOutputChannels;
                        int sizeOfIOData = expansionIOModuleObj.ConfigElement.SizeOfIOData;
                        byte[] data = expansionIOModuleObj.DataElement.Data;

                        moduleObj.Init(vendorId, productType, productCode, seriesRev, numInputChannels, numOutputChannels, sizeOfIOData, data);

                        // Slots whose devices already match are left untouched, keeping their
                        // variables and wiring.
                        if (IsSameDevice(moduleObj, i))
                        {
                            continue;
                        }

                        // Create removes the slot's old devices before building new ones.
                        Create(moduleObj, i);

                        Logger.Info(String.Format("Create complex device for expansion IO module in slot {0}!", i));
                    }
                    else
                    {
                        // An empty slot has its devices removed; this does nothing when there are
                        // none.
                        RemoveComplexDevice(i);

                        // The logged slot number is the 0-based loop index.
                        Logger.Info(String.Format("Remove complex device for expansion IO module in slot {0}!", i));
                    }
                }
            }
        }

        #endregion
    }
}
