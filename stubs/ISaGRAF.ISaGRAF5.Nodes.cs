using System;

namespace ISaGRAF.ISaGRAF5.Nodes
{
    public class DataTypeNodeType
    {
    }

    public class FunctionBlockNodeType
    {
    }

    public class FunctionNodeType
    {
    }

    public class ProjectNodeType
    {
    }

    public class ResLibNodeType
    {
    }

    public class ProgramNodeType
    {
        public virtual ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode() { return default; }
        protected virtual void OnParentPaste(ISaGRAF.Acf.Core.Authoring.AcfTreeNode nodeToPaste, ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope) { }
    }

    public class ProgramsNodeType
    {
        public virtual ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode() { return default; }
        public virtual System.Guid StyleDefault { get { return default; } }
        public virtual System.Guid StyleExpanded { get { return default; } }
    }

    public class FunctionBlocksNodeType
    {
        public virtual ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode() { return default; }
        public virtual System.Guid StyleDefault { get { return default; } }
        public virtual System.Guid StyleExpanded { get { return default; } }
    }

    public class FunctionsNodeType
    {
        public virtual ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode() { return default; }
        public virtual System.Guid StyleDefault { get { return default; } }
        public virtual System.Guid StyleExpanded { get { return default; } }
    }

    public class ResourceNodeType
    {
    }

    public class ProgramsNode
    {
        public virtual int ImageIndex { get { return default; } }
    }

    public class FunctionsNode
    {
        public virtual string Caption { get { return default; } }
        public virtual int ImageIndex { get { return default; } }
    }

    public class FunctionBlocksNode
    {
        public virtual int ImageIndex { get { return default; } }
    }

    public class ProgramNode
    {
        public virtual bool CanDeleteItem() { return default; }
        public virtual void Delete() { }
        public virtual void PostInit() { }
        public virtual void RenameAcfTreeNode(string label) { }
    }

    public class ConfigNodeType
    {
        public virtual ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode() { return default; }
        public virtual void InitCommands() { }
        protected virtual void OnParentBuild(ISaGRAF.Acf.Core.Authoring.IAcfTreeNode parentNode, ISaGRAF.Acf.Core.Authoring.IAcfTreeNodeFactory factory) { }
        public virtual System.Guid[] Parents { get { return default; } }
        public virtual int SortPriority { get { return default; } }
        public virtual System.Guid StyleDefault { get { return default; } }
    }
    public static class NodeIcons
    {
        public static string ResourceDefaultName { get; set; }
    }
    public static class ProjectType
    {
        public static class NodeTypes
        {
        public static object/*?*/ Project { get; set; } // OptimusControllerNodeType.cs:48
        }

        public static class NodeTypePriorities
        {
        public static int Configuration { get; set; }
        }
    }
}
