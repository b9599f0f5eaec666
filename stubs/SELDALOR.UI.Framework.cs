using System;

namespace SELDALOR.UI.Framework
{
    public class IdentifiedValue
    {
        public SELDALOR.Micro800Controller.UserAction Value { get; set; }
        public IdentifiedValue(object/*?*/ userDefinedNameProp, string deviceNodeName) { } // OptimusControllerNode.cs:123
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public object Initiator { get; set; }
        public object/*?*/ NewValue { get; set; } // OptimusControllerNode.cs:312
    }
    public static class CCWMessageBox
    {
        public static void Show(string generalUtilitiesProjectDBVersionTooHighMessage, string connectedComponentsCaption, System.Windows.Forms.MessageBoxButtons oK, System.Windows.Forms.MessageBoxIcon error) { }
        public static System.Windows.Forms.DialogResult Show(string versionMismatchWithController, string versionMismatchWithControllerCaption, System.Windows.Forms.MessageBoxButtons oKCancel, System.Windows.Forms.MessageBoxIcon exclamation, System.Windows.Forms.MessageBoxDefaultButton button1) { return default; }
        public static void ShowError(string arg0, string uploadProjectVersionDifferentError_Caption) { }
        public static void ShowWarning(string controllerOutOfBoxUpload, string connectedComponentsCaption) { }
    }
}
