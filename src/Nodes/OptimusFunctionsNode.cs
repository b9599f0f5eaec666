/*
 * Functions folder node that keeps its own expanded flag, picks an open or closed folder image
 * from it, supplies a caption from the package's resources and decides whether it is shown from
 * the firmware revision and its child count.
 */
namespace SELDALOR.Vsx.Nodes
{
    using ISaGRAF.ISaGRAF5.Nodes;
    using SELDALOR.CatalogService;
    using SELDALOR.OrganizerPackage;
    using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;

    public class OptimusFunctionsNode : FunctionsNode, IExpandableNode, IVisibleNode
    {
        public OptimusFunctionsNode()
        {
            // Starting collapsed means ImageIndex returns the closed group image until a caller
            // sets Expanded.
            Expanded = false;
        }

        /// <summary>
        /// Nothing in this class changes Expanded after construction; ImageIndex only reflects what
        /// callers set.
        /// </summary>
        public bool Expanded { get; set; }

        public bool IsVisible
        {
            get
            {
                // At or above the R10 major revision the folder always shows, even when empty.
                if (SuperTDB.Instance.FWOSRevision.MajorRev >= PPICDConstants.R10_MAJORVERSION)
                {
                    return true;
                }

                // Below that revision the folder shows only when it has child nodes.
                if (Nodes.Count != 0)
                {
                    return true;
                }
                
                return false;
            }
        }

        public override int ImageIndex
        {
            get
            {
                if (Expanded)
                {
                    return GetImageIndex(GuidList.GuidOptimusFunctionsFolderOpenStyle);
                }
                else
                {
                    return GetImageIndex(ISaGRAF.ISaGRAF5.StylesIsa5.FunctionsGroup);
                }
            }
        }

        public override string Caption
        {
            get
            {
                return VSPackage.ProjectOrganizerNodeCaptionFunctions; 
            }
        }
    }
}
