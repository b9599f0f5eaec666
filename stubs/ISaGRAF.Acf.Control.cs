using System;

namespace ISaGRAF.Acf.Control
{
    public enum AcfStandardDataType
    {
        AbstractStruct,
        AnalogWstring,
        Bool,
        Byte,
        Char,
        DigitalBool,
        DigitalByte,
        DigitalByteMod,
        DigitalContext,
        DigitalDint,
        DigitalDword,
        DigitalInt,
        DigitalLint,
        DigitalLreal,
        DigitalLword,
        DigitalReal,
        DigitalSint,
        DigitalString,
        DigitalTime,
        DigitalUint,
        DigitalUlint,
        DigitalUsint,
        DigitalWord,
        DInt,
        DWord,
        Int,
        LInt,
        LReal,
        LTime,
        LWord,
        Real,
        SInt,
        Time,
        UDInt,
        UInt,
        ULInt,
        USInt,
        WChar,
        Word,
    }

    public interface IAcfConfiguration
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.Acf.Control.IAcfResource> Resources { get; set; }
        string Name { get; set; }
    }

    public interface IAcfResource
    {
        string Name { get; set; }
        object/*?*/ Parent { get; set; } // ControllerConnectionEventHandler.cs:861
    }

    public interface IAcfPou
    {
        ISaGRAF.Acf.Core.Authoring.IAcfNotifyChange Variables { get; set; }
    }

    public interface IAcfVariable
    {
        object/*?*/ Name { get; set; } // Micro800CamLibrary.cs:290
    }
    public enum AcfVariableKind
    {
        Channel,
        HighSpeedCounter,
    }

    public interface IAcfConfigurationCollectionProvider
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.Acf.Control.IAcfConfiguration> Configurations { get; set; }
        object/*?*/ CreateConfiguration(); // OptimusControllerNodeType.cs:181
    }

    public interface IAcfPouCollectionProvider
    {
        object/*?*/ Pous { get; set; } // OptimusControllerNode.cs:269
    }

    public interface IAcfResourceCollectionProvider
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.Acf.Control.IAcfResource> Resources { get; set; }
        object/*?*/ CreateResource(); // OptimusControllerNodeType.cs:226
    }

    public interface IAcfVariableCollectionProvider
    {
        System.Collections.Specialized.INotifyCollectionChanged Variables { get; set; }
    }
}
