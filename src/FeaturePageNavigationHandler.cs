namespace SELDALOR.Vsx
{
    using System;
    using System.Windows.Forms;
    using EnvDTE80;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using ISaGRAF.Acf.Control.Core;
    using ISaGRAF.CCW.ClientBase;
    using ISaGRAF.ISaGRAF5.Vsx;
    using SELDALOR.NavigationService;
    using SELDALOR.Framework.Types;
    using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;

    /// <summary>
    /// Class for handling events related to handling events for feature page naviation
    /// </summary>
    public class FeaturePageNavigationHandler : INavigationHandler
    {
        /// <summary>
        /// Current Package instance.
        /// </summary>
        private readonly CcwVsxPackage currentPackage;

        /// <summary>
        /// Initializes a new instance of the FeaturePageNavigationHandler class 
        /// </summary>
        /// <param name="package">Package instance</param>
        public FeaturePageNavigationHandler(CcwVsxPackage package)
        {
            currentPackage = package;
        }

        /// <summary>
        /// Determines whether this service can process the navigation request.
        /// </summary>
        /// <param name="context">An object containing the request context</param>
        /// <returns>True if able to process the request else False</returns>
        public bool CanHandleNavigation(SELDALOR.Framework.Types.INavigationContext context)
        {
            // Only Micro800 feature page contexts are accepted; this includes the derived control
            // context, which HandleNavigation treats further.
            if (context is Micro800FeaturePageNavigationContext)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Carries out the navigation using the information in the navigation context.
        /// </summary>
        /// <param name="context">An object containing the request context</param>
        public void HandleNavigation(SELDALOR.Framework.Types.INavigationContext context)
        {
            // The tool window is raised before the context is checked, so it opens even when the
            // context turns out to be of the wrong type.
            FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.BringUpToolWindow(SELDALOR.CCWShellUtilities.CCWShellUtilities.Micro800ToolWindowGuid);   
            Micro800FeaturePageNavigationContext featurePageContext = context as Micro800FeaturePageNavigationContext;
            if (featurePageContext == null)
            {
                throw new ArgumentNullException();
            }

            // Changing the feature selection switches the device window to the requested page
            // before any control-level navigation is passed on.
            SelectionPresenter.Instance.ChangeValue(SelectionPresenter.Instance.FeatureSelectionProp, featurePageContext.PageName, this);
            // Only the control context carries a request for the page itself; a plain page context
            // stops after selecting the page.
            if (context is Micro800FeaturePageControlNavigationContext)
            {
                object docView;
                // Passing true creates the device window if it does not exist yet; its view object
                // is read through the DocView property.
                var result = Utility.GetToolWindow<DeviceWindow>(this.currentPackage, true).GetProperty((int)__VSFPROPID.VSFPROPID_DocView, 
                    out docView);

                if (result != Microsoft.VisualStudio.VSConstants.S_OK)
                {
                    // If the view cannot be read, the request is dropped without an error.
                    return;
                }
             
                DeviceWindow currentDeviceWindow = docView as DeviceWindow;

                if (currentDeviceWindow == null)
                {
                    throw new ArgumentNullException();
                }
            
                INavigationHandler navigationHandler;
                Control selectedFeaturePageControl = currentDeviceWindow.GetCurrentFeaturePageControl();
                WPFControlContainer deviceConfigWPFHost = selectedFeaturePageControl as WPFControlContainer;

                // WPF pages are hosted inside a WPFControlContainer, so the handler is the hosted
                // control rather than the container.
                if (deviceConfigWPFHost != null)
                {
                    navigationHandler = deviceConfigWPFHost.GetCurrentControl() as INavigationHandler;
                }
                else
                {
                    navigationHandler = selectedFeaturePageControl as INavigationHandler;
                }

                // Pages that do not implement INavigationHandler ignore the request.
                if (navigationHandler != null)
                {
                    navigationHandler.HandleNavigation(context);
                }
            }
        }
    }
}
