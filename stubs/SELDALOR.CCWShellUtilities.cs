using System;

namespace SELDALOR.CCWShellUtilities
{
    public static class Micro800Utility
    {
        public static void BuildMicro800Project(bool arg0) { }
        public static void CleanMicro800Project(bool arg0) { }
        public static void ExecuteDownload() { }
        public static void ExecuteUpload(bool arg0) { }
        public static SELDALOR.Framework.AutoRenamePackage.IAutoRenameService GetAutoRenameService() { return default; }
        public static ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo GetCompiledImageInfo() { return default; }
        public static ISaGRAF.Acf.Control.IAcfConfiguration GetMicro800Device() { return default; }
        public static ISaGRAF.Acf.Control.IAcfResource GetMicro800Resource() { return default; }
        public static ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo GetPreviousCompiledImageInfo() { return default; }
        public static void SelectMicro800DeviceInTreeview() { }
        public static void UpdateCommandUI(bool arg0) { }
        public static object Micro800ProjectPath { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.DeviceContext GetCurrentDeviceContext() { return default; }
        public static object/*?*/ GetMicro800CamProject() { return default; } // CcwVsxPackage.cs:372
        public static FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID GetProductID(object/*?*/ arg0) { return default; } // CcwVsxPackage.cs:843
    }
    public class CCWShellUtilities
    {
        public static SELDALOR.CCWShellUtilities.CCWShellUtilities Instance { get; set; }
        public static object/*?*/ Micro800ToolWindowGuid { get; set; } // FeaturePageNavigationHandler.cs:60
    }

    public class CommandCode
    {
        public static byte GetAttributesAll { get; set; }
    }
}
