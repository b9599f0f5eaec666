// Stand-in for the workbench client services (ISaGRAF.CCW.ClientBase): notification of project import/export progress.
using System;
using ISaGRAF.Acf.Core.Authoring;

namespace ISaGRAF.CCW.ClientBase
{
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("10D5B809-7485-5CFD-9219-B23CEEDB7B40")]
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
