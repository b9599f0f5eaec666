using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Utilities
{
    public static class Utility
    {
        public static void CentralizeFrame(Microsoft.VisualStudio.Shell.ToolWindowPane toolWindow, int w, int h) { }
        public static void DisplayF1HelpTopic(string keyword) { }
        public static EnvDTE80.DTE2 GetApplicationObject() { return default; }
        public static int IntParse(string strComplex) { return default; }
        public static void BringUpToolWindow(object/*?*/ micro800ToolWindowGuid) { } // FeaturePageNavigationHandler.cs:60
    }
    public static class CCWActionsIds
    {
        public static object/*?*/ DebugWithCommand { get; set; } // CcwVsxPackage.cs:1131
        public static object/*?*/ ToggleOnlineCommand { get; set; } // CcwVsxPackage.cs:1173
        public static object/*?*/ UploadCommand { get; set; } // CcwVsxPackage.cs:1176
    }

    public enum ConfigSolutionsTarget
    {
        OffLine,
        OnLine,
    }

    public class CCWGradient
    {
        public static void Update(Microsoft.VisualStudio.Shell.Interop.IVsUIShell2 arg0) { }
    }
}
