// Stand-in for the workbench document manager (ISaGRAF.CCW.Core.Authoring): creates project libraries and opens project files into them.
using System;
using System.IO;
using ISaGRAF.ISaGRAF5.Control.Iec61131;

namespace ISaGRAF.CCW.Core.Authoring
{
    public class CcwDocumentManager
    {
        public CcwDocumentManager(IServiceProvider host)
        {
            Host = host;
        }

        public IServiceProvider Host { get; }

        public virtual Isa5Library CreateLibrary(IServiceProvider provider)
        {
            return new Isa5Library(provider);
        }

        // Creates a library for the project file; nothing is read from the file.
        public virtual Isa5Library GetProject(FileInfo file)
        {
            Isa5Library library = CreateLibrary(Host);
            library.ProjectFile = file;
            return library;
        }
    }
}
