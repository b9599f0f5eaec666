using System;

namespace ISaGRAF.CCW.Core.Authoring
{
    public class CcwDocumentManager
    {
        public CcwDocumentManager(System.IServiceProvider host) { }
        public virtual ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Library CreateLibrary(System.IServiceProvider provider) { return default; }
        public virtual ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Library GetProject(System.IO.FileInfo file) { return default; }
    }
}
