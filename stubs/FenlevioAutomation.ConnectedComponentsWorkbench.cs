using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench
{
    public class NsPlaceholder__ { }
}
