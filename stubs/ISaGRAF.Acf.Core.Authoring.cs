using System;

namespace ISaGRAF.Acf.Core.Authoring
{
    public enum AcfCommandStatus
    {
        Enabled,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfDocumentManagerAttribute : Attribute
    {
        public AcfDocumentManagerAttribute(System.Type arg0, int arg1) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfPortAttribute : Attribute
    {
        public AcfPortAttribute(System.Type arg0) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfTreeNodeTypeAttribute : Attribute
    {
        public AcfTreeNodeTypeAttribute(System.Type arg0) { }
    }

    public class AcfDocumentSavedEventArgs : EventArgs
    {
    }

    public enum AcfImportExportStatus
    {
        Imported,
        Importing,
    }

    public class AcfTreeNode
    {
        public object GetPropertyObject() { return default; }
        public object/*?*/ Document { get; set; } // DeviceWindow.cs:788
    }

    public interface IAcfCamProject
    {
    }

    public interface IAcfElement
    {
        object/*?*/ Root { get; set; } // AnnexedFilePort.cs:169
    }

    public interface IAcfProject
    {
        ISaGRAF.Acf.Core.Authoring.IAcfCam CamProject { get; set; }
        object/*?*/ FindTreeNode(ISaGRAF.Acf.Core.Authoring.IAcfCam camProject); // CcwDeviceCatalog.cs:352
        object Name { get; set; }
    }

    public interface IAcfSolution
    {
        System.Collections.Generic.IList<ISaGRAF.Acf.Core.Authoring.IAcfProject> Projects { get; set; }
        string FullName { get; set; }
    }

    public interface IAcfTreeNode
    {
        object/*?*/ Nodes { get; set; } // OptimusControllerNodeType.cs:161
        object/*?*/ Selection { get; set; } // OptimusControllerNodeType.cs:102
    }

    public interface IAcfTreeNodeService
    {
        event System.Action<ISaGRAF.Acf.Core.Authoring.IAcfTreeNode[]> SelectionChanged;
    }

    public interface IAcfTreeNodeFactory
    {
        void AddChildNode(ISaGRAF.Acf.Core.Authoring.IAcfElement arg0, object/*?*/ arg1); // OptimusControllerNodeType.cs:256
    }

    public interface IAcfStyleManager
    {
        ISaGRAF.Acf.Core.Authoring.IAcfStyle GetStyle(System.Guid styleGuid);
        void RegisterStyle(System.Guid offlineStyle, string name, string description, System.Drawing.Image offlineThumb);
    }

    public interface IAcfCam
    {
    }

    public interface IAcfCollection
    {
        object Aggregator { get; set; }
        object/*?*/ BindingList { get; set; } // CCWVsxUtilities.cs:593
    }

    public interface IAcfCollection<T>
    {
        object/*?*/ Aggregator { get; set; } // AnnexedFilePort.cs:162
    }

    public interface IAcfDocument
    {
        bool IsDirty { get; set; }
        event System.EventHandler<ISaGRAF.Acf.Core.Authoring.AcfDocumentSavedEventArgs> DocumentSaved;
    }

    public interface IAcfNotifyChange
    {
        event System.EventHandler<System.ComponentModel.ListChangedEventArgs> ListChanged;
    }

    public interface IAcfStyle
    {
        System.Drawing.Icon Icon { get; set; }
    }

    public interface IAcfTreeNodeCommand
    {
        event System.Action<ISaGRAF.Acf.Core.Authoring.IAcfTreeNode> Invoke;
        event System.Action<ISaGRAF.Acf.Core.Authoring.IAcfTreeNode, ISaGRAF.Acf.Core.Authoring.AcfCommandStatus, string> Query;
    }

    public interface IAcfTreeNodeType
    {
        ISaGRAF.Acf.Core.Authoring.IAcfTreeNodeCommand GetCommandHandler(System.ComponentModel.Design.CommandID cmdId);
    }
}
