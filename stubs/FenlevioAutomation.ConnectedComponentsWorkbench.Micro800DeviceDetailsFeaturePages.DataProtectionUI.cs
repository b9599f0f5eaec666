// Stand-in for the data protection feature page (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI): navigation contexts and a window opener that only records its calls.
using System;
using SELDALOR.Framework.Types;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI
{
    public class DataProtectionPageNavigationContext : INavigationContext
    {
    }

    // Navigation to a control inside the data protection page.
    public class DataProtectionPageControlNavigationContext : DataProtectionPageNavigationContext
    {
    }

    // Nothing is shown: each call is counted and the last context is kept.
    public class DataProtectionPageCreator
    {
        public static int ShowCount { get; private set; }

        public static DataProtectionPageControlNavigationContext LastNavigationContext { get; private set; }

        public void ShowDataProtectionWindow()
        {
            this.ShowDataProtectionWindow(null);
        }

        public void ShowDataProtectionWindow(DataProtectionPageControlNavigationContext navContext)
        {
            ShowCount++;
            LastNavigationContext = navContext;
        }
    }
}
