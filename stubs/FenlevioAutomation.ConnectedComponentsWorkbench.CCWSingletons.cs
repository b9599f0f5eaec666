// Stand-in for the workbench's service locator and bridge manager (FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons): registered services and bridged values kept in memory.
using System;
using System.Collections.Generic;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131.Aam;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons
{
    // Service locator: services are registered under a string key and handed back by that key.
    public class CCWSingleton
    {
        public const string Provider_IOModuleKeeper = "Provider_IOModuleKeeper";
        public const string Provider_CCWShellUtilities = "Provider_CCWShellUtilities";

        private readonly Dictionary<string, object> serviceProviders = new Dictionary<string, object>();
        // The device info of the open project is the data model's one, until a host sets another.
        private IDeviceInfo deviceInfo = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo.Instance;

        public static CCWSingleton Instance { get; } = new CCWSingleton();

        // Registering a key again replaces the previous provider.
        public void AddServiceProvider(string key, object provider)
        {
            this.serviceProviders[key] = provider;
        }

        public void RemoveServiceProvider(string key)
        {
            this.serviceProviders.Remove(key);
        }

        public object GetServiceProvider(string key)
        {
            object provider;
            return key != null && this.serviceProviders.TryGetValue(key, out provider) ? provider : null;
        }

        public void SetDeviceInfo(IDeviceInfo info)
        {
            this.deviceInfo = info;
        }

        public IDeviceInfo GetDeviceInfo()
        {
            return this.deviceInfo;
        }

        public CCWBridgeManager GetCCWBridgeManager()
        {
            return CCWBridgeManager.Instance;
        }

        public ICCWBridgeManagerServer GetCCWBridgeManagerServer()
        {
            return CCWBridgeManager.Instance;
        }
    }

    public interface ICCWBridgeManagerServer
    {
        void AddBridgedObject(string key, BridgedObject bridgedObject, Action<object> setter = null);

        void SetValue(string key, object value);
    }

    public class BridgedObjectUpdatedEventArgs : EventArgs
    {
        public BridgedObjectUpdatedEventArgs(string key)
        {
            this.Key = key;
        }

        public string Key { get; }
    }

    // Keeps the bridged objects by key. A value set on a key goes to the setter given at
    // registration, or, without one, into a cached slot.
    public class CCWBridgeManager : ICCWBridgeManagerServer
    {
        private readonly Dictionary<string, BridgedObject> bridgedObjects = new Dictionary<string, BridgedObject>();
        private readonly Dictionary<string, Action<object>> setters = new Dictionary<string, Action<object>>();

        public static CCWBridgeManager Instance { get; } = new CCWBridgeManager();

        public Microsoft.VisualStudio.Shell.ErrorListProvider ErrorListProvider { get; set; }

        // Raised by Update, so listeners re-read the value of the key.
        public event EventHandler<BridgedObjectUpdatedEventArgs> BridgedObjectUpdated;

        public void AddBridgedObject(string key, BridgedObject bridgedObject, Action<object> setter = null)
        {
            this.bridgedObjects[key] = bridgedObject;
            if (setter != null)
            {
                this.setters[key] = setter;
            }
            else
            {
                this.setters.Remove(key);
            }
        }

        public bool Contains(string key)
        {
            return key != null && this.bridgedObjects.ContainsKey(key);
        }

        public object GetValue(string key)
        {
            BridgedObject bridgedObject;
            return key != null && this.bridgedObjects.TryGetValue(key, out bridgedObject) && bridgedObject != null
                ? bridgedObject.GetValue()
                : null;
        }

        public void SetValue(string key, object value)
        {
            Action<object> setter;
            if (this.setters.TryGetValue(key, out setter))
            {
                setter(value);
                return;
            }

            BridgedObject bridgedObject;
            var cached = this.bridgedObjects.TryGetValue(key, out bridgedObject) ? bridgedObject as BridgedObjectCached : null;
            if (cached != null)
            {
                cached.Value = value;
            }
            else
            {
                // An unknown key (or one read through a delegate) gets a cached slot holding the value.
                this.bridgedObjects[key] = new BridgedObjectCached(value);
            }
        }

        public void Update(string key)
        {
            this.BridgedObjectUpdated?.Invoke(this, new BridgedObjectUpdatedEventArgs(key));
        }
    }

    public abstract class BridgedObject
    {
        public abstract object GetValue();
    }

    // Holds a value until it is replaced.
    public class BridgedObjectCached : BridgedObject
    {
        public BridgedObjectCached(object initialValue)
        {
            this.Value = initialValue;
        }

        public object Value { get; set; }

        public override object GetValue()
        {
            return this.Value;
        }
    }

    // Reads the value through a delegate each time it is asked for.
    public class BridgedObjectViaDelegate : BridgedObject
    {
        private readonly Func<object> getter;

        public BridgedObjectViaDelegate(Func<object> getter)
        {
            this.getter = getter;
        }

        public override object GetValue()
        {
            return this.getter == null ? null : this.getter();
        }
    }

    // Bridge keys; each is equal to its own name.
    public static class CCWBridgeManagerConstants
    {
        public const string CCWPostCompile = "CCWPostCompile";
        public const string CCWProjectClosed = "CCWProjectClosed";
        public const string ConfigNode = "ConfigNode";
        public const string ConfigNodeName = "ConfigNodeName";
        public const string ControllerUserName = "ControllerUserName";
        public const string CreateProject = "CreateProject";
        public const string DatalogCompileStatus = "DatalogCompileStatus";
        public const string DeviceWindowTrackSelection = "DeviceWindowTrackSelection";
        public const string DiagnoseToolWindow = "DiagnoseToolWindow";
        public const string ErrorTaskService = "ErrorTaskService";
        public const string Micro800CamLibraryType = "Micro800CamLibraryType";
        public const string ModbusCompileStatus = "ModbusCompileStatus";
        public const string MotionToolWindow = "MotionToolWindow";
        public const string Pous = "Pous";
        public const string RecipeCompileStatus = "RecipeCompileStatus";
        public const string UnknownModuleCompileStatus = "UnknownModuleCompileStatus";
    }

    // Thrown when a stored type version is not accepted; Guid names the object that carries it.
    public class CCWTypeVersionException : Exception
    {
        public static readonly Guid GUID_Manifest = new Guid("6A1F0E55-3C2B-4C0E-9B7A-1D2E3F405162");

        public CCWTypeVersionException(Guid guid, string version)
            : base(string.Format("Type version {0} of {1} is not accepted.", version, guid))
        {
            this.Guid = guid;
            this.Version = version;
        }

        public Guid Guid { get; }

        public string Version { get; }
    }

    public interface ICCWShellUtilities
    {
        ISymbolTableUtils SymbolTableUtils { get; }

        string GetMicro800ProjectPath();

        void RegisterToEventListener(object consumer);

        void UnregisterFromEventListener(object consumer);
    }

    public interface ISymbolTableUtils
    {
        IEnumerable<IAcfVariable> GetSymbolTableVariable(SymbolTableClasses symbolTableClass);
    }
}
