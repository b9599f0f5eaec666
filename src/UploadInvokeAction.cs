using ISaGRAF.ISaGRAF5.DeviceManagement;

//This custom command is used when user clicks Upload Button
//
namespace SELDALOR.Vsx
{
    using System;

    public class UploadInvokeAction : IIsa5TargetCustomInvoke
    {
        /// <summary>
        /// Does nothing when the command is clicked.
        /// </summary>
        public void Invoke(object sender, EventArgs args)
        {
        }
    }
}
