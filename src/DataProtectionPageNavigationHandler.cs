/*
 * CanHandleNavigation accepts DataProtectionPageNavigationContext instances. HandleNavigation
 * shows the data protection window only when the context is a
 * DataProtectionPageControlNavigationContext.
 */
using SELDALOR.NavigationService;
using SELDALOR.Framework.Types;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI;

namespace SELDALOR.Vsx
{
    public class DataProtectionPageNavigationHandler : INavigationHandler
    {
        public bool CanHandleNavigation(INavigationContext context)
        {
            if (context is DataProtectionPageNavigationContext)
            {
                return true;
            }
            return false;
        }

        public void HandleNavigation(INavigationContext context)
        {
            DataProtectionPageCreator pageCreator = new DataProtectionPageCreator();

            DataProtectionPageControlNavigationContext navContext = context as DataProtectionPageControlNavigationContext;
            // Any other context type makes the call return without showing anything, even though a
            // page creator was already constructed.
            if (navContext != null)
            {
                pageCreator.ShowDataProtectionWindow(navContext);
            }
        }
    }
}
