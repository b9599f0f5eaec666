using System;

namespace ISaGRAF.Acf.VsxBase.Shell
{
    public class AcfCamProjectMenuCommand
    {
        public object/*?*/ Enabled { get; set; } // DownloadQueryAction.cs:33
    }
    public class AcfCamProjectMenuCommandEventArgs : EventArgs
    {
        public bool Failed { get; set; }
        public object/*?*/ FailureReasons { get; set; } // ControllerConnectionEventHandler.cs:379
        public object/*?*/ InValue { get; set; } // ControllerConnectionEventHandler.cs:386
    }
}
