using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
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
            var library = fixture.OpenControllerProject("PumpStation", out project);

            Assert.True(DeviceInfo.Instance.Initialized);
            Assert.Equal("PumpStation", DeviceInfo.Instance.Name);
            Assert.Equal("2080-LC30-24QWB", DeviceInfo.Instance.ProductID.UniqueKey);
            Assert.EndsWith("persist.ccwx", DeviceInfo.Instance.PersistenceFileName);
            Assert.True(library.ProjectFileValid);

            // The download, upload and online change of the project run through the package.
            Assert.IsType<DownloadInvokeAction>(library.TargetExecution.Download.CustomInvoke);
            Assert.IsType<UploadQueryAction>(library.TargetExecution.Upload.CustomQuery);
            Assert.IsType<OnlineChangeInvokeAction>(library.TargetExecution.OnlineChange.CustomInvoke);
        }

        [Fact]
        public void RemovedControllerProjectFirstClosesTheDeviceWindow()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Conveyor", out project);

            // Finding the Device window's frame needs the shell (WPF), which does not run here.
            var stop = Record.Exception(() => fixture.Host.CloseProject(project));

            Assert.NotNull(stop);
            Assert.Contains("GetToolWindow", stop.StackTrace);
            Assert.True(DeviceInfo.Instance.Initialized);
        }

        [Fact]
        public void ProjectOfAnotherKindIsLeftAlone()
        {
            bool wasInitialized = DeviceInfo.Instance.Initialized;
            fixture.Host.Solution.Projects.Add(new ISaGRAF.Acf.Core.Authoring.AcfProject { Name = "Documents", CamProject = new ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Library(fixture.Package) });

            Assert.Equal(wasInitialized, DeviceInfo.Instance.Initialized);
        }
    }
}
