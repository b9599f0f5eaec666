// Stand-in for the workbench's build tasks (FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask): tasks that record that they ran, and the error task list.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.BuildTask
{
    // Error tasks kept in memory.
    public class CCWErrorTaskServiceProvider
    {
        public CCWErrorTaskServiceProvider(ServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

        public ServiceProvider ServiceProvider { get; }

        public List<string> Tasks { get; } = new List<string>();

        public void Clear()
        {
            this.Tasks.Clear();
        }
    }

    public class CCWPreCompileTask
    {
        public static bool IsProjectInDownloadTask { get; set; }
    }

    // Execute generates nothing: it counts the run and adds the task to ExecutedTasks.
    public abstract class Micro800BuildTask
    {
        public static List<Micro800BuildTask> ExecutedTasks { get; } = new List<Micro800BuildTask>();

        public int ExecutionCount { get; private set; }

        public void Execute()
        {
            this.ExecutionCount++;
            ExecutedTasks.Add(this);
        }
    }

    public class DatalogBuildTask : Micro800BuildTask
    {
    }

    public class ModbusMappingBuildTask : Micro800BuildTask
    {
    }

    public class RecipeBuildTask : Micro800BuildTask
    {
    }
}
