// Stand-in for the workbench shell extensions (SELDALOR.ShellExtensions): the results of the post-compile tasks.
using System;

namespace SELDALOR.ShellExtensions
{
    public enum CompileStatus
    {
        NotCompiled,
        Succeeded,
        Failed,
    }

    // Holds what the build and the post-compile tasks report; the build code sets these values.
    public static class CCWPostCompileTask
    {
        public static bool IsMicro800PrjSuccessful { get; set; }

        public static bool UnknownModuleCompileTask { get; set; }

        public static CompileStatus DatalogCompileTask { get; set; }

        public static CompileStatus RecipeCompileTask { get; set; }

        public static CompileStatus ModbusCompileTask { get; set; }

        // The device configuration is valid when no post-compile task failed. Nothing is shown,
        // whatever IsShowingMessageBoxes says.
        public static bool ValidateConfiguration(object caller, bool IsShowingMessageBoxes)
        {
            return DatalogCompileTask != CompileStatus.Failed
                && RecipeCompileTask != CompileStatus.Failed
                && ModbusCompileTask != CompileStatus.Failed;
        }
    }
}
