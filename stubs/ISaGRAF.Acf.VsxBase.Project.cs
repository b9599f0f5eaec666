// Stand-in for the Visual Studio project integration base (ISaGRAF.Acf.VsxBase.Project): project configurations and the part factories that turn them into buildable ones.
using System;

namespace ISaGRAF.Acf.VsxBase.Project
{
    public class ProjectConfiguration
    {
    }

    public class BuildableProjectConfiguration
    {
        public BuildableProjectConfiguration(ProjectConfiguration projectConfiguration)
        {
            ProjectConfiguration = projectConfiguration;
        }

        public ProjectConfiguration ProjectConfiguration { get; }
    }

    public class CCWBuildableProjectConfiguration : BuildableProjectConfiguration
    {
        public CCWBuildableProjectConfiguration(ProjectConfiguration projectConfiguration)
            : base(projectConfiguration)
        {
        }
    }

    public interface IAcfPart
    {
        object SyncRoot { get; }
    }

    public interface IAcfFactory<TProject, TBuildable>
    {
        TBuildable CreatePart(TProject param);
    }
}
