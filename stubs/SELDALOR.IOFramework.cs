using System;

namespace SELDALOR.IOFramework
{
    public class CCWModuleCatalog
    {
    }

    public interface IIOModuleManager
    {
        object/*?*/ GetIOModule(object/*?*/ arg0, object/*?*/ vendorID, object/*?*/ productType, object/*?*/ productCode, object/*?*/ seriesRev); // ExpansionIODevice.cs:732
        void OnConfiguraionChanged(SELDALOR.IOFramework.ModuleType uPM);
    }

    public interface IModuleKeeper
    {
        SELDALOR.IOFramework.IIOModuleManager IOModuleMgr { get; set; }
    }

    public enum ModuleType
    {
        NEO,
        UPM,
    }
}
