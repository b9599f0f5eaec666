using System;

namespace ISaGRAF.Acf.ProjectType.TreeNodes
{
    public class NodeConfig
    {
        public virtual bool CanDeleteItem() { return default; }
        protected virtual void CopyInvoke(ISaGRAF.Acf.Core.DistributedComponents.IAcfExportSession envelope) { }
        protected virtual bool CopyQuery() { return default; }
        public virtual void Delete() { }
        public virtual string GetEditLabel() { return default; }
        protected virtual void PasteInvoke(ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope) { }
        protected virtual bool PasteQuery(ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope) { return default; }
        public virtual void PostInit() { }
        public virtual void SetEditLabel(string label) { }
        public virtual string Caption { get { return default; } }
        public virtual int ImageIndex { get { return default; } }
    }
}
