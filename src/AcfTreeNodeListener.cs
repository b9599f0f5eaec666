using ISaGRAF.Acf.Core.Authoring;
using Microsoft.VisualStudio.Shell;


namespace SELDALOR.Vsx
{
    /// <summary>
    /// This class is used to create a connection point to be able to call the ISaGRAF deploy and verify methods.
    /// </summary>
    public class AcfTreeNodeListener
    {
        private readonly IAcfTreeNodeService acfTreeNodeService;

        /// <summary>
        /// Constructor
        /// </summary>
        public AcfTreeNodeListener()
        {
            acfTreeNodeService = Package.GetGlobalService(typeof(IAcfTreeNodeService)) as IAcfTreeNodeService;
        }

        /// <summary>
        /// This method is used to hook into the AcfTreeNodeService's SelectedNodeChanged event.
        /// </summary>
        public void Advise()
        {
            // The service may be absent from the global provider, in which case no handler is
            // hooked and selection changes are ignored.
            if (acfTreeNodeService == null) return;

            // Removing before adding keeps the handler subscribed once, so calling Advise twice
            // does not make each selection change refresh the menu twice.
            acfTreeNodeService.SelectionChanged -= acfTreeNodeService_SelectionChanged;
            acfTreeNodeService.SelectionChanged += acfTreeNodeService_SelectionChanged;
        }

        /// <summary>
        /// This method is used to clear the hook into the AcfTreeNodeService's SelectedNodeChanged event.
        /// </summary>
        public void Unadvise()
        {
            // Removing a handler that was never added is harmless, so this may run even if Advise
            // was not called.
            if (acfTreeNodeService == null) return;

            acfTreeNodeService.SelectionChanged -= acfTreeNodeService_SelectionChanged;
        }

        /// <summary>
        /// Event handler to listen to the selection changed event.
        /// </summary>
        /// <param name="obj">The object that has been selected.</param>
        private void acfTreeNodeService_SelectionChanged(IAcfTreeNode[] obj)
        {
            // The selected nodes are not used; every selection change triggers the same refresh.
            AcfTreeNodeProxy.SelectionChanged();
        }
    }
}
