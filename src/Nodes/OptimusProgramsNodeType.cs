/*
 * Node type for the programs folder: it creates OptimusProgramsNode instances and uses a
 * package-specific open-folder style when expanded, with the base programs group style as default.
 */
namespace SELDALOR.Vsx.Nodes
{
    using System;
    using ISaGRAF.Acf.Core.Authoring;
    using ISaGRAF.ISaGRAF5.Nodes;

    #region Used by the Visx.cs file
    [System.Runtime.InteropServices.Guid("3e4e4685-776c-44c5-a208-0f3649f95056")]
    public class OptimusProgramsNodeType : ProgramsNodeType
    {
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new OptimusProgramsNode();
        }

        public override Guid StyleExpanded
        {
            get { return GuidList.GuidOptimusProgramsFolderOpenStyle; }
        }

        public override Guid StyleDefault
        {
            get { return ISaGRAF.ISaGRAF5.StylesIsa5.ProgramsGroup; }
        }
    }
    #endregion
}
