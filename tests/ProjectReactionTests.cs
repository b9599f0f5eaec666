/*
 * Opens controller projects through the shared fixture's host and checks how the package reacts.
 * The singleton device info is filled from the project, and the library's transfer hooks are set.
 * A project with another CAM project type changes nothing, and a reload keeps a single build-start
 * handler. Going online rebuilds the solution configurations through automation proxies, and the
 * selected path and DTE solution are saved and restored around that test.
 */
using System.Collections.Generic;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using SELDALOR.Micro800Controller;
using WorkbenchHost;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The package reacts to a controller project joining and leaving the solution.
    /// </summary>
    [Collection("Package")]
    public class ProjectReactionTests
    {
        private readonly PackageFixture fixture;

        public ProjectReactionTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AddedControllerProjectLoadsItsDeviceInfoAndAttachesTheTargetHooks()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            // The fixture creates the project in a new temporary folder with this name and a fixed
            // catalog entry.
            var library = fixture.OpenControllerProject("PumpStation", out project);

            Assert.True(DeviceInfo.Instance.Initialized);
            Assert.Equal("PumpStation", DeviceInfo.Instance.Name);
            Assert.Equal("2080-LC30-24QWB", DeviceInfo.Instance.ProductID.UniqueKey);
            // The device info takes its name and product from the opened project, and its
            // persistence file name ends in persist.ccwx.
            Assert.EndsWith("persist.ccwx", DeviceInfo.Instance.PersistenceFileName);
            Assert.True(library.ProjectFileValid);

            // The download, upload and online change of the project run through the package.
            Assert.IsType<DownloadInvokeAction>(library.TargetExecution.Download.CustomInvoke);
            Assert.IsType<UploadQueryAction>(library.TargetExecution.Upload.CustomQuery);
            Assert.IsType<OnlineChangeInvokeAction>(library.TargetExecution.OnlineChange.CustomInvoke);
        }

        [Fact]
        public void ProjectOfAnotherKindIsLeftAlone()
        {
            // The flag is read first because earlier tests in the shared collection may already
            // have initialized the singleton. Adding a plain Isa5Library project must leave the
            // flag as it was.
            bool wasInitialized = DeviceInfo.Instance.Initialized;
            fixture.Host.Solution.Projects.Add(new ISaGRAF.Acf.Core.Authoring.AcfProject { Name = "Documents", CamProject = new ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Library(fixture.Package) });

            Assert.Equal(wasInitialized, DeviceInfo.Instance.Initialized);
        }
    
        [Fact]
        public void ProjectLoadedAgainWithoutUnloadHandlesABuildStartOnce()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Mixer", out project);
            fixture.OpenControllerProject("Mixer", out project);

            // Reads the private IsBuildBegan delegate by reflection. After two opens of the same
            // project, HandleBuildBegan must appear exactly once in its invocation list.
            var buildBegan = (System.Delegate)typeof(ConnectedController).GetField("IsBuildBegan", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ConnectedController.Instance);
            Assert.Single(buildBegan.GetInvocationList(), h => h.Method.Name == "HandleBuildBegan");
        }

        [Fact]
        public void DebugRelaysOfTheControllerRunThePackagesDebugHandlers()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Relay", out project);
            var controller = ConnectedController.Instance;

            Assert.Equal("Relay", controller.GetProjectTargetName());

            // Start: the Device window is shown, then the debug feature matrix is opened. Initialize
            // set no debug matrix up (it had no DTE yet), so the stand-in matrix has no provider.
            Record.Exception(() => controller.StartDebugging(true));
            // Record.Exception above keeps a throw during the start from failing the test. By then
            // the Device window must have been shown under the presenter's user-defined name.
            Assert.Equal(ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue(), SolutionItemsUtil.ShownDeviceWindowName);
        }

        [Fact]
        public void GoingOnlineMakesTheControllersSolutionConfigurationFromOnlineAndDropsTheDefaults()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Press", out project);
            var names = new List<string> { "Online", "Release" };
            var calls = new List<string>();
            // Each call builds a fresh automation proxy for the named configuration, whose
            // Activate and Delete only log into calls.
            System.Func<string, object> configuration = name =>
            {
                var c = new AutomationObject(typeof(EnvDTE.SolutionConfiguration));
                c.Set("Name", name);
                c.Methods["Activate"] = a => { calls.Add("Activate " + name); return null; };
                c.Methods["Delete"] = a => { calls.Add("Delete " + name); return null; };
                return c.GetTransparentProxy();
            };
            var configurations = new AutomationObject(typeof(EnvDTE.SolutionConfigurations));
            // ToList copies the proxies first, so an Add made while the package enumerates does
            // not invalidate the enumerator.
            configurations.Methods["GetEnumerator"] = a => names.Select(configuration).ToList().GetEnumerator();
            configurations.Methods["Item"] = a => configuration((string)a[0]);
            // Add logs its source configuration, which the expected sequence reads back.
            configurations.Methods["Add"] = a => { names.Add((string)a[0]); calls.Add("Add " + a[0] + " from " + a[1]); return configuration((string)a[0]); };
            var build = new AutomationObject(typeof(EnvDTE.SolutionBuild));
            build.Set("SolutionConfigurations", configurations.GetTransparentProxy());
            var solution = new AutomationObject(typeof(EnvDTE80.Solution2));
            solution.Set("SolutionBuild", build.GetTransparentProxy());

            var controller = ConnectedController.Instance;
            // The DTE solution and the selected path are shared statics. They are saved here and
            // restored in finally.
            var previousSolution = SolutionItemsUtil.Solution2;
            string previousPath = controller.SelectedPath;
            SolutionItemsUtil.Solution2 = (EnvDTE80.Solution2)solution.GetTransparentProxy();
            controller.SetSelectedPath("ETH-1\\127.0.0.1");
            try
            {
                controller.GoOnline(UserAction.Undefined);

                // Expected order: a configuration named after the project is copied from Online
                // and activated, then Online and Release are deleted. The new Press configuration
                // is kept.
                Assert.Equal(new[] { "Add Press from Online", "Activate Press", "Delete Online", "Delete Release" }, calls);
            }
            finally
            {
                // Going offline before the restores leaves the controller disconnected for later
                // tests.
                controller.GoOffline();
                controller.SetSelectedPath(previousPath);
                SolutionItemsUtil.Solution2 = previousSolution;
            }
        }
    }
}
