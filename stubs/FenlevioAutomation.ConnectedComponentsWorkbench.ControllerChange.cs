using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange
{
    public class ControllerChangeManager
    {
        public static FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange.ControllerChangeManager Instance { get; set; }
        public void ExecuteChangeControllerCommand() { }
        public bool IsMorphingController { get; set; }
    }
}
