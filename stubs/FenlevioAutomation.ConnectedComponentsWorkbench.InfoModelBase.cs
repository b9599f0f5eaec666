// Stand-in for the workbench's device information contracts (FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase): product IDs, revisions, the device info and I/O module descriptions.
using System;
using System.Collections.Generic;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using SELDALOR.Micro800Controller;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase
{
    // Identifies a controller product: CIP identity plus the catalog names of the product.
    public class CIPProductID
    {
        public ushort VendorID { get; set; }

        public ushort DeviceType { get; set; }

        public ushort ProductCode { get; set; }

        public MajorMinorRevision Revision { get; set; } = new MajorMinorRevision();

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string UniqueKey { get; set; }
    }

    public class MajorMinorRevision
    {
        public MajorMinorRevision()
        {
        }

        public MajorMinorRevision(ushort majorRev, ushort minorRev)
        {
            MajorRev = majorRev;
            MinorRev = minorRev;
        }

        public ushort MajorRev { get; set; }

        public ushort MinorRev { get; set; }

        // Orders by major, then minor revision; a null revision sorts first.
        public static int Compare(MajorMinorRevision revision1, MajorMinorRevision revision2)
        {
            if (ReferenceEquals(revision1, revision2))
            {
                return 0;
            }

            if (revision1 == null)
            {
                return -1;
            }

            if (revision2 == null)
            {
                return 1;
            }

            int result = revision1.MajorRev.CompareTo(revision2.MajorRev);
            return result != 0 ? result : revision1.MinorRev.CompareTo(revision2.MinorRev);
        }
    }

    public interface ICIPConfigObject
    {
        Guid GetGuid();
    }

    public interface IDeviceInfo
    {
        event EventHandler<CIPObjectChangedEventArgs> CIPObjectDataChanged;

        event EventHandler CIPObjectsRefreshed;

        event EventHandler ConfigurationRefreshing;

        event EventHandler ConfigurationRefreshed;

        event EventHandler IsWorkingConfigDirtyChanged;

        event EventHandler ModuleAutoDiscovered;

        event EventHandler UnInitialized;

        IMicro800Controller Controller { get; }

        bool IsWorkingConfigDirty { get; set; }

        DeviceInfoState CurrentDeviceInfoState { get; set; }

        string UserDefinedConfigName { get; set; }

        T FindObject<T>(Func<T, bool> predicate) where T : class, ICIPConfigObject;

        T FindObject<T>(Guid guid) where T : class, ICIPConfigObject;

        void Initialize(CIPProductID id, string name, string persistenceFileName);

        void Uninitialize();

        void Read();

        void Write();

        void Write(string fileName);

        void AfterImport(string importFile);
    }

    public enum DeviceInfoState
    {
        None,
        FirmwareFlashCompleted,
    }

    public enum ControllerMode
    {
        PROGRAM,
        RUN,
    }

    public enum MechSwitchPosition
    {
        PROGRAM,
        RUN,
    }

    public enum eUPIOAnalogDigital
    {
        Analog,
        Digital,
    }

    public enum eExpansionIOAnalogDigital
    {
        Analog,
        Digital,
    }

    // Point layout of an I/O module: where its inputs, outputs, status and control points start.
    public interface IIOModule
    {
        int InputsOffset { get; }

        int NumOfInputs { get; }

        int OutputsOffset { get; }

        int NumOfOutputs { get; }

        int StatusOffset { get; }

        int NumOfStatus { get; }

        int ControlOffset { get; }

        int NumOfControls { get; }
    }

    public interface IExpansionIOModule
    {
        int NumInputChan { get; }

        int NumOutputChan { get; }

        ushort ProductType { get; }

        eExpansionIOAnalogDigital Type { get; }
    }

    public interface IUPIOModule
    {
        ushort PhysicalID { get; }

        int ProductType { get; }

        int ProductCode { get; }

        int NumInputChan { get; }

        int NumOutputChan { get; }

        eUPIOAnalogDigital Type { get; }
    }
}
