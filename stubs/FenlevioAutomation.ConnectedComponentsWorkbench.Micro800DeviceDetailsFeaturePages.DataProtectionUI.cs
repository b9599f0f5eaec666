using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI
{
    public class DataProtectionPageControlNavigationContext
    {
    }

    public class DataProtectionPageCreator
    {
        public void ShowDataProtectionWindow() { }
        public void ShowDataProtectionWindow(FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI.DataProtectionPageControlNavigationContext navContext) { }
    }

    public class DataProtectionPageNavigationContext
    {
    }
}
