// Stand-in for the motion feature page (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.MotionUI): creates the host of the axis status page.
using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.MotionUI
{
    public class MotionPageCreator
    {
        public WPFControlContainer GetMotionStatusControl()
        {
            return new WPFControlContainer();
        }
    }
}
