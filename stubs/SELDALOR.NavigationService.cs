using System;

namespace SELDALOR.NavigationService
{
    public interface INavigationHandler
    {
        void HandleNavigation(SELDALOR.Framework.Types.INavigationContext context);
    }
    public interface INavigationService
    {
        void RegisterNavigationHandler(INavigationHandler handler);
    }

    public class SNavigationService
    {
    }
    public class PlugInModulePageNavigationContext
    {
        public object FeatureCategory { get; set; }
        public object PageName { get; set; }
    }
}
