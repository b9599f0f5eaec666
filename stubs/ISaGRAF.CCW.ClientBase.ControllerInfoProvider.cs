// Stand-in for the controller-info providers (ISaGRAF.CCW.ClientBase.ControllerInfoProvider): what the offline project and the last imported project say about their controller.
using System;
using ISaGRAF.Acf.Control;

namespace ISaGRAF.CCW.ClientBase.ControllerInfoProvider
{
    public interface ICcwControllerInfo
    {
        string MajorTargetRevision { get; }
    }

    public class CcwControllerInfo : ICcwControllerInfo
    {
        public string MajorTargetRevision { get; set; }
    }

    public interface ICcwImportControllerInfoProvider
    {
        ICcwControllerInfo GetLastImportControllerInfo();
    }

    public interface ICcwLocalControllerInfoProvider
    {
        ICcwControllerInfo GetLocalControllerInfo(IAcfConfiguration config);
    }

    // Service key of the import controller-info provider.
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("3E49716B-C981-5466-A196-3A6AE94F3CDA")]
    public class SCcwImportControllerInfoProvider
    {
    }

    // Service key of the local controller-info provider.
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("2B6C54B2-111C-5E42-902A-59903BB606AB")]
    public class SCcwLocalControllerInfoProvider
    {
    }
}
