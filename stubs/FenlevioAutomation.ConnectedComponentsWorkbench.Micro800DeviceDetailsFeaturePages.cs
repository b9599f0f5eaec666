// Stand-in for the Micro800 feature pages UI (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages): page hosts, navigation contexts and tool windows that only keep state.
using System;
using System.Windows.Forms;
using ISaGRAF.Acf.Core.Authoring;
using Microsoft.VisualStudio.Shell.Interop;
using SELDALOR.Framework.Types;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages
{
    // WPF content of the diagnostic tool window; its size is what the window is fitted to.
    public class DiagnoseControlContainer : System.Windows.Controls.UserControl
    {
        public double ContainerWidth { get; set; }

        public double ContainerHeight { get; set; }

        public double GetContainerWidth()
        {
            return this.ContainerWidth;
        }

        public double GetContainerHeight()
        {
            return this.ContainerHeight;
        }
    }

    public class DiagnosePageCreatorFactory
    {
        private DiagnoseControlContainer diagnoseControl;

        public bool IsVisible { get; private set; }

        public string FeatureCaption { get; set; }

        public void ChangedVisibility(bool visibility)
        {
            this.IsVisible = visibility;
        }

        // Created on the first call and reused after that.
        public DiagnoseControlContainer GetDiagnoseControl()
        {
            if (this.diagnoseControl == null)
            {
                this.diagnoseControl = new DiagnoseControlContainer();
            }

            return this.diagnoseControl;
        }

        public string GetToolWindowFeatureCaption()
        {
            return this.FeatureCaption;
        }
    }

    // WinForms host of a WPF feature page. The hosted page is kept as a plain object: the page
    // itself is never drawn here.
    public class WPFControlContainer : UserControl
    {
        public WPFControlContainer()
        {
        }

        public WPFControlContainer(object hostedControl)
        {
            this.HostedControl = hostedControl;
        }

        public object HostedControl { get; set; }

        public bool IsShownInFrame { get; private set; }

        public object GetCurrentControl()
        {
            return this.HostedControl;
        }

        public void VisibilityChanged(bool newShowValue)
        {
            this.IsShownInFrame = newShowValue;
        }
    }

    public class FeaturePagesUIFactory
    {
        public static FeaturePagesUIFactory Instance { get; } = new FeaturePagesUIFactory();
    }

    // Records the node last put in the shell's selection; the shell itself is not called.
    public class ToolWindowTrack
    {
        public static AcfTreeNode LastTrackedNode { get; private set; }

        public static IVsTrackSelectionEx LastTrackSelection { get; private set; }

        public static void SelectAndTrack(IVsTrackSelectionEx trackSelection, AcfTreeNode projectNode)
        {
            LastTrackSelection = trackSelection;
            LastTrackedNode = projectNode;
        }
    }

    public class Micro800FeaturePageNavigationContext : INavigationContext
    {
        public string PageName { get; set; }
    }

    // Navigation to a control inside a feature page.
    public class Micro800FeaturePageControlNavigationContext : Micro800FeaturePageNavigationContext
    {
    }

    public class ExpansionAdvancedSettingsWindow
    {
        public static ExpansionAdvancedSettingsWindow Instance { get; } = new ExpansionAdvancedSettingsWindow();

        public bool IsOpen { get; set; }

        public void CloseWindow()
        {
            this.IsOpen = false;
        }
    }

    public class ScanCycleChartWindow
    {
        public static ScanCycleChartWindow Instance { get; } = new ScanCycleChartWindow();

        public bool IsOpen { get; set; }

        public void CloseWindow()
        {
            this.IsOpen = false;
        }
    }
}
