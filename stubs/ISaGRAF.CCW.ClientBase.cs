using System;

namespace ISaGRAF.CCW.ClientBase
{
    public interface IWbImportExportNotificationService
    {
        event System.Action<ISaGRAF.Acf.Core.Authoring.AcfImportExportStatus> StatusUpdated;
    }
}
