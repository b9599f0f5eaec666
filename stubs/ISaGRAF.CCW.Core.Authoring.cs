// Stand-in for the workbench document manager (ISaGRAF.CCW.Core.Authoring): creates project libraries and opens project files into them.
using System;
using System.IO;
using ISaGRAF.Acf.Control.Network;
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

        // Creates a library for the project file. The stand-in's project file lists the
        // project's devices (target names), one a line; the library gets one device info each.
        public virtual Isa5Library GetProject(FileInfo file)
        {
            Isa5Library library = CreateLibrary(Host);
            library.ProjectFile = file;
            if (file.Exists)
            {
                foreach (string line in File.ReadAllLines(file.FullName))
                {
                    if (line.Trim().Length > 0)
                    {
                        library.DeviceInfos.Add(new AcfDeviceInfo { Name = line.Trim() });
                    }
                }
            }

            return library;
        }
    }
}
