using ISaGRAF.ISaGRAF5.DeviceManagement;

//This custom command is used to discover whether Download Button should be enabled or not
//
namespace SELDALOR.Vsx
{
    using ISaGRAF.Acf.VsxBase.Shell;
    using SELDALOR.Micro800Controller;
    using SELDALOR.RunModeDownload;
    using System;

    /// <summary>
    /// Enabled when the connected controller allows download
    /// and it is not in Run Mode Download.
    /// </summary>
    public class DownloadQueryAction : IIsa5TargetCustomQuery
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

            // Disabled while in Run Mode Download, and also when the event args are not
            // AcfCamProjectMenuCommandEventArgs.
            command.Enabled = (eventArgs != null) && 
                ConnectedController.Instance.EnableDownload && 
                !RmdFacade.GetRmdStatusQuerier().IsInRmd();
        }
    }
}
