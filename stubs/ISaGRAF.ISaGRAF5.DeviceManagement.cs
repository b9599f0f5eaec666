using System;

namespace ISaGRAF.ISaGRAF5.DeviceManagement
{
    public interface IIsa5ComplexInstanceListCollectionProvider
    {
        void AddComplexInstanceList(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5ComplexInstanceList compinst);
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5ComplexInstanceList CreateComplexInstanceList();
        void DeleteComplexInstanceList(int arg0);
    }

    public interface IIsa5IODevice
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5BoardList> BoardLists { get; set; }
        object/*?*/ DataType { get; set; } // ExpansionIODevice.cs:173
        ISaGRAF.ISaGRAF5.DeviceManagement.Isa5Direction Direction { get; set; }
        bool IsSimple { get; set; }
        string Name { get; set; }
        int NbMaxChannel { get; set; }
        System.Collections.Generic.IEnumerable<ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5OemParameter> OemParameters { get; set; }
    }

    public interface IIsa5IODeviceInstance
    {
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IOSymbol AddNewDirectVariable(string strWiringName);
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5OemParameterValue CreateOemParameterValue();
        void RemoveDirectVariable(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IOSymbol channel);
        int Index { get; set; }
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IODevice IODevice { get; set; }
        int NbOfChannels { get; set; }
        int Order { get; set; }
        ISaGRAF.Acf.Control.IAcfResource Parent { get; set; }
        object/*?*/ DirectVariables { get; set; } // ExpansionIODevice.cs:663
        object/*?*/ Id { get; set; } // ExpansionIODevice.cs:321
        object/*?*/ OemParameterValues { get; set; } // ExpansionIODevice.cs:210
    }

    public interface IIsa5IODeviceInstanceCollectionProvider
    {
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IODeviceInstance CreateResourceIODevice();
        object/*?*/ ResourceIODevices { get; set; } // ExpansionIODevice.cs:215
    }

    public enum Isa5Direction
    {
        Input,
        Output,
    }

    public interface IIsa5TargetCustomInvoke
    {
    }

    public interface IIsa5TargetCustomQuery
    {
    }
    public interface IIsa5BoardList
    {
        int Order { get; set; }
        object/*?*/ SimpleIODevice { get; set; } // ExpansionIODevice.cs:92
    }

    public interface IIsa5BoardListCollectionProvider
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5BoardList> BoardLists { get; set; }
    }

    public interface IIsa5ComplexInstanceList
    {
        int Order { get; set; }
        int RefCpxInstance { get; set; }
        int RefSpleInstance { get; set; }
    }

    public interface IIsa5DirectVariableCollectionProvider
    {
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IOSymbol AddNewDirectVariable(string wiringName);
        void RemoveDirectVariable(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5IOSymbol isaChannel);
    }

    public interface IIsa5IOSymbol
    {
        bool IsWired { get; set; }
        string Name { get; set; }
        object/*?*/ Channel { get; set; } // ExpansionIODevice.cs:401
        object/*?*/ SymbolicVariable { get; set; } // ExpansionIODevice.cs:678
    }

    public interface IIsa5OemParameter
    {
        object/*?*/ Default { get; set; } // ExpansionIODevice.cs:208
    }

    public interface IIsa5OemParameterCollectionProvider
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5OemParameter> OemParameters { get; set; }
    }

    public interface IIsa5OemParameterValue
    {
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5OemParameter OemParameter { get; set; }
        object/*?*/ Value { get; set; } // ExpansionIODevice.cs:208
    }

    public interface IIsa5OemParameterValueCollectionProvider
    {
        ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5OemParameterValue CreateOemParameterValue();
        object/*?*/ OemParameterValues { get; set; } // ExpansionIODevice.cs:487
    }

    public interface IIsa5Target
    {
        void GetCollectionsItems<T>();
    }

    public interface IIsa5TargetExecution
    {
        object/*?*/ Download { get; set; } // ControllerConnectionEventHandler.cs:63
        object/*?*/ OnlineChange { get; set; } // ControllerConnectionEventHandler.cs:96
        object/*?*/ Upload { get; set; } // ControllerConnectionEventHandler.cs:81
    }

    public class Isa5MissingEmbeddedFileException
    {
    }
}
