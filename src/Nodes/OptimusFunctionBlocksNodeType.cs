/*
 * Node type for the function-blocks folder: it creates OptimusFunctionBlocksNode instances and
 * replaces only the expanded-folder style, keeping the base library's function-blocks group style
 * as the default.
 */
namespace SELDALOR.Vsx.Nodes
{
    using System;
    using ISaGRAF.Acf.Core.Authoring;
    using ISaGRAF.ISaGRAF5.Nodes;

    #region Used by the Visx.cs file
    /// <summary>
    /// The fixed Guid identifies this type; changing it gives the type a new identity for anything
    /// that finds it by that Guid.
    /// </summary>
    [System.Runtime.InteropServices.Guid("cf487c55-e7a3-49a4-9f39-cddee83a162b")]
    public class OptimusFunctionBlocksNodeType : FunctionBlocksNodeType
    {
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new OptimusFunctionBlocksNode();
        }

        public override Guid StyleExpanded
        {
            get { return GuidList.GuidOptimusFunctionBlocksFolderOpenStyle; }
        }

        public override Guid StyleDefault
        {
            get { return ISaGRAF.ISaGRAF5.StylesIsa5.FunctionBlocksGroup; }
        }
    }
    #endregion
}
