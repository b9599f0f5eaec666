/*
 * Converts a System.Drawing.Image into an OLE stdole.IPictureDisp by deriving from AxHost, whose
 * protected static helper does the conversion.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SELDALOR.Vsx
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    internal class BitmapConverter : AxHost
    {
        /// <summary>
        /// Private, so the class is never instantiated; it exists only for that inherited helper.
        /// </summary>
        private BitmapConverter() : base(String.Empty) { }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static stdole.IPictureDisp GetIPictureDispFromImage(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
