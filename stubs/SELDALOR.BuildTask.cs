using System;

namespace SELDALOR.BuildTask
{
    public class NsPlaceholder__ { }
}
