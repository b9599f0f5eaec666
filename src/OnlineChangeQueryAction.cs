using ISaGRAF.ISaGRAF5.DeviceManagement;

//This custom command is used to discover whether  Online Change  button should be enabled or not
//
namespace SELDALOR.Vsx
{
    using ISaGRAF.Acf.VsxBase.Shell;
    using SELDALOR.Micro800Controller;
    using SELDALOR.RunModeDownload;
    using System;

    /// <summary>
    /// Enabled when the connected controller allows online change
    /// and it is in Run Mode Download.
    /// </summary>
    public class OnlineChangeQueryAction : IIsa5TargetCustomQuery
    {
        /// <summary>
        /// Throws when the sender is not an AcfCamProjectMenuCommand.
        /// </summary>
        public void Query(object sender, EventArgs args)
        {
            AcfCamProjectMenuCommand command = sender as AcfCamProjectMenuCommand;
            AcfCamProjectMenuCommandEventArgs eventArgs = args as AcfCamProjectMenuCommandEventArgs;

            if (command == null)
            {
                throw new ArgumentNullException();
            }

            // Any other event args type leaves the command disabled. Online change requires the
            // controller to be in Run Mode Download, which is the opposite of the download and
            // upload checks.
            command.Enabled = (eventArgs != null) && 
                ConnectedController.Instance.EnableOnlineChange &&
                RmdFacade.GetRmdStatusQuerier().IsInRmd();
        }
    }
}
