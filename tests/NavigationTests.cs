/*
 * Tests register the feature page, data protection and plug-in module handlers with a fresh
 * navigation service for each test. They then navigate with each kind of context and check which
 * handler accepts it and what follows: a feature selection, the data protection window, or the
 * tool window raised.
 */
using System;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.DataProtectionUI;
using SELDALOR.NavigationService;
using Xunit;
using WorkbenchUtility = FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The three navigation handlers, registered with a navigation service as the package
    /// registers them after a solution opens.
    /// </summary>
    [Collection("Package")]
    public class NavigationTests
    {
        private readonly PackageFixture fixture;
        /// <summary>
        /// A new service is created with every test instance, so registrations do not build up
        /// across tests.
        /// </summary>
        private readonly DefaultNavigationService service = new DefaultNavigationService();

        public NavigationTests(PackageFixture fixture)
        {
            this.fixture = fixture;
            service.RegisterNavigationHandler(new FeaturePageNavigationHandler(fixture.Package));
            service.RegisterNavigationHandler(new DataProtectionPageNavigationHandler());
            service.RegisterNavigationHandler(new PlugInModulePageNavigationHandler());
        }

        private static string SelectedFeature
        {
            // Reads the presenter singleton's current feature selection, as set by plug-in module
            // navigation.
            get { return SelectionPresenter.Instance.FeatureSelectionProp.GetCurrValue(); }
        }

        [Fact]
        public void FeaturePageHandlerTakesFeaturePageContexts()
        {
            var handler = new FeaturePageNavigationHandler(fixture.Package);
            Assert.True(handler.CanHandleNavigation(new Micro800FeaturePageNavigationContext()));
            Assert.True(handler.CanHandleNavigation(new Micro800FeaturePageControlNavigationContext()));
        }

        [Fact]
        public void DataProtectionWindowOpensForAControlContextOnly()
        {
            int shown = DataProtectionPageCreator.ShowCount;
            // A plain data protection context is accepted, but the window is not shown.
            Assert.True(service.Navigate(new DataProtectionPageNavigationContext()));
            Assert.Equal(shown, DataProtectionPageCreator.ShowCount);

            var control = new DataProtectionPageControlNavigationContext();
            Assert.True(service.Navigate(control));
            Assert.Equal(shown + 1, DataProtectionPageCreator.ShowCount);
            // The window receives the same context object that was navigated with.
            Assert.Same(control, DataProtectionPageCreator.LastNavigationContext);
        }

        [Fact]
        public void PlugInModuleContextSelectsPageDotCategory()
        {
            // The shared list is cleared, so only this navigation's windows are counted.
            WorkbenchUtility.BroughtUpToolWindows.Clear();

            Assert.True(service.Navigate(new PlugInModulePageNavigationContext { PageName = "IO", FeatureCategory = "Slot1" }));

            // The page name and the feature category are joined with a dot.
            Assert.Equal("IO.Slot1", SelectedFeature);
            Assert.Equal(new[] { SELDALOR.CCWShellUtilities.CCWShellUtilities.Micro800ToolWindowGuid }, WorkbenchUtility.BroughtUpToolWindows);
        }

        [Fact]
        public void EachHandlerAcceptsOnlyItsOwnContextAndRaisesTheWindowBeforeRejectingAnother()
        {
            var other = new DataProtectionPageNavigationContext();
            Assert.False(new FeaturePageNavigationHandler(fixture.Package).CanHandleNavigation(other));
            Assert.False(new PlugInModulePageNavigationHandler().CanHandleNavigation(other));
            Assert.False(new DataProtectionPageNavigationHandler().CanHandleNavigation(new Micro800FeaturePageNavigationContext()));
            // A null context makes Navigate return false rather than throw.
            Assert.False(service.Navigate(null));

            // Called directly with a context of another kind, the plug-in module handler throws,
            // but only after the window was raised.
            WorkbenchUtility.BroughtUpToolWindows.Clear();
            Assert.Throws<ArgumentNullException>(() => new PlugInModulePageNavigationHandler().HandleNavigation(other));
            // The window was raised exactly once before the handler threw.
            Assert.Single(WorkbenchUtility.BroughtUpToolWindows);
        }
    }
}
