/*
 * Moves controller-side configuration between a project and the annexed data that the ISaGRAF
 * export and import envelope carries for each configuration element. On export, the Modbus,
 * datalog and recipe configuration files and the device info are each written to a temp file.
 * Their bytes are packed into one serializable FileContent and attached under ServiceGuid. On
 * import, entries with that GUID are deserialized through a binder that admits only FileContent
 * and byte arrays. A differently named current configuration is removed, each feature file is
 * written back or deleted, and the device info is reloaded from the saved bytes.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using ISaGRAF.Acf;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Core.DistributedComponents;
using ISaGRAF.Acf.DataImport;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Logger;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DLGRCP;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
#region Project_Guide_Remarks

////*****************************************
//Project Guide
////*****************************************

//- ImportAnnexedDataCore - import project related data from the annexed data - call DeviceInfo.AfterImport() api
//- ExportAnnexedDataCore - export project related data as annexed data - call DeviceInfo.Write() api
#endregion


namespace SELDALOR.Vsx
{
    /// <summary>
    /// Capture export and import thingy made by SaGRAF requirement.
    /// </summary>
    [Guid(ServiceGuidString)]
    class AnnexedFilePort : AcfFileSystemPort
    {
        /// <summary>
        /// Sets the class's Guid attribute and, through ServiceGuid, tags annexed data on export
        /// and selects it on import, so changing it makes earlier exports be skipped on import.
        /// </summary>
        public const string ServiceGuidString = "1EDFDEA4-A507-4c94-83DE-23ECA2CFEE11";
        public static Guid ServiceGuid = new Guid(ServiceGuidString);

        /// <summary>
        /// Address passed to FindObject in every datalog and recipe object lookup in this class.
        /// </summary>
        private const ushort DefaultAddress = 65535;

        /// <summary>
        /// Binary-serialized as a single annexed blob; each property holds the raw bytes of one
        /// file, and a null or empty Modbus, datalog or recipe array makes import back up and
        /// delete the matching file.
        /// </summary>
        [Serializable]
        private class FileContent
        {
            private byte[] modbusData_ = null;
            private byte[] datalogData_ = null;
            private byte[] recipeData_ = null;
            private byte[] persistCCWXData_ = null;

            /// <summary>
            /// Data user chooses to import
            /// CCW use this property to export process data.
            /// </summary>
            public byte[] PersistCCWXData
            {
                get { return persistCCWXData_; }
                set { persistCCWXData_ = value; }
            }

            /// <summary>
            /// Modbus data
            /// CCW use this property to export process data.
            /// </summary>
            public byte[] ModbusData
            {
                get { return modbusData_; }
                set { modbusData_ = value; }
            }

            /// <summary>
            /// Datalog data
            /// CCW use this property to export process data.
            /// </summary>
            public byte[] DatalogData
            {
                get { return datalogData_; }
                set { datalogData_ = value; }
            }

            /// <summary>
            /// Recipe data
            /// CCW use this property to export process data.
            /// </summary>
            public byte[] RecipeData
            {
                get { return recipeData_; }
                set { recipeData_ = value; }
            }
        }

        /// <summary>
        /// Restricts deserialization of annexed data to the file content type.
        /// </summary>
        private sealed class FileContentBinder : SerializationBinder
        {
            /// <summary>
            /// Compares only the full type name and ignores the assembly name; a stream naming any
            /// type other than FileContent or byte[] makes deserialization throw
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(FileContent).FullName)
                {
                    return typeof(FileContent);
                }
                if (typeName == typeof(byte[]).FullName)
                {
                    return typeof(byte[]);
                }
                throw new SerializationException("Unexpected type in annexed data: " + typeName);
            }
        }

        private static CCWLogger logger_ = CCWLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public AnnexedFilePort(IServiceProvider provider) : base(provider)
        { }

        public override string BaseFolderName
        {
            get { return "CCWAnnexedFiles"; }
        }

        /// <summary>
        /// After base registration, subscribes to the Configurations collection of every element
        /// from IterateStrongElements that provides one, so later removals reach
        /// Configurations_CollectionChanged.
        /// </summary>
        protected override void RegisterProject(IAcfProject acfProject)
        {
            base.RegisterProject(acfProject);
            IAcfCamProject camProject = acfProject.CamProject;
            foreach (IAcfElement acfElement in IterateStrongElements(camProject))
            {
                IAcfConfigurationCollectionProvider configurationProvider = acfElement as IAcfConfigurationCollectionProvider;
                if (configurationProvider != null)
                {
                    configurationProvider.Configurations.CollectionChanged += Configurations_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Acts only on Remove actions; other actions and senders that are not configuration
        /// collections are ignored.
        /// </summary>
        void Configurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // receive import end notification
            IAcfCollection<IAcfConfiguration> collections = sender as IAcfCollection<IAcfConfiguration>;

            if (collections == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                IAcfElement element = collections.Aggregator as IAcfElement;

                // A removal from a collection whose aggregator is not an element throws rather
                // than being skipped.
                if (element == null)
                {
                    throw new ArgumentNullException();
                }

                // The element's root must be a CAM project with extended info loaded; otherwise
                // the exception below is thrown.
                IAcfCamProject project = element.Root as IAcfCamProject;
                IAcfExtendedProjectInfo info = GetProjectInfo(project);

                if (info == null)
                {
                    throw new Exception("The project is not in memory");
                }

                info.SyncronizeElements();
            }
        }

        /// <summary>
        /// Restores one feature's XML configuration file from annexed bytes and reloads it, or,
        /// when the bytes are null or empty, backs up an existing file and deletes it.
        /// </summary>
        private void ImportAnnexedConfigData(byte[] data, IFeatureConfigFileManager iConfigFileManager)
        {
            if (iConfigFileManager == null)
            {
                logger_.Error("ImportAnnexedConfigData iConfigFileManager is NULL!");
                return;
            }

            if (data != null && data.Length > 0)
            {
                // The bytes go to a temp file first and are copied over the target afterwards, so
                // configPath is not touched if the write fails.
                string temp = Path.GetTempFileName();
                string configPath = iConfigFileManager.GetXMLConfigFilePath();
                if (!string.IsNullOrEmpty(configPath) && !string.IsNullOrEmpty(temp))
                {
                    logger_.Debug("ImportAnnexedConfigData creating config");
                    try
                    {
                        using (FileStream fs = new FileStream(temp, FileMode.Create))
                        {
                            fs.Write(data, 0, data.Length);
                        }
                        File.Copy(temp, configPath, true);
                        // Runs after the copy so the manager reads the file just written.
                        iConfigFileManager.GetFromXMLFile(null);
                    }
                    catch (Exception e)
                    {
                        logger_.FatalFormat("Failed to export configuration file", e.Message);
                        throw;
                    }
                    finally
                    {
                        // The temp file is deleted even when the copy or reload throws; the
                        // exception is still rethrown.
                        File.Delete(temp);
                    }
                }
                else
                {
                    // A blank config path or temp name only logs, leaving the existing file in
                    // place and import continuing.
                    logger_.Fatal("Failed to export configuration file");
                }
            }
            else if (data == null || data.Length == 0)
            {
                string configPath = iConfigFileManager.GetXMLConfigFilePath();
                if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
                {
                    // The old file is kept as a backup, overwriting an earlier one; for example,
                    // rcp.xml becomes rcp.xml.Bak before rcp.xml is deleted.
                    File.Copy(configPath, configPath + ".Bak", true);
                    logger_.Debug("ImportAnnexedConfigData() deleting config");
                    File.Delete(configPath);
                }
            }
        }

        /// <summary>
        /// Returns "&lt;project path&gt;\MbSrvConf.xml", or an empty string when the shell
        /// utilities service is missing or the project path is blank; callers test for empty.
        /// </summary>
        private static string GetMbConfigFileName()
        {
            string filename = string.Empty;
            ICCWShellUtilities iShellUtil = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;
            if (iShellUtil != null)
            {
                string projPath = iShellUtil.GetMicro800ProjectPath();
                if (!string.IsNullOrWhiteSpace(projPath))
                {
                    filename = Path.Combine(projPath, "MbSrvConf.xml");
                }
            }
            return filename;
        }

        /// <summary>
        /// Applies the same write-or-delete rule as ImportAnnexedConfigData to MbSrvConf.xml, and
        /// clears the mapping utility's target file after a successful copy.
        /// </summary>
        private void ImportAnnexedModbusData(FileContent data)
        {
            string configFile = GetMbConfigFileName();
            if (data.ModbusData != null && data.ModbusData.Length > 0)
            {
                string temp = Path.GetTempFileName();
                if (!string.IsNullOrEmpty(configFile) && !string.IsNullOrEmpty(temp))
                {
                    logger_.Debug("ImportAnnexedDataCore() creating modbus config");
                    try
                    {
                        using (FileStream fs = new FileStream(temp, FileMode.Create))
                        {
                            fs.Write(data.ModbusData, 0, data.ModbusData.Length);
                        }
                        File.Copy(temp, configFile, true);
                        File.Delete(temp);
                        MappingUtility.ClearTargetFile();
                    }
                    catch (Exception e)
                    {
                        logger_.FatalFormat("Failed to export Modbus configuration file", e.Message);
                        throw;
                    }
                }
                else
                {
                    logger_.Fatal("Failed to export Modbus configuration file");
                }
            }
            else if (data.ModbusData == null || data.ModbusData.Length == 0)
            {
                if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
                {
                    File.Copy(configFile, configFile + ".Bak", true);
                    logger_.Debug("ImportAnnexedDataCore() deleting modbus config");
                    File.Delete(configFile);
                }
            }
        }

        /// <summary>
        /// Dispatches on element kind: POUs only reset the RMD restrict state, and configurations
        /// carry the CCW annexed payload; other elements are ignored.
        /// </summary>
        protected override void ImportAnnexedDataCore(IAcfExtendedProjectInfo projectInfo, IAcfImportSession importSession, IAcfElement element, IAcfElement owner)
        {
            if (element is IAcfPou)
            {
                ImportAcfPou(element);
            }
            else if(element is IAcfConfiguration)
            {
                ImportAcfConfiguration(importSession, element);
            } 
        }

        private static void ImportAcfPou(IAcfElement element)
        {
            if (!(element is IAcfPou)) return;

            // always turn off RMD restrict by import program.
            RmdFacade.UpdateVariableRmdRestrictState(true, false);
        }

        /// <summary>
        /// Handles only annexed entries tagged with ServiceGuid; when the shell utilities service
        /// is unavailable, matching entries are skipped without any change.
        /// </summary>
        private void ImportAcfConfiguration(IAcfImportSession importSession, IAcfElement element)
        {
            IAcfConfiguration acfConfig = element as IAcfConfiguration;
            if (acfConfig == null)
            {
                return;
            }

            ICCWShellUtilities iShellUtil = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;
            
            foreach (var annexed in importSession.Envelope.GetAnnexedData(element))
            {
                if (annexed.ServiceID != ServiceGuid)
                {
                    continue;
                }
                logger_.Debug("ImportAnnexedDataCore() called for CCW");
                if (iShellUtil != null)
                {
                    // 1. bring up ccw output window on import begin.
                    OutputWindowUtility.BringUpOutputWindow();
                    // Import annexed data
                    FileContent data;
                    try
                    {
                        // Runs before deserialization, so a differently named current
                        // configuration is already removed and the controller renamed to the
                        // imported configuration's name when the data is read.
                        RemoveExistingConfiguration(iShellUtil, acfConfig);
                        //update device configuration's controller name 
                        IDeviceInfo deviceInfo = CCWSingleton.Instance.GetDeviceInfo();

                        if (deviceInfo != null)
                        {
                            deviceInfo.Controller.UserName = acfConfig.Name;
                        }
                        
                    }
                    catch (Exception e)
                    {
                        logger_.Fatal(e);
                        throw;
                    }
                    // The binder makes a stream containing other types throw here, before any
                    // feature file or device info is changed.
                    data = (FileContent)annexed.GetData(new BinaryFormatter { Binder = new FileContentBinder() });
                    // UpdatePersistCcwxData must run before ReloadDeviceConfiguration, because it
                    // stores the temp .ccwx path in CcwVsxPackage.Instance.ImportFile, which the
                    // reload reads and then clears.
                    ImportAnnexedModbusData(data);
                    ImportAnnexedDatalogObject(data);
                    ImportAnnexedRecipeObject(data);
                    UpdatePersistCcwxData(data);

                    ReloadDeviceConfiguration();
                    
                    CCWModuleKeeper.Instance.OnProjectImported(iShellUtil.GetMicro800ProjectPath());

                    // RMD reference counts are rebuilt and local marks cleared only after the
                    // reloaded device info is in place, then the restrict state is set as for POU
                    // import.
                    RmdFacade.InitializeVariableReferenceCount();
                    RmdFacade.UnmarkLocalVariableInCurrentProject();
                    RmdFacade.UpdateVariableRmdRestrictState(true, false);
                }
            }
        }

        /// <summary>
        /// Writes the saved device info bytes to a temp file and records its path for
        /// ReloadDeviceConfiguration, which deletes it; null or empty bytes leave ImportFile
        /// unchanged, so the reload does nothing.
        /// </summary>
        private static void UpdatePersistCcwxData(FileContent data)
        {
            if (data == null)
            {
                return;
            }

            if (data.PersistCCWXData != null && data.PersistCCWXData.Length > 0)
            {
                logger_.Debug("ImportAnnexedDataCore() creating ccwx");
                string tmpFile = Path.GetTempFileName();
                using (var fsWrite = new FileStream(tmpFile, FileMode.Create))
                {
                    fsWrite.Write(data.PersistCCWXData, 0, data.PersistCCWXData.Length);
                }
                CcwVsxPackage.Instance.ImportFile = tmpFile;
            }
        }


        /// <summary>
        /// Restores the recipe configuration through the recipe object's manager, then deletes that
        /// manager's VA file; with no recipe object at DefaultAddress nothing happens.
        /// </summary>
        private void ImportAnnexedRecipeObject(FileContent data)
        {
            if (data == null)
            {
                return;
            }

            RecipeObject recipeObject = DeviceInfo.Instance.FindObject(SuperTDBConstants.GUID_RecipeConfig, DefaultAddress) as RecipeObject;
            if (recipeObject != null)
            {
                IFeatureConfigFileManager iConfigFileManager = recipeObject.RCP_Manager;
                ImportAnnexedConfigData(data.RecipeData, iConfigFileManager);
                ((DLGRCP_Manager)recipeObject.RCP_Manager).DeleteVAFile();
            }
        }

        /// <summary>
        /// Restores the datalog configuration the same way as the recipe one, through the datalog
        /// object's manager.
        /// </summary>
        private void ImportAnnexedDatalogObject(FileContent data)
        {
            if (data == null)
            {
                return;
            }

            DatalogObject datalogObj = DeviceInfo.Instance.FindObject(SuperTDBConstants.GUID_DatalogConfig, DefaultAddress) as DatalogObject;
            if (datalogObj != null)
            {
                IFeatureConfigFileManager iConfigFileManager = datalogObj.DLG_Manager;
                ImportAnnexedConfigData(data.DatalogData, iConfigFileManager);
                ((DLGRCP_Manager)datalogObj.DLG_Manager).DeleteVAFile();
            }
        }

        /// <summary>
        /// Remove existing configuration.
        /// </summary>
        /// <param name="iShellUtil"></param>
        /// <param name="acfConfig"> import configuration</param>
        private static void RemoveExistingConfiguration(ICCWShellUtilities iShellUtil, IAcfConfiguration acfConfig)
        {
            // Null arguments, or no current Micro800 device, make this a no-op.
            if (iShellUtil == null)
            {
                return;
            }
            if (acfConfig == null)
            {
                return;
            }
            // Remove current configuration
            IAcfConfiguration acfCurrentConfig = Micro800Utility.GetMicro800Device();
            if (acfCurrentConfig == null)
            {
                return;
            }

            // For example, a current "PLC_A" with an imported "PLC_B" removes PLC_A, while both
            // named "PLC_A" only logs; a failed removal is logged and import continues.
            if (acfCurrentConfig.Name != acfConfig.Name)
            {
                if (AcfUtil.RemoveConfiguration(acfCurrentConfig) != SELDALOR.Framework.Types.ISaGRAF_RESULT.ok)
                {
                    logger_.Error("Remove configuration failed!");
                }
            }
            else
            {
                logger_.Error("Found unexpected configuration with same name as import configuration!");
            }
        }

        private static void ReloadDeviceConfiguration()
        {
            // reload CCWX
            string ccwxFile = CcwVsxPackage.Instance.ImportFile;
            // Empty when UpdatePersistCcwxData stored no path, such as when the entry carried no
            // device info bytes.
            if (!string.IsNullOrWhiteSpace(ccwxFile))
            {
                // The CIP event is released around AfterImport and added back afterwards, so the
                // reload does not fire it. Even when AfterImport throws, the event is added back,
                // the file deleted and the path cleared so a later import does not reuse it.
                CcwVsxPackage.Instance.ReleaseCipEvent();
                try
                {
                    CCWSingleton.Instance.GetDeviceInfo().AfterImport(ccwxFile);
                }
                finally
                {
                    File.Delete(ccwxFile);
                    CcwVsxPackage.Instance.AddCipEvent();
                    CcwVsxPackage.Instance.ImportFile = null;
                }
            }
        }

        /// <summary>
        /// Only configuration elements receive annexed data on export.
        /// </summary>
        protected override void ExportAnnexedDataCore(IAcfExtendedProjectInfo projectInfo, IAcfExportSession exportSession, IAcfElement element)
        {
            if (element is IAcfConfiguration)
            {
                ExportFileContent(exportSession, element, ServiceGuid);
            }
        }

        /// <summary>
        /// Gathers the Modbus, datalog and recipe bytes, writes the device info with file saving
        /// suppressed, then serializes one FileContent into the envelope for the element.
        /// </summary>
        private static void ExportFileContent(IAcfExportSession exportSession, IAcfElement element, Guid guid)
        {
            logger_.Debug("ExportAnnexedDataCore() called for CCW");
            FileContent fileContent = new FileContent();
            ICCWShellUtilities iShellUtil = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities;
            try
            {
                // The output window is shown only while the connected controller reports a build
                // in progress.
                if (ConnectedController.Instance.Building)
                {
                    OutputWindowUtility.BringUpOutputWindow();
                }

                // get data
                ExportModbusContent(fileContent);

                // build datalog config annexed data
                DatalogObject datalogObj = DeviceInfo.Instance.FindObject(SuperTDBConstants.GUID_DatalogConfig, DefaultAddress) as DatalogObject;
                if (datalogObj != null)
                {
                    IFeatureConfigFileManager iConfigFileManager = datalogObj.DLG_Manager;
                    byte[] data = null;
                    // Data stays null when the manager is null or exports no file, which on import
                    // makes that feature's file be deleted.
                    ExportConfigContent(ref data, iConfigFileManager);
                    fileContent.DatalogData = data;
                }

                // build recipe config annexed data
                RecipeObject recipeObject = DeviceInfo.Instance.FindObject(SuperTDBConstants.GUID_RecipeConfig, DefaultAddress) as RecipeObject;
                if (recipeObject != null)
                {
                    IFeatureConfigFileManager iConfigFileManager = recipeObject.RCP_Manager;
                    byte[] data = null;
                    ExportConfigContent(ref data, iConfigFileManager);
                    fileContent.RecipeData = data;
                }
            }
            catch (Exception e)
            {
                // Any failure while gathering the feature data is logged and rethrown, so no
                // annexed entry is added.
                logger_.ErrorFormat("Failed to export modbus address map file: {0}", e.Message);
                throw;
            }

            // build ccwx annexed data
            string temp;
            try
            {
                temp = Path.GetTempFileName();
            }
            catch (IOException err)
            {
                logger_.ErrorFormat("Failed to get temp file name: {0}", err.Message);
                throw;
            }
            // The skip flags are set before Write and reset in finally, so the Modbus and datalog
            // flags return to false even when Write throws.
            SkipSaveToXmlDuringExport(true);
            try
            {
                CCWSingleton.Instance.GetDeviceInfo().Write(temp);
            }
            finally
            {
                SkipSaveToXmlDuringExport(false);
            }
            using (var fsWrite = new FileStream(temp, FileMode.Open))
            {
                var saveData = new byte[fsWrite.Length];
                fsWrite.Read(saveData, 0, (int)fsWrite.Length);
                // These device info bytes are what import writes back to a temp file for
                // AfterImport.
                fileContent.PersistCCWXData = saveData;
            }

            File.Delete(temp);

            // The entry is created with guid, which is ServiceGuid from ExportAnnexedDataCore and
            // is what import compares ServiceID against.
            IAcfAnnexedData data2Export = exportSession.Envelope.CreateAnnexedData(guid);
            // Uses a plain BinaryFormatter; only import restricts types, so everything stored must
            // be FileContent or byte[] for import to accept it.
            data2Export.SetData(new BinaryFormatter(), fileContent);
            exportSession.Envelope.AddAnnexedData(element, data2Export);
           
            if (iShellUtil == null)
            {
                throw new ArgumentNullException();
            }

            // The exported notification is sent only after the entry is attached to the element.
            CCWModuleKeeper.Instance.OnProjectExported(iShellUtil.GetMicro800ProjectPath());
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file, so an export that writes nothing yields an
        /// empty array; import treats empty like null and deletes MbSrvConf.xml.
        /// </summary>
        private static void ExportModbusContent(FileContent fileContent)
        {
            string temp = Path.GetTempFileName();
            MappingUtility.ExportMBConfiguration(temp);
            if (File.Exists(temp))
            {
                using (var fsWrite = new FileStream(temp, FileMode.Open))
                {
                    var saveData = new byte[fsWrite.Length];
                    fsWrite.Read(saveData, 0, (int)fsWrite.Length);
                    fileContent.ModbusData = saveData;
                }
            }
            File.Delete(temp);
        }

        private static void ExportConfigContent(ref byte[] data, IFeatureConfigFileManager iConfigFileManager)
        {
            // The temp file is deleted in every case, also when the manager is null or its export
            // throws.
            string temp = Path.GetTempFileName();
            try
            {
                // Data is assigned only when the manager exists and the exported file is present;
                // otherwise the caller's value is left unchanged.
                if (iConfigFileManager != null)
                {
                    iConfigFileManager.ExportConfiguration(temp);
                    if (File.Exists(temp))
                    {
                        using (var fsWrite = new FileStream(temp, FileMode.Open))
                        {
                            var saveData = new byte[fsWrite.Length];
                            fsWrite.Read(saveData, 0, (int)fsWrite.Length);
                            data = saveData;
                        }
                    }
                }
                else
                {
                    logger_.Error("ExportConfigContent iConfigFileManager is NULL!");
                }
            }
            finally
            {
                File.Delete(temp);
            }
        }

        /// <summary>
        /// Sets the save-suppression flag on the Modbus mapping utility and, when a datalog object
        /// exists at DefaultAddress, on its manager; called with true and then false around the
        /// device info Write.
        /// </summary>
        private static void SkipSaveToXmlDuringExport(bool skip)
        {
            MappingUtility.SkipSaveToFileDuringExport = skip;
            DatalogObject datalogObj = DeviceInfo.Instance.FindObject(SuperTDBConstants.GUID_DatalogConfig, DefaultAddress) as DatalogObject;
            if (datalogObj != null)
            {
                ((DLGRCP_Manager)datalogObj.DLG_Manager).SkipSaveToFileDuringExport = skip;
            }
        }
    }
}
