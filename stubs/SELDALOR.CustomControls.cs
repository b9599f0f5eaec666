using System;

namespace SELDALOR.CustomControls
{
    public class CommandLinkDialog
    {
        public string ExtendedMessage { get; set; }
        public void ShowDialogWindow(object/*?*/ arg0, System.Collections.Generic.List<SELDALOR.CustomControls.CommandLinkItem> items) { } // CcwVsxPackage.cs:1182
        public string Message { get; set; }
        public object/*?*/ SelectedItem { get; set; } // CcwVsxPackage.cs:1186
        public string Title { get; set; }
    }

    public class CommandLinkItem
    {
        public CommandLinkItem(object/*?*/ debugWithCommand, string rmcActionNameEnterRmc) { } // CcwVsxPackage.cs:1131
        public CommandLinkItem(object/*?*/ toggleOnlineCommand, string downloadCurrentProject) { } // CcwVsxPackage.cs:1173
        public CommandLinkItem(object/*?*/ uploadCommand, string uploadProjectOverwrite) { } // CcwVsxPackage.cs:1176
        public object/*?*/ IsAvailable { get; set; }
    }
}
