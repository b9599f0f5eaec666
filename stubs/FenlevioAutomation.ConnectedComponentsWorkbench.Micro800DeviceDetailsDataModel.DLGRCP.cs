// Stand-in for the workbench's datalog and recipe configuration (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DLGRCP): configuration objects whose settings live in an XML file.
using System;
using System.IO;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DLGRCP
{
    // Keeps a feature configuration in an XML file and its variable assignments in a VA file.
    public class DLGRCP_Manager : IFeatureConfigFileManager
    {
        public string XmlConfigFilePath { get; set; }

        public string VAFilePath { get; set; }

        public bool SkipSaveToFileDuringExport { get; set; }

        // The configuration read by the last GetFromXMLFile; null before any read.
        public string LoadedConfiguration { get; private set; }

        public string GetXMLConfigFilePath()
        {
            return XmlConfigFilePath;
        }

        // Copies the XML configuration to filePath; nothing is copied when there is none.
        public void ExportConfiguration(string filePath)
        {
            if (!string.IsNullOrEmpty(XmlConfigFilePath) && File.Exists(XmlConfigFilePath))
            {
                File.Copy(XmlConfigFilePath, filePath, true);
            }
        }

        // A null path reloads from the XML configuration file.
        public void GetFromXMLFile(string filePath)
        {
            string path = filePath ?? XmlConfigFilePath;
            LoadedConfiguration = !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void DeleteVAFile()
        {
            if (!string.IsNullOrEmpty(VAFilePath) && File.Exists(VAFilePath))
            {
                File.Delete(VAFilePath);
            }
        }
    }

    public class DatalogObject : CIPConfigObject
    {
        public DatalogObject()
            : base(SuperTDBConstants.GUID_DatalogConfig)
        {
        }

        public IFeatureConfigFileManager DLG_Manager { get; set; } = new DLGRCP_Manager();
    }

    public class RecipeObject : CIPConfigObject
    {
        public RecipeObject()
            : base(SuperTDBConstants.GUID_RecipeConfig)
        {
        }

        public IFeatureConfigFileManager RCP_Manager { get; set; } = new DLGRCP_Manager();
    }
}
