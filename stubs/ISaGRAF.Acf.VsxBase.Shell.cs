// Stand-in for the Visual Studio shell integration base (ISaGRAF.Acf.VsxBase.Shell): project menu commands and the arguments of their events.
using System;
using System.Collections.Generic;

namespace ISaGRAF.Acf.VsxBase.Shell
{
    public class AcfCamProjectMenuCommand
    {
        public bool Enabled { get; set; }
    }

    public class AcfCamProjectMenuCommandEventArgs : EventArgs
    {
        // Value passed in with the command, if any.
        public object InValue { get; set; }

        public bool Failed { get; set; }

        public IList<Exception> FailureReasons { get; } = new List<Exception>();
    }
}
