using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.MotionUI
{
    public class MotionPageCreator
    {
        public FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.WPFControlContainer GetMotionStatusControl() { return default; }
    }
}
