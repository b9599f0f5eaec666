using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.ArchiveManagerUI
{
    public class NsPlaceholder__ { }
}
