using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages
{
    public class DiagnoseControlContainer
    {
        public int GetContainerHeight() { return default; }
        public int GetContainerWidth() { return default; }
    }

    public class DiagnosePageCreatorFactory
    {
        public void ChangedVisibility(bool visibility) { }
        public FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DiagnoseControlContainer GetDiagnoseControl() { return default; }
        public string GetToolWindowFeatureCaption() { return default; }
    }

    public class WPFControlContainer
    {
        public void Refresh() { }
        public void VisibilityChanged(bool newShowValue) { }
        public System.Windows.Forms.AnchorStyles Anchor { get; set; }
        public object/*?*/ GetCurrentControl() { return default; } // FeaturePageNavigationHandler.cs:101
        public object/*?*/ AutoScrollMinSize { get; set; } // _Micro800ToolWindow.cs:161
    }

    public class FeaturePagesUIFactory
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.FeaturePagesUIFactory Instance { get; set; }
    }

    public class ToolWindowTrack
    {
        public static void SelectAndTrack(Microsoft.VisualStudio.Shell.Interop.IVsTrackSelectionEx trackSelection, ISaGRAF.Acf.Core.Authoring.AcfTreeNode projectNode) { }
    }

    public class Micro800FeaturePageControlNavigationContext
    {
    }

    public class Micro800FeaturePageNavigationContext
    {
        public object/*?*/ PageName { get; set; } // FeaturePageNavigationHandler.cs:69
    }

    public class ExpansionAdvancedSettingsWindow
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.ExpansionAdvancedSettingsWindow Instance { get; set; }
        public void CloseWindow() { }
    }

    public class ScanCycleChartWindow
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.ScanCycleChartWindow Instance { get; set; }
        public void CloseWindow() { }
    }
}
