using System;

namespace ISaGRAF.Acf.VsxBase.Project
{
    public class BuildableProjectConfiguration
    {
    }

    public class ProjectConfiguration
    {
    }

    public interface IAcfFactory<TProject,TBuildable>
    {
    }

    public interface IAcfPart
    {
    }
    public class CCWBuildableProjectConfiguration
    {
        public CCWBuildableProjectConfiguration(ISaGRAF.Acf.VsxBase.Project.ProjectConfiguration param) { }
    }
}
