using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.AddDevice
{
    public class NsPlaceholder__ { }
}
