/*
 * Checks the package the shared fixture created. Its type allows one instance per process and
 * publishes it through the static Instance. Host initialization loaded the workbench package and
 * registered an offline and an online style for every exported controller style.
 */
using System;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using ISaGRAF.ISaGRAF5;
using SELDALOR.Micro800Controller;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    [Collection("Package")]
    public class PackageStartTests
    {
        private readonly PackageFixture fixture;

        public PackageStartTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ConstructionPublishesTheOnlyPackage()
        {
            Assert.Same(fixture.Package, CcwVsxPackage.Instance);
            // A second construction must throw with exactly this message and leave Instance
            // pointing at the fixture's package.
            var second = Assert.Throws<Exception>(() => new CcwVsxPackage());
            Assert.Equal("CCW Already initialized", second.Message);
            Assert.Same(fixture.Package, CcwVsxPackage.Instance);
        }

        [Fact]
        public void InitializeLoadsTheWorkbenchPackageAndRegistersTheControllerStyles()
        {
            Assert.Contains(Isa5Vsct.GuidISa5Pkg, fixture.Host.Shell.LoadedPackages);

            // Each exported controller style is registered offline and online.
            var styles = NodeStyleProviders.ControllerNodeStyleProviderInstance.GetNodeStyles().ToList();
            // Six controller styles are expected, and each must resolve in the host's style
            // service in both states.
            Assert.Equal(6, styles.Count);
            foreach (IControllerNodeStyle style in styles)
            {
                Assert.NotNull(fixture.Host.Styles.GetStyle(style.OfflineStyle));
                Assert.NotNull(fixture.Host.Styles.GetStyle(style.OnlineStyle));
            }

            Assert.NotNull(fixture.Host.Styles.GetStyle(GuidList.GuidOptimusProgramsFolderOpenStyle));
        }
    }
}
