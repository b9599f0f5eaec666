// Stand-in for the CCW shell helpers (SELDALOR.CCWShellUtilities): finds the Micro800 project, device and paths from state a host sets.
using System;
using System.Collections.Generic;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using ISaGRAF.Acf.Control.Iec61131.Aam;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.Internal.Control;
using SELDALOR.Framework.AutoRenamePackage;
using SELDALOR.Micro800Controller;

namespace SELDALOR.CCWShellUtilities
{
    // The Micro800 project of the open solution. A host (test, example program) sets the
    // properties; the Get methods hand them back.
    public static class Micro800Utility
    {
        public static IAcfCamProject Micro800CamProject { get; set; }
        public static IAcfConfiguration Micro800Device { get; set; }
        public static IAcfResource Micro800Resource { get; set; }
        public static string Micro800ProjectPath { get; set; }
        public static DeviceContext CurrentDeviceContext { get; set; }
        public static CIPProductID ProductID { get; set; }
        public static IAutoRenameService AutoRenameService { get; set; }
        public static bool CommandUIUpdated { get; private set; }
        public static bool DeviceSelectedInTreeview { get; private set; }

        // Each project keeps the images compiled from it.
        public static IIsa5ResourceImageInfo CompiledImageInfo
        {
            get { return (Micro800CamProject as Isa5Library)?.CompiledImageInfo; }
            set { ((Isa5Library)Micro800CamProject).CompiledImageInfo = value; }
        }

        public static IIsa5ResourceImageInfo PreviousCompiledImageInfo
        {
            get { return (Micro800CamProject as Isa5Library)?.PreviousCompiledImageInfo; }
            set { ((Isa5Library)Micro800CamProject).PreviousCompiledImageInfo = value; }
        }

        public static IAcfCamProject GetMicro800CamProject()
        {
            return Micro800CamProject;
        }

        public static IAcfConfiguration GetMicro800Device()
        {
            return Micro800Device;
        }

        public static IAcfResource GetMicro800Resource()
        {
            return Micro800Resource;
        }

        public static DeviceContext GetCurrentDeviceContext()
        {
            return CurrentDeviceContext;
        }

        // A null device means the Micro800 device of the solution.
        public static CIPProductID GetProductID(IAcfConfiguration device)
        {
            if (device == null || device == Micro800Device)
            {
                return ProductID;
            }

            return default(CIPProductID);
        }

        public static IAutoRenameService GetAutoRenameService()
        {
            return AutoRenameService;
        }

        public static IIsa5ResourceImageInfo GetCompiledImageInfo()
        {
            return CompiledImageInfo;
        }

        public static IIsa5ResourceImageInfo GetPreviousCompiledImageInfo()
        {
            return PreviousCompiledImageInfo;
        }

        // Errors and warnings the project's code holds; a build reports them. A host (or a test)
        // sets them.
        public static System.Collections.Generic.List<string> ProjectErrors { get; } = new System.Collections.Generic.List<string>();
        public static System.Collections.Generic.List<string> ProjectWarnings { get; } = new System.Collections.Generic.List<string>();

        // A build runs in memory: it saves the project, reports the project's errors and warnings
        // in the error list and, without errors, compiles a new image when the old one is stale.
        public static void BuildMicro800Project(bool waitForCompletion)
        {
            ConnectedController controller = ConnectedController.Instance;
            controller.Building = true;
            bool compile = controller.IsProjectDirty || !controller.IsCompilationUpToDate || CompiledImageInfo == null;
            controller.IsProjectDirty = false;
            foreach (string error in ProjectErrors)
            {
                ErrorListWindowUtility.AddError(null, Microsoft.VisualStudio.Shell.TaskErrorCategory.Error, Microsoft.VisualStudio.Shell.TaskCategory.BuildCompile, error);
            }

            foreach (string warning in ProjectWarnings)
            {
                ErrorListWindowUtility.AddError(null, Microsoft.VisualStudio.Shell.TaskErrorCategory.Warning, Microsoft.VisualStudio.Shell.TaskCategory.BuildCompile, warning);
            }

            bool succeeded = ProjectErrors.Count == 0;
            if (succeeded && compile)
            {
                PreviousCompiledImageInfo = CompiledImageInfo;
                CompiledImageInfo = new Isa5ResourceImageInfo(Micro800Resource);
            }

            SELDALOR.ShellExtensions.CCWPostCompileTask.IsMicro800PrjSuccessful = succeeded;
            controller.IsCompilationUpToDate = succeeded;
            controller.WasBuiltAfterOpen = true;
            controller.Building = false;
        }

        public static void CleanMicro800Project(bool waitForCompletion)
        {
            ConnectedController.Instance.IsCompilationUpToDate = false;
        }

        // Runs the project's download command, as the workbench's Download menu does.
        public static void ExecuteDownload()
        {
            GetTargetExecution()?.Download.Invoke(null, new ISaGRAF.Acf.VsxBase.Shell.AcfCamProjectMenuCommandEventArgs());
        }

        // Runs the project's upload command; a discovery says so in the command's value.
        public static void ExecuteUpload(bool isDiscoverOperation)
        {
            GetTargetExecution()?.Upload.Invoke(null, new ISaGRAF.Acf.VsxBase.Shell.AcfCamProjectMenuCommandEventArgs { InValue = isDiscoverOperation ? "Discover" : null });
        }

        private static ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution GetTargetExecution()
        {
            return Micro800CamProject?.GetService(typeof(ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution)) as ISaGRAF.ISaGRAF5.DeviceManagement.IIsa5TargetExecution;
        }

        public static void SelectMicro800DeviceInTreeview()
        {
            DeviceSelectedInTreeview = Micro800Device != null;
        }

        public static void UpdateCommandUI(bool immediate)
        {
            CommandUIUpdated = true;
        }
    }

    // The shell utilities register themselves with the workbench's service locator when first
    // touched; they keep the consumers that listen to variable events and the symbol table.
    public class CCWShellUtilities : ICCWShellUtilities
    {
        private CCWShellUtilities()
        {
            CCWSingleton.Instance.AddServiceProvider(CCWSingleton.Provider_CCWShellUtilities, this);
        }

        public static CCWShellUtilities Instance { get; } = new CCWShellUtilities();

        public static Guid Micro800ToolWindowGuid { get; set; }

        public List<object> EventConsumers { get; } = new List<object>();

        public SymbolTable SymbolTable { get; } = new SymbolTable();

        public ISymbolTableUtils SymbolTableUtils
        {
            get { return SymbolTable; }
        }

        public string GetMicro800ProjectPath()
        {
            return Micro800Utility.Micro800ProjectPath;
        }

        public void RegisterToEventListener(object consumer)
        {
            EventConsumers.Add(consumer);
        }

        public void UnregisterFromEventListener(object consumer)
        {
            EventConsumers.Remove(consumer);
        }
    }

    // The project's symbol table: the variables of each class.
    public class SymbolTable : ISymbolTableUtils
    {
        public Dictionary<SymbolTableClasses, List<IAcfVariable>> Variables { get; } = new Dictionary<SymbolTableClasses, List<IAcfVariable>>();

        public IEnumerable<IAcfVariable> GetSymbolTableVariable(SymbolTableClasses symbolTableClass)
        {
            List<IAcfVariable> variables;
            return Variables.TryGetValue(symbolTableClass, out variables) ? variables : new List<IAcfVariable>();
        }
    }

    // CIP service codes.
    public enum CommandCode : byte
    {
        GetAttributesAll = 0x01,
    }
}
