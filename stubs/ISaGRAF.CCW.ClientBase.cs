// Stand-in for the workbench client services (ISaGRAF.CCW.ClientBase): notification of project import/export progress.
using System;
using ISaGRAF.Acf.Core.Authoring;

namespace ISaGRAF.CCW.ClientBase
{
    public interface IWbImportExportNotificationService
    {
        event Action<AcfImportExportStatus> StatusUpdated;
    }

    public class WbImportExportNotificationService : IWbImportExportNotificationService
    {
        public event Action<AcfImportExportStatus> StatusUpdated;

        public AcfImportExportStatus? Status { get; private set; }

        public void UpdateStatus(AcfImportExportStatus status)
        {
            Status = status;
            StatusUpdated?.Invoke(status);
        }
    }
}
