using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext
{
    public class CCWHelpContextProvider
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext.CCWHelpContextProvider Instance { get; set; }
        public event System.Action<string> DisplayHelpCallBack;
        public event System.Action<string> SetHelpContextCallBack;
    }

    public class HelpTopicProvider
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext.HelpTopicProvider Instance { get; set; }
        public string GetTopic(string arg0) { return default; }
    }
}
