using System;

namespace SELDALOR.RunModeDownload.StateMachine
{
    public class NsPlaceholder__ { }
}
