// Stand-in for the Micro800 device metadata (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata): the controller product table, its capabilities and the configuration object GUIDs.
using System;
using System.Collections.Generic;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata
{
    public static class PPICDConstants
    {
        // Major firmware revision 10.
        public const ushort R10_MAJORVERSION = 10;

        // Module ID of an empty plug-in port.
        public const ushort UPPlugIn_SLOT_INVALID = 0xFFFF;

        // Physical IDs of high-speed counter plug-ins; empty until filled (for example by a test).
        public static ISet<ushort> UPHSCPhysicalIDs { get; } = new HashSet<ushort>();

        // Plug-in module IDs of high-speed counter I/O plug-ins; empty until filled.
        public static ISet<ushort> UPIOHSCPluginIDs { get; } = new HashSet<ushort>();

        public static bool IsUPHSC(ushort physicalID)
        {
            return UPHSCPhysicalIDs.Contains(physicalID);
        }

        public static bool IsUPIOHSC(ushort pluginId)
        {
            return UPIOHSCPluginIDs.Contains(pluginId);
        }
    }

    // Metadata of the current controller plus the table of known controller products.
    public class SuperTDB
    {
        public static SuperTDB Instance { get; } = new SuperTDB();

        public static List<CIPProductID> ControllerProductIDs { get; } = new List<CIPProductID>();

        // Template file (folder name) per product unique key.
        public IDictionary<string, string> TemplateFiles { get; } = new Dictionary<string, string>();

        public CIPProductID ProductID { get; set; }

        public MajorMinorRevision FWOSRevision { get; set; } = new MajorMinorRevision();

        public int NumUPM { get; set; }

        public int NumNEO { get; set; }

        public bool IsMicro810 { get; set; }

        public bool IsMicro820 { get; set; }

        public bool IsMicro830 { get; set; }

        public bool IsMicro850 { get; set; }

        public bool IsMicro870 { get; set; }

        public bool IsSimulator { get; set; }

        public bool IsEthernetSupported { get; set; }

        public bool IsAxisMonitorSupported { get; set; }

        public bool IsDataProtectionSupported { get; set; }

        public bool IsHscInstructionModeSupported { get; set; }

        // The known product whose name is the target name, or null.
        public static CIPProductID CIPProductIDFromTargetName(string name)
        {
            return ControllerProductIDs.FirstOrDefault(id => id.Name == name);
        }

        public bool ValidateProductID(string uniqueKey)
        {
            return ControllerProductIDs.Any(id => id.UniqueKey == uniqueKey);
        }

        public bool IsSupportedControllerType(CIPProductID productID)
        {
            return productID != null && ControllerProductIDs.Any(id =>
                id.VendorID == productID.VendorID &&
                id.DeviceType == productID.DeviceType &&
                id.ProductCode == productID.ProductCode);
        }

        // Null when no template is registered for the key; defaultTemplate is not distinguished.
        public string GetTemplateFile(string uniqueKey, bool defaultTemplate)
        {
            string templateFile;
            return uniqueKey != null && TemplateFiles.TryGetValue(uniqueKey, out templateFile) ? templateFile : null;
        }

        public bool IsControllerTemplateCacheExist(string uniqueKey)
        {
            return uniqueKey != null && TemplateFiles.ContainsKey(uniqueKey);
        }
    }

    // Identifiers of the configuration objects held by the device info.
    public static class SuperTDBConstants
    {
        public static readonly Guid GUID_Identify = MakeGuid(1);
        public static readonly Guid GUID_EthernetLink = MakeGuid(2);
        public static readonly Guid GUID_TCPIP = MakeGuid(3);
        public static readonly Guid GUID_IOConfig = MakeGuid(4);
        public static readonly Guid GUID_UPConfig = MakeGuid(5);
        public static readonly Guid GUID_ExpansionIOConfig = MakeGuid(6);
        public static readonly Guid GUID_ExpansionIOAutoConfig = MakeGuid(7);
        public static readonly Guid GUID_MODBUSMAP = MakeGuid(8);
        public static readonly Guid GUID_DatalogConfig = MakeGuid(9);
        public static readonly Guid GUID_RecipeConfig = MakeGuid(10);
        public static readonly Guid GUID_DataProtectionConfig = MakeGuid(11);
        public static readonly Guid GUID_MiscellaneousConfig2 = MakeGuid(12);
        public static readonly Guid GUID_RTCFile = MakeGuid(13);
        public static readonly Guid GUID_StatusFile = MakeGuid(14);
        public static readonly Guid GUID_TrimPot = MakeGuid(15);
        public static readonly Guid GUID_CIPMotion = MakeGuid(16);
        public static readonly Guid GUID_CIPFBMotion = MakeGuid(17);
        public static readonly Guid GUID_HSCInstructionCIP = MakeGuid(18);
        public static readonly Guid GUID_MotionHSCApplicationCIP = MakeGuid(19);

        // Distinct, stable values for the stand-in only.
        private static Guid MakeGuid(int number)
        {
            return new Guid(number, 0x0800, 0x4d44, 0, 0, 0, 0, 0, 0, 0, 0);
        }
    }
}
