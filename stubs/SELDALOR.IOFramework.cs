// Stand-in for the I/O module framework (SELDALOR.IOFramework): the module keeper contract and a module manager that looks modules up by identity.
using System;
using System.Collections.Generic;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;

namespace SELDALOR.IOFramework
{
    public enum ModuleType
    {
        NEO,
        UPM,
    }

    public class CCWModuleCatalog
    {
    }

    public interface IModuleKeeper
    {
        IIOModuleManager IOModuleMgr { get; }
    }

    public interface IIOModuleManager
    {
        IIOModule GetIOModule(ushort? upModuleID, ushort vendorID, ushort productType, ushort productCode, ushort seriesRev);

        void OnConfiguraionChanged(ModuleType moduleType);
    }

    // Holds the module descriptions registered with it and hands them back by identity.
    public class IOModuleManager : IIOModuleManager
    {
        private readonly Dictionary<Tuple<ushort?, ushort, ushort, ushort, ushort>, IIOModule> modules =
            new Dictionary<Tuple<ushort?, ushort, ushort, ushort, ushort>, IIOModule>();

        public IOModuleManager(IModuleKeeper keeper)
        {
            Keeper = keeper;
        }

        public event EventHandler<ModuleConfigurationChangedEventArgs> ConfigurationChanged;

        public IModuleKeeper Keeper { get; }

        public void RegisterIOModule(ushort? upModuleID, ushort vendorID, ushort productType, ushort productCode, ushort seriesRev, IIOModule module)
        {
            modules[Tuple.Create(upModuleID, vendorID, productType, productCode, seriesRev)] = module;
        }

        // Null when no module with that identity was registered.
        public IIOModule GetIOModule(ushort? upModuleID, ushort vendorID, ushort productType, ushort productCode, ushort seriesRev)
        {
            IIOModule module;
            return modules.TryGetValue(Tuple.Create(upModuleID, vendorID, productType, productCode, seriesRev), out module) ? module : null;
        }

        public void OnConfiguraionChanged(ModuleType moduleType)
        {
            ConfigurationChanged?.Invoke(this, new ModuleConfigurationChangedEventArgs(moduleType));
        }
    }

    public class ModuleConfigurationChangedEventArgs : EventArgs
    {
        public ModuleConfigurationChangedEventArgs(ModuleType moduleType)
        {
            ModuleType = moduleType;
        }

        public ModuleType ModuleType { get; }
    }
}
