using ISaGRAF.Acf.VsxBase.Shell;
using SELDALOR.RunModeDownload;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The package's download, upload and online change queries: download and upload need the
    /// controller out of Run Mode Download, online change needs it in.
    /// </summary>
    [Collection("Package")]
    public class TargetExecutionTests
    {
        // The command starts in the other state, so the query must set it.
        private static void AssertQuery(bool expected, ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetCustomQuery action, System.EventArgs args)
        {
            var command = new AcfCamProjectMenuCommand { Enabled = !expected };
            action.Query(command, args);
            Assert.Equal(expected, command.Enabled);
        }

        [Fact]
        public void DownloadAndUploadAreEnabledOutsideRunModeDownloadOnly()
        {
            RmdFacade.InRmd = false;
            AssertQuery(true, new DownloadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
            AssertQuery(true, new UploadQueryAction(), new AcfCamProjectMenuCommandEventArgs());

            RmdFacade.InRmd = true;
            try
            {
                AssertQuery(false, new DownloadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
                AssertQuery(false, new UploadQueryAction(), new AcfCamProjectMenuCommandEventArgs());
            }
            finally
            {
                RmdFacade.InRmd = false;
            }
        }

        [Fact]
        public void OnlineChangeNeedsRunModeDownload()
        {
            RmdFacade.InRmd = false;
            AssertQuery(false, new OnlineChangeQueryAction(), new AcfCamProjectMenuCommandEventArgs());
        }

        [Fact]
        public void QueryWithOtherArgumentsDisablesAndWithoutACommandThrows()
        {
            AssertQuery(false, new DownloadQueryAction(), System.EventArgs.Empty);
            Assert.Throws<System.ArgumentNullException>(() => new DownloadQueryAction().Query(new object(), new AcfCamProjectMenuCommandEventArgs()));
        }
    }
}
