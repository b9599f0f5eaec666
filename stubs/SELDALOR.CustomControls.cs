// Stand-in for the workbench's custom dialogs (SELDALOR.CustomControls): a command-link choice dialog that shows nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SELDALOR.CustomControls
{
    // Shows nothing. ShowDialogWindow records the title and message and selects the available
    // item whose command is PresetCommandID; by default (null) no item is selected, as when
    // the user closes the dialog.
    public class CommandLinkDialog
    {
        public static int? PresetCommandID { get; set; }

        public static string LastTitle { get; private set; }

        public static string LastMessage { get; private set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string ExtendedMessage { get; set; }

        public CommandLinkItem SelectedItem { get; private set; }

        public void ShowDialogWindow(IWin32Window owner, List<CommandLinkItem> items)
        {
            LastTitle = this.Title;
            LastMessage = this.Message;
            this.SelectedItem = PresetCommandID == null || items == null
                ? null
                : items.FirstOrDefault(item => item.IsAvailable && item.CommandID == PresetCommandID.Value);
        }
    }

    public class CommandLinkItem
    {
        public CommandLinkItem(int commandID, string text)
        {
            this.CommandID = commandID;
            this.Text = text;
        }

        public int CommandID { get; }

        public string Text { get; }

        public bool IsAvailable { get; set; } = true;
    }
}
