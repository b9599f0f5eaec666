using System;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DLGRCP
{
    public class DLGRCP_Manager
    {
        public void DeleteVAFile() { }
        public bool SkipSaveToFileDuringExport { get; set; }
    }

    public class DatalogObject
    {
        public FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.IFeatureConfigFileManager DLG_Manager { get; set; }
    }

    public class RecipeObject
    {
        public FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.IFeatureConfigFileManager RCP_Manager { get; set; }
    }
}
