using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.ConfigPresenter
{
    public class NsPlaceholder__ { }
}
