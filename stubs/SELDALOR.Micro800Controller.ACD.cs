using System;

namespace SELDALOR.Micro800Controller.ACD
{
    public class NsPlaceholder__ { }
}
