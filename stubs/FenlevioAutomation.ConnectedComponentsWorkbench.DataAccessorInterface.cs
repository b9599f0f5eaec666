using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessorInterface
{
    public class NsPlaceholder__ { }
}
