// Stand-in for the workbench's general utilities (FenlevioAutomation.ConnectedComponentsWorkbench.Utilities): shell helpers that record their calls instead of touching the IDE.
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Utilities
{
    public static class Utility
    {
        // The DTE object of the running IDE; the host sets it.
        public static EnvDTE80.DTE2 ApplicationObject { get; set; }

        public static ToolWindowPane LastCentralizedToolWindow { get; private set; }

        public static Size LastCentralizedSize { get; private set; }

        public static string LastHelpTopic { get; private set; }

        public static List<Guid> BroughtUpToolWindows { get; } = new List<Guid>();

        public static void CentralizeFrame(ToolWindowPane toolWindow, int w, int h)
        {
            LastCentralizedToolWindow = toolWindow;
            LastCentralizedSize = new Size(w, h);
        }

        public static void DisplayF1HelpTopic(string keyword)
        {
            LastHelpTopic = keyword;
        }

        public static EnvDTE80.DTE2 GetApplicationObject()
        {
            return ApplicationObject;
        }

        // Blank or non-numeric text gives 0.
        public static int IntParse(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }

        public static void BringUpToolWindow(Guid toolWindowGuid)
        {
            BroughtUpToolWindows.Add(toolWindowGuid);
        }
    }

    // Command ids of the download/upload choice dialog; each id is distinct.
    public static class CCWActionsIds
    {
        public const int ToggleOnlineCommand = 1;
        public const int UploadCommand = 2;
        public const int DebugWithCommand = 3;
    }

    public enum ConfigSolutionsTarget
    {
        OffLine,
        OnLine,
    }

    public class CCWGradient
    {
        public static IVsUIShell2 LastUIShell { get; private set; }

        public static int UpdateCount { get; private set; }

        public static void Update(IVsUIShell2 uiShell)
        {
            LastUIShell = uiShell;
            UpdateCount++;
        }
    }
}
