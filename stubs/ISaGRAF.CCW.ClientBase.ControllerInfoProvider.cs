using System;

namespace ISaGRAF.CCW.ClientBase.ControllerInfoProvider
{
    public interface ICcwControllerInfo
    {
        object MajorTargetRevision { get; set; }
    }
    public interface ICcwImportControllerInfoProvider
    {
        ISaGRAF.CCW.ClientBase.ControllerInfoProvider.ICcwControllerInfo GetLastImportControllerInfo();
    }

    public interface ICcwLocalControllerInfoProvider
    {
        ISaGRAF.CCW.ClientBase.ControllerInfoProvider.ICcwControllerInfo GetLocalControllerInfo(ISaGRAF.Acf.Control.IAcfConfiguration config);
    }

    public class SCcwImportControllerInfoProvider
    {
    }

    public class SCcwLocalControllerInfoProvider
    {
    }
}
