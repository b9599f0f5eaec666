using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata
{
    public static class PPICDConstants
    {
        public static bool IsUPHSC(ushort arg0) { return default; }
        public static bool IsUPIOHSC(ushort pluginId) { return default; }
        public static ushort UPPlugIn_SLOT_INVALID { get; set; }
        public static object/*?*/ R10_MAJORVERSION { get; set; } // OptimusFunctionsNode.cs:29
    }

    public class SuperTDB
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata.SuperTDB Instance { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID CIPProductIDFromTargetName(object/*?*/ name) { return default; } // Isa5DocumentManagerExpress.cs:211
        public string GetTemplateFile(FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID uniqueKey, bool arg1) { return default; }
        public bool IsControllerTemplateCacheExist(FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID uniqueKey) { return default; }
        public bool IsSupportedControllerType(object/*?*/ productID) { return default; } // CcwDeviceCatalog.cs:295
        public bool ValidateProductID(FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID uniqueKey) { return default; }
        public static object/*?*/ ControllerProductIDs { get; set; } // CcwDeviceCatalog.cs:408
        public object/*?*/ FWOSRevision { get; set; } // OptimusFunctionsNode.cs:29
        public bool IsAxisMonitorSupported { get; set; }
        public bool IsDataProtectionSupported { get; set; }
        public bool IsEthernetSupported { get; set; }
        public bool IsHscInstructionModeSupported { get; set; }
        public bool IsMicro810 { get; set; }
        public bool IsMicro820 { get; set; }
        public bool IsMicro830 { get; set; }
        public bool IsMicro850 { get; set; }
        public bool IsMicro870 { get; set; }
        public bool IsSimulator { get; set; }
        public int NumNEO { get; set; }
        public int NumUPM { get; set; }
        public object/*?*/ ProductID { get; set; } // Micro800CamLibrary.cs:189
    }

    public static class SuperTDBConstants
    {
        public static System.Guid GUID_CIPFBMotion { get; set; }
        public static System.Guid GUID_CIPMotion { get; set; }
        public static System.Guid GUID_DatalogConfig { get; set; }
        public static System.Guid GUID_DataProtectionConfig { get; set; }
        public static System.Guid GUID_ExpansionIOConfig { get; set; }
        public static System.Guid GUID_HSCInstructionCIP { get; set; }
        public static System.Guid GUID_Identify { get; set; }
        public static System.Guid GUID_IOConfig { get; set; }
        public static System.Guid GUID_MiscellaneousConfig2 { get; set; }
        public static System.Guid GUID_MODBUSMAP { get; set; }
        public static System.Guid GUID_MotionHSCApplicationCIP { get; set; }
        public static System.Guid GUID_RecipeConfig { get; set; }
        public static System.Guid GUID_RTCFile { get; set; }
        public static System.Guid GUID_StatusFile { get; set; }
        public static System.Guid GUID_TrimPot { get; set; }
        public static System.Guid GUID_UPConfig { get; set; }
        public static object/*?*/ GUID_EthernetLink { get; set; } // CcwVsxPackage.cs:959
        public static object/*?*/ GUID_TCPIP { get; set; } // CcwVsxPackage.cs:972
    }
}
