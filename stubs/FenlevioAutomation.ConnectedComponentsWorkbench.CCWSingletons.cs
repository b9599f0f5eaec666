using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons
{
    public class CCWSingleton
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWSingleton Instance { get; set; }
        public void AddServiceProvider(object/*?*/ provider_IOModuleKeeper, SELDALOR.Vsx.CCWModuleKeeper arg1) { } // CCWModuleKeeper.cs:32
        public object/*?*/ GetCCWBridgeManager() { return default; } // OptimusControllerNode.cs:342
        public FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.ICCWBridgeManagerServer GetCCWBridgeManagerServer() { return default; }
        public FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.IDeviceInfo GetDeviceInfo() { return default; }
        public SELDALOR.IOFramework.IModuleKeeper GetServiceProvider(object/*?*/ provider_IOModuleKeeper) { return default; } // ExpansionIODevice.cs:704
        public static object/*?*/ Provider_CCWShellUtilities { get; set; } // Micro800CamLibrary.cs:44
        public static object/*?*/ Provider_IOModuleKeeper { get; set; } // ExpansionIODevice.cs:704
    }

    public class CCWBridgeManager
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWBridgeManager Instance { get; set; }
        public object/*?*/ ErrorListProvider { get; set; } // Isa5DocumentManagerExpress.cs:197
    }

    public class CCWTypeVersionException
    {
        public object Version { get; set; }
        public object/*?*/ Guid { get; set; } // CcwVsxPackage.cs:901
        public static object/*?*/ GUID_Manifest { get; set; } // CcwVsxPackage.cs:901
    }
    public class BridgedObjectCached
    {
        public BridgedObjectCached(object/*?*/ arg0) { } // BridgedObjectsProvider.cs:74
    }
    public class BridgedObjectViaDelegate
    {
        public BridgedObjectViaDelegate(object/*?*/ arg0) { } // OptimusControllerNode.cs:493
    }
    public static class CCWBridgeManagerConstants
    {
        public static object/*?*/ CCWPostCompile { get; set; } // BridgedObjectsProvider.cs:96
        public static object/*?*/ CCWProjectClosed { get; set; } // CCWModuleKeeper.cs:347
        public static object/*?*/ ConfigNode { get; set; } // OptimusControllerNode.cs:493
        public static object/*?*/ ConfigNodeName { get; set; } // OptimusControllerNode.cs:494
        public static object/*?*/ ControllerUserName { get; set; } // OptimusControllerNodeType.cs:123
        public static object/*?*/ CreateProject { get; set; } // BridgedObjectsProvider.cs:179
        public static object/*?*/ DatalogCompileStatus { get; set; } // BridgedObjectsProvider.cs:155
        public static object/*?*/ DeviceWindowTrackSelection { get; set; } // DeviceWindow.cs:136
        public static object/*?*/ DiagnoseToolWindow { get; set; } // BridgedObjectsProvider.cs:103
        public static object/*?*/ ErrorTaskService { get; set; } // BridgedObjectsProvider.cs:139
        public static object/*?*/ Micro800CamLibraryType { get; set; } // BridgedObjectsProvider.cs:82
        public static object/*?*/ ModbusCompileStatus { get; set; } // BridgedObjectsProvider.cs:169
        public static object/*?*/ MotionToolWindow { get; set; } // BridgedObjectsProvider.cs:121
        public static object/*?*/ Pous { get; set; } // OptimusControllerNode.cs:342
        public static object/*?*/ RecipeCompileStatus { get; set; } // BridgedObjectsProvider.cs:162
        public static object/*?*/ UnknownModuleCompileStatus { get; set; } // BridgedObjectsProvider.cs:146
    }
    public interface ICCWBridgeManagerServer
    {
        void AddBridgedObject(object/*?*/ cCWProjectClosed, FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.BridgedObjectCached arg1, object/*?*/ arg2); // BridgedObjectsProvider.cs:73
        void SetValue(object controllerUserName, object name);
    }
    public interface ICCWShellUtilities
    {
        string GetMicro800ProjectPath();
        void RegisterToEventListener(object consumer);
        void UnregisterFromEventListener(object consumer);
        object/*?*/ SymbolTableUtils { get; set; } // Micro800CamLibrary.cs:288
    }
}
