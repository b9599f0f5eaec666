// Stand-in for the project-type tree nodes (ISaGRAF.Acf.ProjectType.TreeNodes): the configuration node and the ids of the node types.
using System;
using ISaGRAF.Acf.Core.Authoring;

namespace ISaGRAF.Acf.ProjectType.TreeNodes
{
    // Node type ids: the Guid of each node type class.
    public static class NodeTypes
    {
        public static Guid Project
        {
            get { return typeof(ISaGRAF.ISaGRAF5.Nodes.ProjectNodeType).GUID; }
        }

        public static Guid Configuration
        {
            get { return typeof(ISaGRAF.ISaGRAF5.Nodes.ConfigNodeType).GUID; }
        }

        public static Guid Resource
        {
            get { return typeof(ISaGRAF.ISaGRAF5.Nodes.ResourceNodeType).GUID; }
        }
    }

    // Tree node of a configuration (controller).
    public class NodeConfig : AcfTreeNode
    {
    }
}
