using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask
{
    public class CCWErrorTaskServiceProvider
    {
        public CCWErrorTaskServiceProvider(Microsoft.VisualStudio.Shell.ServiceProvider arg0) { }
        public void Clear() { }
    }

    public class CCWPreCompileTask
    {
        public static bool IsProjectInDownloadTask { get; set; }
    }

    public class DatalogBuildTask
    {
    }

    public class ModbusMappingBuildTask
    {
    }

    public class RecipeBuildTask
    {
    }

    public class Micro800BuildTask
    {
        public void Execute() { }
    }

}
