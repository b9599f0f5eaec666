// Stand-in for the workbench's controller change (FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange): the change-controller command, recorded in memory.
using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange
{
    public class ControllerChangeManager
    {
        public static ControllerChangeManager Instance { get; } = new ControllerChangeManager();

        // True while the project is switched to another controller.
        public bool IsMorphingController { get; set; }

        public int ChangeControllerCommandCount { get; private set; }

        public void ExecuteChangeControllerCommand()
        {
            this.ChangeControllerCommandCount++;
        }
    }
}
