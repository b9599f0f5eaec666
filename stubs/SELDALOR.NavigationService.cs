// Stand-in for the workbench navigation service (SELDALOR.NavigationService): handlers register and a context is routed to the first one that accepts it.
using System;
using System.Collections.Generic;
using System.Linq;
using SELDALOR.Framework.Types;

namespace SELDALOR.NavigationService
{
    public interface INavigationHandler
    {
        bool CanHandleNavigation(INavigationContext context);

        void HandleNavigation(INavigationContext context);
    }

    public interface INavigationService
    {
        IList<INavigationHandler> Handlers { get; }

        void RegisterNavigationHandler(INavigationHandler handler);

        bool Navigate(INavigationContext context);
    }

    // Service identity used to look the navigation service up.
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("05813B6E-30CD-5C2B-BF8E-EBD974580936")]
    public interface SNavigationService
    {
    }

    public class DefaultNavigationService : INavigationService, SNavigationService
    {
        public IList<INavigationHandler> Handlers { get; } = new List<INavigationHandler>();

        public void RegisterNavigationHandler(INavigationHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            this.Handlers.Add(handler);
        }

        // Returns false when no registered handler accepts the context.
        public bool Navigate(INavigationContext context)
        {
            INavigationHandler handler = this.Handlers.FirstOrDefault(h => h.CanHandleNavigation(context));
            if (handler == null)
            {
                return false;
            }

            handler.HandleNavigation(context);
            return true;
        }
    }

    public class PlugInModulePageNavigationContext : INavigationContext
    {
        public string PageName { get; set; }

        public string FeatureCategory { get; set; }
    }
}
