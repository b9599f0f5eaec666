// Stand-in for the ISaGRAF 5 project-tree nodes (ISaGRAF.ISaGRAF5.Nodes): node types of the project tree and the nodes they create.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.ProjectType.TreeNodes;

namespace ISaGRAF.ISaGRAF5.Nodes
{
    public static class ProjectType
    {
        public static class NodeTypes
        {
            public static Guid Project
            {
                get { return ISaGRAF.Acf.ProjectType.TreeNodes.NodeTypes.Project; }
            }
        }

        public static class NodeTypePriorities
        {
            public static int Configuration { get; set; } = 100;
        }
    }

    public static class NodeIcons
    {
        // Resources are named this text followed by a number.
        public static string ResourceDefaultName { get; set; } = "Resource";
    }

    [Guid("51a3c8e3-1970-410d-8bb7-88a8fc81e800")]
    public class ProjectNodeType : AcfTreeNodeType
    {
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new ProjectNode();
        }
    }

    // Node of a project: the node types under it build its children, and a configuration added
    // to or removed from the project gets or loses its node at once (PostInit is left to the tree).
    public class ProjectNode : AcfTreeNode
    {
        public override void PostInit()
        {
            AcfTreeNodeService service = NodeType?.Service as AcfTreeNodeService;
            if (service == null)
            {
                return;
            }

            foreach (AcfTreeNodeType childType in service.GetChildNodeTypes(NodeType.NodeTypeId))
            {
                childType.BuildChildren(this);
            }

            IAcfConfigurationCollectionProvider provider = Selection?.Element as IAcfConfigurationCollectionProvider;
            if (provider != null)
            {
                provider.Configurations.ListChanged += (sender, e) => ConfigurationsChanged(service, provider, e);
            }
        }

        private void ConfigurationsChanged(AcfTreeNodeService service, IAcfConfigurationCollectionProvider provider, System.ComponentModel.ListChangedEventArgs e)
        {
            if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded)
            {
                foreach (AcfTreeNodeType childType in service.GetChildNodeTypes(NodeType.NodeTypeId).OfType<ConfigNodeType>())
                {
                    new AcfTreeNodeFactory(this, childType).AddChildNode(provider.Configurations[e.NewIndex], null);
                }
            }
            else if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemDeleted)
            {
                foreach (IAcfTreeNode child in Nodes.Where(n => n.Selection?.Element is IAcfConfiguration && !provider.Configurations.Contains((IAcfConfiguration)n.Selection.Element)).ToList())
                {
                    RemoveChild(child);
                }
            }
        }
    }

    [Guid("4a589411-f033-4a74-8db0-3cf77201261c")]
    public class ConfigNodeType : AcfTreeNodeType
    {
        public override Guid[] Parents
        {
            get { return new Guid[] { ProjectType.NodeTypes.Project }; }
        }

        public override int SortPriority
        {
            get { return ProjectType.NodeTypePriorities.Configuration; }
        }

        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new NodeConfig();
        }

        // One child node per configuration of the parent's element.
        protected override void OnParentBuild(IAcfTreeNode parentNode, IAcfTreeNodeFactory factory)
        {
            IAcfConfigurationCollectionProvider provider = parentNode.Selection?.Element as IAcfConfigurationCollectionProvider;
            if (provider == null)
            {
                return;
            }

            foreach (IAcfConfiguration configuration in provider.Configurations)
            {
                factory.AddChildNode(configuration, null);
            }
        }
    }

    [Guid("6e628d97-948e-467f-895f-f96a59c68b01")]
    public class ResourceNodeType : AcfTreeNodeType
    {
    }

    [Guid("973c5b81-fe84-4825-a4a1-0b78053bb491")]
    public class ResLibNodeType : AcfTreeNodeType
    {
    }

    [Guid("e9fcff7b-ecf9-443d-9365-28cbf1ed9741")]
    public class DataTypeNodeType : AcfTreeNodeType
    {
    }

    [Guid("080c0290-aee3-428e-8323-79f481baf32a")]
    public class FunctionNodeType : AcfTreeNodeType
    {
    }

    [Guid("804ac6e5-542e-4b56-9684-4c99ee25010c")]
    public class FunctionBlockNodeType : AcfTreeNodeType
    {
    }

    [Guid("eef52d3f-eb0b-4276-ac79-53ee0737d79f")]
    public class ProgramNodeType : AcfTreeNodeType
    {
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new ProgramNode();
        }
    }

    [Guid("0920b5e9-cf63-412b-bb6b-845a5662f516")]
    public class ProgramsNodeType : AcfTreeNodeType
    {
        public override Guid StyleDefault
        {
            get { return StylesIsa5.ProgramsGroup; }
        }

        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new ProgramsNode();
        }
    }

    [Guid("9e79af65-ecc4-4361-ac86-b7e1964edf5a")]
    public class FunctionsNodeType : AcfTreeNodeType
    {
        public override Guid StyleDefault
        {
            get { return StylesIsa5.FunctionsGroup; }
        }

        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new FunctionsNode();
        }
    }

    [Guid("adc72d88-a6fd-407a-8e19-79d3c362c089")]
    public class FunctionBlocksNodeType : AcfTreeNodeType
    {
        public override Guid StyleDefault
        {
            get { return StylesIsa5.FunctionBlocksGroup; }
        }

        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new FunctionBlocksNode();
        }
    }

    // Node of one program (POU).
    public class ProgramNode : AcfTreeNode
    {
        public IAcfPou Pou
        {
            get { return Selection?.Element as IAcfPou; }
        }
    }

    // Group node listing the programs.
    public class ProgramsNode : AcfTreeNode
    {
        public override string Caption
        {
            get { return "Programs"; }
        }
    }

    // Group node listing the user functions.
    public class FunctionsNode : AcfTreeNode
    {
        public override string Caption
        {
            get { return "Functions"; }
        }
    }

    // Group node listing the user function blocks.
    public class FunctionBlocksNode : AcfTreeNode
    {
        public override string Caption
        {
            get { return "Function Blocks"; }
        }
    }
}
