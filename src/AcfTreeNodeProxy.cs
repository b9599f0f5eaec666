/*
 * Refreshes the build menu from the connected controller's EnableBuild flag and updates the
 * command UI when tree selection changes, but only while a Micro800 CAM project exists.
 */
using SELDALOR.CCWShellUtilities;
using SELDALOR.Micro800Controller;


namespace SELDALOR.Vsx
{
    public class AcfTreeNodeProxy
    {
        /// <summary>
        /// Verify the build menu when selection changed.
        /// </summary>
        public static void SelectionChanged()
        {
            var camProject = Micro800Utility.GetMicro800CamProject();
            if (camProject == null)
            {
                return;
            }
            
            FeatureMatrixProxy.RefreshBuildMenu(ConnectedController.Instance.EnableBuild);
            Micro800Utility.UpdateCommandUI(true);
        }
    }
}
