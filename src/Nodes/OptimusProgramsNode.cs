/*
 * Programs folder node that keeps its own expanded flag and picks the open folder style when
 * expanded, or the base programs group style otherwise.
 */
namespace SELDALOR.Vsx.Nodes
{
    using ISaGRAF.ISaGRAF5.Nodes;
    using SELDALOR.CatalogService;

    public class OptimusProgramsNode : ProgramsNode, IExpandableNode
    {
        public OptimusProgramsNode()
        {
            // Starts collapsed, so the first image shown is the closed group style.
            Expanded = false;
        }

        public bool Expanded { get; set; }

        public override int ImageIndex
        {
            get
            {
                if (Expanded)
                {
                    return GetImageIndex(GuidList.GuidOptimusProgramsFolderOpenStyle);
                }
                else
                {
                    return GetImageIndex(ISaGRAF.ISaGRAF5.StylesIsa5.ProgramsGroup);
                }
            }
        }
    }
}
