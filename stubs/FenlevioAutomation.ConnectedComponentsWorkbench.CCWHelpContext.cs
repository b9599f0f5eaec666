// Stand-in for the workbench's F1 help context (FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext): help keyword callbacks and a keyword-to-topic table.
using System;
using System.Collections.Generic;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext
{
    // Passes help requests on to whoever subscribed (the device window).
    public class CCWHelpContextProvider
    {
        public static CCWHelpContextProvider Instance { get; } = new CCWHelpContextProvider();

        public event Action<string> DisplayHelpCallBack;

        public event Action<string> SetHelpContextCallBack;

        public void SetHelpContext(string keyword)
        {
            this.SetHelpContextCallBack?.Invoke(keyword);
        }

        public void DisplayHelp(string keyword)
        {
            this.DisplayHelpCallBack?.Invoke(keyword);
        }
    }

    public class HelpTopicProvider
    {
        private readonly Dictionary<string, string> topics = new Dictionary<string, string>();

        public static HelpTopicProvider Instance { get; } = new HelpTopicProvider();

        public void SetTopic(string key, string topic)
        {
            this.topics[key] = topic;
        }

        // A key without a registered topic is used as the topic itself.
        public string GetTopic(string key)
        {
            string topic;
            return key != null && this.topics.TryGetValue(key, out topic) ? topic : key;
        }
    }
}
