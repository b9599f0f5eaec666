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
    public class SCcwImportControllerInfoProvider
    {
    }

    // Service key of the local controller-info provider.
    public class SCcwLocalControllerInfoProvider
    {
    }
}
