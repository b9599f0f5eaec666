using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessor
{
    public class NsPlaceholder__ { }
}
