using System;

namespace ISaGRAF.Acf.Core.DistributedComponents
{
    public class AcfFileSystemPort
    {
        public AcfFileSystemPort(System.IServiceProvider provider) { }
        protected virtual void ExportAnnexedDataCore(ISaGRAF.Acf.Core.DistributedComponents.IAcfExtendedProjectInfo projectInfo, ISaGRAF.Acf.Core.DistributedComponents.IAcfExportSession exportSession, ISaGRAF.Acf.Core.Authoring.IAcfElement element) { }
        protected virtual void ImportAnnexedDataCore(ISaGRAF.Acf.Core.DistributedComponents.IAcfExtendedProjectInfo projectInfo, ISaGRAF.Acf.Core.DistributedComponents.IAcfImportSession importSession, ISaGRAF.Acf.Core.Authoring.IAcfElement element, ISaGRAF.Acf.Core.Authoring.IAcfElement owner) { }
        protected virtual void RegisterProject(ISaGRAF.Acf.Core.Authoring.IAcfProject acfProject) { }
        public virtual string BaseFolderName { get { return default; } }
    }

    public interface IAcfEnvelope
    {
    }

    public interface IAcfExportSession
    {
        void Export(ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Configuration config);
        object/*?*/ Envelope { get; set; } // AnnexedFilePort.cs:579
    }

    public interface IAcfImportSession
    {
        void ImportParameterized();
        object/*?*/ AddOwnerParameters(ISaGRAF.ISaGRAF5.Control.Iec61131.Isa5Configuration o); // OptimusControllerNode.cs:628
        object/*?*/ Envelope { get; set; } // OptimusControllerNode.cs:628
    }

    public interface IAcfPortFactory
    {
        ISaGRAF.Acf.Core.DistributedComponents.IAcfImportSession CreateImportSession(ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope);
    }

    public interface IAcfExtendedProjectInfo
    {
        void SyncronizeElements();
    }
    public static class AcfUtil
    {
        public static SELDALOR.Framework.Types.ISaGRAF_RESULT RemoveConfiguration(ISaGRAF.Acf.Control.IAcfConfiguration acfCurrentConfig) { return default; }
    }

    public interface IAcfAnnexedData
    {
        void SetData(System.Runtime.Serialization.IFormatter formatter, object graph);
    }
}
