using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase
{
    public enum CIPProductID
    {
        DeviceType,
        DisplayName,
        Name,
        ProductCode,
        Revision,
        UniqueKey,
        VendorID,
    }

    public interface IDeviceInfo
    {
        bool IsWorkingConfigDirty { get; set; }
        event System.EventHandler<FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.CIPObjectChangedEventArgs> CIPObjectDataChanged;
        event System.EventHandler ConfigurationRefreshed;
        FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.MB_Server FindObject<T>(System.Guid gUID_MODBUSMAP);
        object/*?*/ Controller { get; set; } // AnnexedFilePort.cs:355
        void AfterImport(string importFile);
        void Initialize(FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID id, string name, string persistenceFileName);
        void Read();
        void Uninitialize();
        void Write();
        void Write(string temp);
        FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.DeviceInfoState CurrentDeviceInfoState { get; set; }
        string UserDefinedConfigName { get; set; }
        event System.EventHandler CIPObjectsRefreshed;
        event System.EventHandler ConfigurationRefreshing;
        event System.EventHandler IsWorkingConfigDirtyChanged;
        event System.EventHandler ModuleAutoDiscovered;
        event System.EventHandler UnInitialized;
    }

    public interface IExpansionIOModule
    {
        int NumInputChan { get; set; }
        int NumOutputChan { get; set; }
        ushort ProductType { get; set; }
        FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.eExpansionIOAnalogDigital Type { get; set; }
    }

    public interface IIOModule
    {
        int ControlOffset { get; set; }
        int InputsOffset { get; set; }
        int NumOfControls { get; set; }
        int NumOfInputs { get; set; }
        int NumOfOutputs { get; set; }
        int NumOfStatus { get; set; }
        int OutputsOffset { get; set; }
        int StatusOffset { get; set; }
    }

    public interface IUPIOModule
    {
        int NumInputChan { get; set; }
        int NumOutputChan { get; set; }
        ushort PhysicalID { get; set; }
        int ProductCode { get; set; }
        int ProductType { get; set; }
        FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.eUPIOAnalogDigital Type { get; set; }
    }

    public enum eUPIOAnalogDigital
    {
        Analog,
    }

    public enum eExpansionIOAnalogDigital
    {
        Analog,
    }
    public enum ControllerMode
    {
        PROGRAM,
        RUN,
    }

    public enum MechSwitchPosition
    {
        RUN,
    }

    public class MajorMinorRevision
    {
        public static object/*?*/ Compare(FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID revision, FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID revision1) { return default; } // ControllerRevisionSelector.cs:50
    }

    public interface ICIPConfigObject
    {
        System.Guid GetGuid();
    }
    public enum DeviceInfoState
    {
        FirmwareFlashCompleted,
    }
}
