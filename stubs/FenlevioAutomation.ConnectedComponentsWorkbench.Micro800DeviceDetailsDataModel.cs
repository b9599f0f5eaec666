using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel
{
    public class CIPObjectChangedEventArgs : EventArgs
    {
    }

    public class ExpansionIOAutoConfig
    {
        public int NumberOfObjects { get; set; }
        public object/*?*/ ExpansionIOAutoStructureElements { get; set; } // CCWModuleKeeper.cs:870
        public object/*?*/ IOObjectAutoStructureElements { get; set; } // CCWModuleKeeper.cs:873
    }

    public class ExpansionIOConfig
    {
        public ushort GetModuleCount(ushort vendorID, ushort prodType, ushort prodCode, ushort revision) { return default; }
        public static ushort GetNEOModuleID(uint arg0) { return default; }
        public System.Collections.Generic.IEnumerable<FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.IOObject> ExpansionIOConfigs { get; set; }
        public event System.EventHandler<FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.NEOConfigChangedEventArgs> ConfigurationChanged;
        public object/*?*/ FindModule(uint slot) { return default; } // DeviceWindow.cs:513
    }

    public class UniversalPortConfig
    {
        public ushort GetModuleCount(ushort? upModuleID, ushort vendorID, ushort revision, bool arg3) { return default; }
        public event System.EventHandler<FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.UPMConfigChangedEventArgs> ConfigurationChanged;
        public object/*?*/ Modules { get; set; } // DeviceWindow.cs:181
    }

    public interface IOConfig
    {
        object/*?*/ FindModule(object/*?*/ eTypeUP, int arg1); // CCWModuleKeeper.cs:565
        ushort GetModuleID(object/*?*/ eTypeUP, uint slot); // CCWModuleKeeper.cs:765
    }

    public class NEOConfigChangedEventArgs : EventArgs
    {
        public object ModuleObject { get; set; }
        public int? NewSlot { get; set; }
        public int? OldSlot { get; set; }
        public System.Collections.Generic.IList<FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.NEOConfigChangedEventArgs.SlidingAction> SlidingActions { get; set; }
        AddNew,
        Discard,
        Insert,
        InsertNew,
        Move,
        MoveInsert,
        AddNew,
        Discard,
        Insert,
        InsertNew,
        Move,
        MoveInsert,
        AddNew,
        Discard,
        Insert,
        InsertNew,
        Move,
        MoveInsert,
        AddNew,
        Discard,
        Insert,
        InsertNew,
        Move,
        MoveInsert,
        public enum eOperationType { }
        public SlidingAction(int arg0, int logicalSlotIndex) { }
        public int NewSlot { get; set; }
        public int OldSlot { get; set; }
        public SlidingAction(int arg0, int logicalSlotIndex) { }
        public object NewSlot { get; set; }
        public int OldSlot { get; set; }
        public SlidingAction(int arg0, int logicalSlotIndex) { }
        public object NewSlot { get; set; }
        public int OldSlot { get; set; }
        public SlidingAction(int arg0, int logicalSlotIndex) { }
        public object NewSlot { get; set; }
        public int OldSlot { get; set; }
        public class SlidingAction { }
        public FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.NEOConfigChangedEventArgs.eOperationType OperationType { get; set; }
    }

    public class UPMConfigChangedEventArgs : EventArgs
    {
        public bool IsUpIOModule { get; set; }
        public int Slot { get; set; }
    }
    public class DeviceInfo
    {
        public static void AdHocUploadCIPObject(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.EthernetLinkObject deviceValue) { }
        public static bool GetEthernetSettingsChange(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.EthernetLinkObject deviceValue, FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.EthernetLinkObject ccwValue, out bool result, out string changedEthernetInfo) { result = default; changedEthernetInfo = default; return default; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo Instance { get; set; }
        public object/*?*/ FindObject<T>(System.Guid gUID_Identify) { return default; } // OptimusControllerNode.cs:216
        public object/*?*/ FindObject(object/*?*/ gUID_EthernetLink, ushort maxValue) { return default; } // CcwVsxPackage.cs:958
        public SELDALOR.Micro800Controller.IMicro800Controller Controller { get; set; }
        public bool Initialized { get; set; }
    }

    public class DevicePreferenceManager
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DevicePreferenceManager Instance { get; set; }
        public object/*?*/ DevicePreferences { get; set; } // Micro800MenuCommandService.cs:1378
    }

    public class EthernetLinkObject
    {
    }

    public class TCPIPObject
    {
    }

    public class ExpansionIOAutoConfigurationStructureElement
    {
        public ushort ModuleNumber { get; set; }
        public ushort ProductCode { get; set; }
        public ushort ProductType { get; set; }
        public ushort SeriesRevision { get; set; }
        public ushort VendorID { get; set; }
    }

    public class ExpansionIOConfigElement
    {
        public ushort ModuleID { get; set; }
        public bool IsOptionalModule { get; set; }
        public int NumberOfInputChannels { get; set; }
        public int NumberOfOutputChannels { get; set; }
        public int ProductCode { get; set; }
        public int ProductType { get; set; }
        public int SeriesRev { get; set; }
        public int SizeOfIOData { get; set; }
        public int VendorID { get; set; }
    }

    public interface IOObject
    {
        int GetSlotID();
        object/*?*/ GetConfigElement(); // CCWModuleKeeper.cs:778
    }

    public interface IOObjectExpansion
    {
        FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.ExpansionIOConfigElement ConfigElement { get; set; }
        object/*?*/ DataElement { get; set; } // DeviceWindow.cs:527
    }

    public interface IOObjectStructureElement
    {
        object/*?*/ eIOType { get; set; } // CCWModuleKeeper.cs:565
    }

    public interface IOObjectUP
    {
        object/*?*/ ConfigElement { get; set; } // CCWModuleKeeper.cs:688
    }

    public class MB_Server
    {
        public void InitializeMapping() { }
        public FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.IOObjectExpansion FindModule(uint arg0) { return default; }
    }

    public class PowerSupplyObjectExpansion
    {
    }

    public class UPModuleConfig
    {
        public object/*?*/ UPModule { get; set; } // CCWModuleKeeper.cs:509
    }

    public class ExpansionIOModule
    {
        public void Init(bool isOptionalModule, int vendorID, int productType, int productCode, int seriesRev, int numberOfInputChannels, int numberOfOutputChannels, int sizeOfIOData, byte[] data) { }
    }

    public interface IOModuleManagerCreator
    {
        SELDALOR.IOFramework.IIOModuleManager CreateIOModuleManager(SELDALOR.IOFramework.IModuleKeeper keeper);
    }

    public class IdentityObject
    {
        public string Assigned_Name { get; set; }
    }
    public static class ExpansionIOUtility
    {
        public static int GetExpansionIOLogicalSlotIndex(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.ExpansionIOConfig expansionConfig, int slotIndex) { return default; }
        public static int GetPowerSupplyCountBeforeTargetSlotId(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.ExpansionIOConfig expansionConfig, int physicalOldSlotIndex) { return default; }
        public static bool IsExpansionPowerSupply(ushort arg0) { return default; }
        public static int GetExpansionIOPhysicalSlotIndex(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.ExpansionIOConfig expansionConfig, object/*?*/ newSlot) { return default; } // DeviceWindow.cs:492
    }

    public static class MappingUtility
    {
        public static void ClearTargetFile() { }
        public static void ExportMBConfiguration(string temp) { }
        public static bool SkipSaveToFileDuringExport { get; set; }
    }
}
