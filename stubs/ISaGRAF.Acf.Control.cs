// Stand-in for the control-model contracts of the workbench (ISaGRAF.Acf.Control): configurations, resources, POUs, variables and their collection providers.
using System;
using System.ComponentModel;
using ISaGRAF.Acf.Core.Authoring;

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

    public enum AcfVariableKind
    {
        Channel,
        HighSpeedCounter,
    }

    public interface IAcfResourceCollectionProvider
    {
        IAcfCollection<IAcfResource> Resources { get; }

        IAcfResource CreateResource();
    }

    public interface IAcfConfigurationCollectionProvider
    {
        IAcfCollection<IAcfConfiguration> Configurations { get; }

        IAcfConfiguration CreateConfiguration();
    }

    public interface IAcfPouCollectionProvider
    {
        IAcfCollection<IAcfPou> Pous { get; }
    }

    public interface IAcfVariableCollectionProvider
    {
        IAcfCollection<IAcfVariable> Variables { get; }
    }

    public interface IAcfConfiguration : IAcfElement, IAcfNamedPart, IAcfResourceCollectionProvider, INotifyPropertyChanged
    {
        // The document the configuration is stored in, if any.
        IAcfDocument Document { get; }
    }

    public interface IAcfResource : IAcfElement, IAcfNamedPart
    {
    }

    public interface IAcfPou : IAcfElement, IAcfNamedPart, IAcfVariableCollectionProvider
    {
    }

    // An I/O point a variable can be wired to.
    public interface IAcfChannel : IAcfNamedPart
    {
    }

    public interface IAcfVariable : IAcfElement, IAcfNamedPart
    {
        IAcfChannel Channel { get; set; }

        AcfVariableKind Kind { get; set; }
    }

    // A program organisation unit and its local variables.
    public class AcfPou : IAcfPou
    {
        public AcfPou()
        {
            Variables = new AcfCollection<IAcfVariable>(this);
        }

        public string Name { get; set; }

        public IAcfElement Parent { get; set; }

        public IAcfElement Root
        {
            get { return Parent != null ? Parent.Root : this; }
        }

        public IAcfCollection<IAcfVariable> Variables { get; }
    }

    // A variable; a change of its name is notified.
    public class AcfVariable : IAcfVariable, INotifyPropertyChanged
    {
        private string name;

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

        public IAcfChannel Channel { get; set; }

        public AcfVariableKind Kind { get; set; }
    }

    public interface IAcfRmdStatusQuerier
    {
        bool IsInRmd();

        bool IsExecuteUploadDownloadByEnterRmc();

        bool IsRmcSupported();

        bool IsRmcAvailable();
    }
}
