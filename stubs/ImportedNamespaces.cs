// Stand-in for namespaces of the workbench and its libraries that the package imports but takes
// nothing from: each needs one type to exist, so each holds an empty marker.

namespace FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.AddDevice
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.ConfigPresenter
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessor
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessorInterface
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationServiceInterface
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Logger
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800Controller
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages.ArchiveManagerUI
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUI.ProjectSetting
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUIPulsedImplementation
{
    internal static class NamespaceMarker
    {
    }
}

namespace FenlevioAutomation.ConnectedComponentsWorkbench
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Aam.Control.TreePart
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Aam.Resources
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Aam
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Authoring.Application
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.CommonServices
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Control.Aam
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Control.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Control.Iec61131.Authoring
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Control.Iec61131
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.DataImport
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.DebugEngine
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Editing
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Fmi.Authoring
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.ProjectType.Authoring
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.ProjectType.Nodes
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.Vsx.Base
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf.VsxBase.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Acf
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.CCW.RMD.Vsx
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.CCW.UI.Framework.TargetInfoProvider
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.CCW
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.GenericComponents.Authoring.TypeSystem.Iec61131.Variables
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.Control.IIsa5IODevices
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.DeviceManagement.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.Tree
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.ISaGRAF5.Vsx
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Workbench.Aam.CCW
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Workbench.Aam.Core.Authoring
{
    internal static class NamespaceMarker
    {
    }
}

namespace ISaGRAF.Workbench.Aam
{
    internal static class NamespaceMarker
    {
    }
}

namespace RA.IDF.BasicObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace RA.IDF.Comm.Message
{
    internal static class NamespaceMarker
    {
    }
}

namespace RA.IDF.Comm
{
    internal static class NamespaceMarker
    {
    }
}

namespace SELDALOR.BuildTask
{
    internal static class NamespaceMarker
    {
    }
}

namespace SELDALOR.Micro800Controller.ACD
{
    internal static class NamespaceMarker
    {
    }
}

namespace SELDALOR.Micro800DeviceBrowserDependency
{
    internal static class NamespaceMarker
    {
    }
}

namespace SELDALOR.RunModeDownload.StateMachine
{
    internal static class NamespaceMarker
    {
    }
}
