using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800Controller
{
    public class NsPlaceholder__ { }
}
