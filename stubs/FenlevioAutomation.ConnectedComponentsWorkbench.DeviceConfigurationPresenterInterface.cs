using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface
{
    public class ConnectionPresenter
    {
        public FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.PresenterBase Instance { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState FAULT { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState FAULT { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState FAULT { get; set; }
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ConnectionPresenter.MajorFaultState FAULT { get; set; }
        public class MajorFaultState { }
        public object/*?*/ UserActionProp { get; set; } // DeviceDetailsCtrl.cs:87
    }

    public class PresenterBase
    {
    }
    public class ControllerPresenter
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ControllerPresenter Instance { get; set; }
        public void ChangeValue(SELDALOR.UI.Framework.IdentifiedValue arg0, SELDALOR.Vsx.OptimusControllerNode arg1) { }
        public object/*?*/ UserDefinedNameProp { get; set; } // OptimusControllerNode.cs:119
        public event System.EventHandler InterrputChanged;
        public event System.EventHandler<SELDALOR.UI.Framework.ValueChangedEventArgs> ValueChanged;
    }

    public class ExpansionIOPresenter
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.ExpansionIOPresenter Instance { get; set; }
        public bool IsAvailable { get; set; }
        public object/*?*/ NumSlotsProp { get; set; } // ExpansionIODevice.cs:714
    }

    public class UPConfigPresenter
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.UPConfigPresenter Instance { get; set; }
        public bool IsConfiguredUDFBMode(int slot) { return default; }
        public bool IsAvailable { get; set; }
    }

    public class SelectionPresenter
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface.SelectionPresenter Instance { get; set; }
        public void ChangeValue(object/*?*/ featureSelectionProp, string pageNum) { } // Micro800MenuCommandService.cs:1038
        public void ChangeValue(object/*?*/ featureSelectionProp, object/*?*/ pageName, SELDALOR.Vsx.FeaturePageNavigationHandler arg2) { } // FeaturePageNavigationHandler.cs:69
        public object/*?*/ FeatureSelectionProp { get; set; } // FeaturePageNavigationHandler.cs:69
    }

    public class CommonDiagnoseFunction
    {
        public static bool IsCommunicationDiagnoseAvailable() { return default; }
    }
}
