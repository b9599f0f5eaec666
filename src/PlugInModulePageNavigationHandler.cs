/*
 * Handles navigation requests that carry a PlugInModulePageNavigationContext. It brings up the
 * Micro800 tool window and selects a feature by writing "PageName.FeatureCategory" to the
 * selection presenter, with this handler as the initiator.
 */
using ISaGRAF.ISaGRAF5.Utility;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Framework.Types;
using SELDALOR.Micro800.Globalization;
using SELDALOR.NavigationService;
using SELDALOR.UI.Framework;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using TorvaZa = FenlevioAutomation;

namespace SELDALOR.Vsx
{
    public class PlugInModulePageNavigationHandler : INavigationHandler
    {
        public bool CanHandleNavigation(INavigationContext context)
        {
            if (context is PlugInModulePageNavigationContext)
            {
                return true;
            }
            return false;
        }

        public void HandleNavigation(INavigationContext context)
        {
            // The tool window is brought up before the context type is checked, so a wrong context
            // still opens the window before the exception is thrown.
            TorvaZa.ConnectedComponentsWorkbench.Utilities.Utility.BringUpToolWindow(SELDALOR.CCWShellUtilities.CCWShellUtilities.Micro800ToolWindowGuid);

            PlugInModulePageNavigationContext plugInModulePageNavigationContext = context as PlugInModulePageNavigationContext;
            if (plugInModulePageNavigationContext == null)
            {
                throw new System.ArgumentNullException();
            }
            // For example, page name "A" with feature category "B" selects "A.B".
            SelectionPresenter.Instance.ChangeValue(SelectionPresenter.Instance.FeatureSelectionProp, string.Format("{0}.{1}", plugInModulePageNavigationContext.PageName, plugInModulePageNavigationContext.FeatureCategory), this);
        }
    }
}
