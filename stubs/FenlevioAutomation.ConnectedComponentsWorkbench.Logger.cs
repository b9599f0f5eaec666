using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Logger
{
    public class NsPlaceholder__ { }
}
