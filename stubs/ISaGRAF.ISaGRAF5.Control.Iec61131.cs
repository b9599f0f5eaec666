using System;

namespace ISaGRAF.ISaGRAF5.Control.Iec61131
{
    public interface IIsa5Library
    {
        System.Collections.Generic.IEnumerable<ISaGRAF.Acf.Control.IAcfConfiguration> Configurations { get; set; }
    }

    public class Isa5Library
    {
        public Isa5Library(System.IServiceProvider host) { }
        protected virtual void Dispose(bool disposing) { }
        protected virtual string GetOpcdaUri() { return default; }
        protected virtual object GetServiceCustomCore(System.Type serviceType) { return default; }
        public virtual string MakeNameFromWiringProtocol(string wiring) { return default; }
        public static void NotifyPropertyChanged(string arg0) { }
        protected virtual void OnBeforeDebugLaunchCore() { }
        protected virtual void SaveProject(System.IO.FileInfo projectFile, bool isChangeFile) { }
        public System.Collections.Generic.IEnumerable<ISaGRAF.Acf.Control.Network.IAcfDeviceInfo> DeviceInfos { get; set; }
    }

    public class Isa5Configuration
    {
    }
    public interface IIsa5Configuration
    {
        string Name { get; set; }
        ISaGRAF.Acf.Core.Authoring.IAcfElement Parent { get; set; }
        object/*?*/ Info { get; set; } // UPIODevice.cs:417
    }

    public interface IIsa5Resource
    {
        object/*?*/ Variables { get; set; } // ExpansionIODevice.cs:405
    }

    public interface IIsa5Variable
    {
        void SetUserAddressFlag(int arg0, bool arg1);
    }

    public class Isa5Resource
    {
        public string Name { get; set; }
        public ISaGRAF.Acf.Core.Authoring.IAcfElement Parent { get; set; }
    }

    public class Isa5DirectVariable
    {
        public static void ValidateWiringProtocol(string wiring) { }
    }
}
