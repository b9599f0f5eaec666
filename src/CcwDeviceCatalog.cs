/*
 * Lists controller models for a device catalog and creates a controller project in the open
 * solution, either from a catalog entry the user picks or from a controller reached over a comm
 * connection. Each nested catalog item wraps a CIPProductID and gets its text, image and version
 * data from its own details provider and the node style provider, keyed by display name. Creation
 * runs in a fixed order: refuse if a controller already exists, resolve the firmware revision,
 * back up and remove any current controller project, then add a new one from the item's template.
 * The comm path first reads the controller's Identity object to pick the product, then goes online
 * and uploads, and closes the new solution when the upload does not finish. Catalog listing keeps
 * one item per product code, the one with the highest major revision that has a template.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ISaGRAF.Acf;
using ISaGRAF.Acf.Core.Authoring;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SELDALOR.CatalogService;
using SELDALOR.CCWShellUtilities;
using SELDALOR.CommsUtility;
using SELDALOR.ControlInfoCollector;
using SELDALOR.Logger;
using SELDALOR.Micro800Controller;
using SELDALOR.UI.Framework;
using RA.UDC.Comm;
using RA.UDC.Utilities;
using RA.UDC.Utilities.Message;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.AddDevice;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;

using CCWUtilities = FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using Micro800Utilities = SELDALOR.CCWShellUtilities.Micro800Utility;
using SELDALOR.Micro800.Globalization;

namespace SELDALOR.Vsx
{
    public class CcwDeviceCatalog : IDeviceCatalog3, IHelpAbout
    {
        public class CcwDeviceCatalogItem : IDeviceCatalogItem2, IDeviceCatalogDependencyItem
        {
            /// <summary>
            /// Each item owns its own provider, configured in the constructor; the description,
            /// keyword and supported-version lookups all pass the display name through it.
            /// </summary>
            private readonly CatalogDetailsProvider catalogDetailsProvider;

            /// <summary>
            /// Builds an item with no browser dependency; the revision-resolving helpers and the
            /// comm path use this form, while catalog listing uses the overload that takes a
            /// dependency.
            /// </summary>
            public CcwDeviceCatalogItem(CIPProductID id)
            {
                this.CipProductID = id;
                this.BrowserItemDependency = null;

                this.catalogDetailsProvider = new CatalogDetailsProvider();
                // Both constructors end with this call, so every item's provider has its merge
                // behaviour set before any lookup runs.
                this.InitExternalControllerInfoMerge();
            }

            public CcwDeviceCatalogItem(CIPProductID id, BrowserItemDependency browserItemDependency)
            {
                this.CipProductID = id;
                this.BrowserItemDependency = browserItemDependency;

                this.catalogDetailsProvider = new CatalogDetailsProvider();
                this.InitExternalControllerInfoMerge();
            }

            /// <summary>
            /// Collects controller info once per item and wraps it in a MergeDetail, which the
            /// provider then uses for its lookups.
            /// </summary>
            private void InitExternalControllerInfoMerge()
            {
                var controllerInfoProvider =
                    new ControllerInfoProvider(
                        new Micro800ControllerInfoCollector().GetControllerInfo());
                this.catalogDetailsProvider.SetMergeBehaver(new MergeDetail(controllerInfoProvider));
            }

            /// <summary>
            /// Get template full path
            /// </summary>
            /// <param name="uniqueKey">key</param>
            /// <returns>full path</returns>
            private string GetTemplateFullPath(string uniqueKey)
            {
                // No template registered for the key gives an empty path, which CreateNewProject
                // later treats as failure by returning false.
                string templateFile = SuperTDB.Instance.GetTemplateFile(uniqueKey, true);
                if (string.IsNullOrEmpty(templateFile))
                {
                    return string.Empty;
                }

                // For a template entry "T", the result is "<TemplatePath>\T\Project.vstemplate",
                // but only when the folder "<TemplatePath>\T" exists; otherwise the result is
                // empty.
                var templateFullPath = TemplatePath + @"\" + templateFile;
                if (Directory.Exists(templateFullPath))
                {
                    return templateFullPath + @"\Project.vstemplate";
                }

                return string.Empty;
            }
           
            /// <summary>
            /// Computed on each access from the first module of the executing assembly; for a
            /// module at A\B\m.dll, two GetDirectoryName calls give A, and the result is
            /// A\Templates\ProjectTemplatesCache\Fenlevio Automation.
            /// </summary>
            private string TemplatePath
            {
                get
                {
                    var parentPath = Path.GetDirectoryName(Path.GetDirectoryName(
                                     Assembly.GetExecutingAssembly().
                                     GetModules()[0].FullyQualifiedName));

                    // GetDirectoryName returns null for a root path, so a module only one level
                    // below a drive root ends here with an exception.
                    if (parentPath == null)
                    {
                        throw new System.ArgumentNullException();
                    }

                    var subFolderPath = @"Templates\ProjectTemplatesCache\Fenlevio Automation";

                    return Path.Combine(parentPath, subFolderPath);
                }
            }

            /// <summary>
            /// Virtual so a derived item can supply its own provider; Category and Image both
            /// resolve their style through this one call.
            /// </summary>
            protected virtual IControllerNodeStyleProvider GetNodeStyleProvider()
            {
                return NodeStyleProviders.ControllerNodeStyleProviderInstance;
            }
            #region IDeviceCatalogItem Members

            public System.Type CamType
            {
                get
                {
                    return typeof(Micro800CamLibrary.Micro800CamLibrary);
                }
            }

            public CIPProductID CipProductID { get; private set; }

            public object CatalogItemData
            {
                get { throw new NotImplementedException(); }
            }

            public string Category
            {
                get
                {
                    // The category starts as the controllers caption; a style category "X" turns
                    // it into "<caption>/X", and with no provider or no style for the product name
                    // it stays the bare caption.
                    string category = ShellAndIFRes.DeviceCatalogControllersCaption;

                    var nodeStyleProvider = this.GetNodeStyleProvider();
                    if (nodeStyleProvider != null)
                    {
                        IControllerNodeStyle nodeStyle = nodeStyleProvider.GetNodeStyle(this.CipProductID.Name);
                        if (nodeStyle != null)
                        {
                            category += "/";
                            category += nodeStyle.Category;
                        }
                    }

                    return category;
                }
            }

            public Image Image
            {
                get
                {
                    // Unlike Category, a missing provider or style is not tolerated here: either
                    // case throws instead of falling back.
                    IControllerNodeStyleProvider nodeStyleProvider = this.GetNodeStyleProvider();
                    if (nodeStyleProvider == null)
                    {
                        throw new System.NullReferenceException("Failed to get node style provider!");
                    }

                    IControllerNodeStyle nodeStyle = nodeStyleProvider.GetNodeStyle(this.CipProductID.Name);
                    if (nodeStyle == null)
                    {
                        throw new System.NullReferenceException("Failed to get node style!");
                    }

                    return nodeStyle.Image;
                }
            }

            public string Name
            {
                // Name is also the lookup key for the description, keyword, image and version
                // calls below, so all of them depend on the display name.
                get { return this.CipProductID.DisplayName; }
            }

            /// <summary>
            /// Get full path to project template file 
            /// </summary>
            public string FullPath
            {
                // Empty when no template exists for the unique key, which makes
                // DoCreateFromCatalogItem fail through CreateNewProject.
                get { return this.GetTemplateFullPath(this.CipProductID.UniqueKey); }
            }

            public BrowserItemDependency BrowserItemDependency { get; private set; }
            #endregion

            #region IDeviceCatalogDependencyItem Members

            /// <summary>
            /// Get the dependency key for this item
            /// </summary>
            public string ItemDependencyKey
            {
                // Uses the same unique key under which GetCatalogDependencyList registers each
                // product id.
                get { return this.CipProductID.UniqueKey; }
            }
            #endregion

            #region IDeviceCatalogItem2 Members

            /// <summary>
            /// Gets the name of the item to be displayed in the catalog.
            /// </summary>
            public string CatalogName
            {
                get { return this.CipProductID.DisplayName; }
            }

            #endregion
          
            #region IDeviceCatalogItem Members

            public string GetAdditionalDescription(System.Globalization.CultureInfo cultureInfo)
            {
                return this.catalogDetailsProvider.GetDeviceAdditionalDescriptionById(Name, cultureInfo);
            }

            public string GetDescription(System.Globalization.CultureInfo cultureInfo)
            {
                return this.catalogDetailsProvider.GetDeviceDescriptionById(Name, cultureInfo);
            }

            public string GetKeywords(System.Globalization.CultureInfo cultureInfo)
            {
                return this.catalogDetailsProvider.GetDeviceKeywordById(Name, cultureInfo);
            }

            /// <summary>
            /// Get image list
            /// </summary>
            public Image[] DeviceImage
            {
                // Always a one-element array, built anew on each access from the image looked up
                // by display name.
                get { return new[] { ImageProvider.GetImage(Name) }; }
            }

            /// <summary>
            /// Gets the minimum version of CCW that is required to use this item. 
            /// </summary>
            public System.Version MinimumCcwVersion
            {
                get { return null; }
            }


            /// <summary>
            /// Gets the supported version for micro800 controller
            /// </summary>
            public System.Version[] SupportedProjectVersion
            {
                // Looked up by display name through the item's details provider.
                get { return this.catalogDetailsProvider.GetSupportedProjectVersionById(Name); }
            }

            /// <summary>
            /// Gets additional parameters needed for creating catalog item  
            /// Currently micro800 doesn't need to pass additional parameters
            /// </summary>
            public List<KeyValuePair<object, object>> AdditionalParameterList
            {
                get { throw new NotImplementedException(); }
            }
            #endregion
        }

        /// <summary>
        /// Serves as the project folder name, the project name given to AddFromTemplate, and the
        /// substring searched for in project unique names to detect an existing controller project.
        /// </summary>
        private const string Controller = "Controller";

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly CCWLogger logger = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<IHelpAboutInformation> helpAboutInformations = new List<IHelpAboutInformation>();

        public CcwDeviceCatalog()
        {
            this.SetHelpAboutInfo();
        }
        #region IDeviceCatalog Members

        /// <summary>
        /// Fetched from the global service provider when the catalog is constructed;
        /// InitializeToolsOptions and CreateNewProject both use it.
        /// </summary>
        private readonly EnvDTE.DTE dte = (EnvDTE.DTE)Package.GetGlobalService(typeof(EnvDTE.DTE));
        
        public Type CamType
        {
            get { return typeof(Micro800CamLibrary.Micro800CamLibrary); }
        }

        /// <summary>
        /// Sends a live identity request; true only when the reply decodes to an identity and its
        /// product id is a supported controller type.
        /// </summary>
        public bool CanCreateFromCommResponse(CommConnection comm)
        {
            var id = this.GetIdentity(comm);
            return id != null && SuperTDB.Instance.IsSupportedControllerType(id.ProductID);
        }

        public void CreateFromCatalogItem(IDeviceCatalogItem catalogItem)
        {
            // One controller project per solution: if one is found, the user is told and nothing
            // is created.
            if (this.CheckControllerExists())
            {
                CCWMessageBox.Show(ShellAndIFRes.OnlyOneControllerProjectSupportedMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // May show a revision dialog; a null result means the user cancelled and no project is
            // created.
            var ccwCatItem = GetCcwCatalogItemWithVersion(catalogItem);

            if (ccwCatItem != null)
            {
                this.CreateFromCatalog(catalogItem, ccwCatItem);
            }
        }

        /// <summary>
        /// Two checks in order: a Micro800 device already present, or any solution project whose
        /// unique name contains "Controller" (ordinal, case-sensitive), so a project named
        /// "MyController" also counts.
        /// </summary>
        private bool CheckControllerExists()
        {
            if (Micro800Utilities.GetMicro800Device() != null)
            {
                return true;
            }

            var solution = CCWUtilities.SolutionItemsUtil.GetSolution2();
            if (solution != null && solution.Projects != null)
            {
                foreach (var project in solution.Projects)
                {
                    if (((EnvDTE.Project) project).UniqueName.Contains(Controller))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// After a successful creation, finds the loaded project of the item's CAM type and flags
        /// its Micro800 library as modified; any output message, including a backup failure
        /// message, is written whether or not creation succeeded.
        /// </summary>
        public void CreateFromCatalog(IDeviceCatalogItem catalogItem, CcwDeviceCatalogItem ccwCatItem)
        {
            var outputMessage = string.Empty;
            if (this.DoCreateFromCatalogItem(ccwCatItem, ref outputMessage))
            {
                // Uses the original item's CamType; both catalog item types in this file report
                // the same Micro800CamLibrary type.
                var camProject = GetProjectToUse(catalogItem.CamType);

                if (camProject != null)
                {
                    var node = camProject.FindTreeNode(camProject.CamProject) as IAcfTreeNode;
                    if (node != null)
                    {
                        if (node.Selection.CamProject is Micro800CamLibrary.Micro800CamLibrary)
                        {
                            var camLibrary = node.Selection.CamProject as Micro800CamLibrary.Micro800CamLibrary;
                            camLibrary.IsDirty = true;
                        }
                    }
                }   
            } 
       

            if (!string.IsNullOrEmpty(outputMessage))
            {
                CCWUtilities.OutputWindowUtility.WriteToGeneralOutputPane(outputMessage + "\n", false, true);
            }
        }

        public void CreateFromCommResponse(CommConnection comm)
        {
            // Permission is requested before any traffic; a refusal shows an error and stops
            // without creating anything.
            if (!CCWControllerConnectionManager.Instance.RequestConnPermission())
            {
                CCWMessageBox.Show(GeneralUtilitesRes.ControllerConnectionPermissionExceptionMessage,
                                PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return;
            }

            // The identity is requested again here, separately from CanCreateFromCommResponse,
            // over the same connection.
            var identityObject = this.GetIdentity(comm);

            var productID = identityObject.ProductID;

            if (SuperTDB.Instance.IsSupportedControllerType(identityObject.ProductID))
            {
                // For major revision 2 or higher, the configured target name can map to a more
                // specific product id; an empty name or one that maps to nothing keeps the
                // identity's own product id.
                if (identityObject.Revision.MajorRev > 1)
                {
                    var targetName = CommsUcmmIXLObjectMessaging.GetIXLConfigurationTargetName(comm);
                    if (!string.IsNullOrEmpty(targetName))
                    {
                        var id = SuperTDB.CIPProductIDFromTargetName(targetName);
                        if (id != null)
                        {
                            productID = id;
                        }
                    }
                }

                // Matched by unique key against the known product list, so the new catalog item
                // uses the list's own product id instance.
                var foundProductID =
                        SuperTDB.ControllerProductIDs.
                        FirstOrDefault(item => item.UniqueKey == productID.UniqueKey);

                if (foundProductID != null)
                {
                    var catItem = new CcwDeviceCatalog.CcwDeviceCatalogItem(foundProductID);

                    string outputMessage = string.Empty;
                    if (this.DoCreateFromCatalogItem(catItem, ref outputMessage))
                    {
                        // The upload flag is cleared first so only this session's upload can set
                        // it; going online, confirming with the user and running the upload happen
                        // only when the connection actually came online.
                        ConnectedController cc = ConnectedController.Instance;
                        cc.UploadFinished = false;
                        cc.SetSelectedPath(comm.ConnectionPath);
                        cc.GoOnline(UserAction.UploadData);
                        if (cc.IsOnline)
                        {
                            cc.DownloadUploadMgr.SetUserOkay();
                            Micro800Utilities.ExecuteUpload(true);
                        }
                        // When the upload did not finish, including the case where going online
                        // failed, the freshly created solution is closed without the save-if-dirty
                        // flag; otherwise the flag is reset for the next run.
                        if (!cc.UploadFinished)
                        {
                            CloseNewSolution(false);
                        }
                        else
                        {
                            cc.UploadFinished = false;
                        }
                    }
                    else
                    {
                        logger.InfoFormat("project not created from Connection Browser");
                    }

                    if (!string.IsNullOrEmpty(outputMessage))
                    {
                        CCWUtilities.OutputWindowUtility.WriteToGeneralOutputPane(outputMessage + "\n", false, true);
                    }
                }
                else
                {
                    // Reached when a supported product id has no entry with the same unique key in
                    // the controller list.
                    throw new System.NullReferenceException("project not created since no controller type supported found");
                }
            }
        }

        public void CreateFromObject(object o, Type type)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keeps one item per product code, choosing the highest major revision with a template;
        /// for product code 10 seen with major revisions 1, 3, 2 in that order, 1 is stored, 3
        /// replaces it, and 2 is skipped because 3 is not less than 2. Equal revisions keep the
        /// first one seen.
        /// </summary>
        public List<IDeviceCatalogItem> GetCatalogItems()
        {
            this.InitializeToolsOptions();
            // A single dependency object is shared by every item in the returned list.
            var commsDependencies = new CCWBrowserItemDependency();
            Dictionary<uint, CcwDeviceCatalogItem> catalogItems = new Dictionary<uint, CcwDeviceCatalogItem>();

            foreach (var id in SuperTDB.ControllerProductIDs)
            {
                // Ids with no template file are skipped entirely, so they never appear in the
                // catalog.
                if (!string.IsNullOrWhiteSpace(SuperTDB.Instance.GetTemplateFile(id.UniqueKey, true))) {
                CcwDeviceCatalogItem catItem = null;
                    if (catalogItems.ContainsKey(id.ProductCode))
                    {
                        if (catalogItems[id.ProductCode].CipProductID.Revision.MajorRev < id.Revision.MajorRev)
                        {
                            catItem = new CcwDeviceCatalogItem(id, commsDependencies);
                        }
                    }
                    else
                    {
                        catItem = new CcwDeviceCatalogItem(id, commsDependencies);
                    }

                    if (catItem != null)
                    {
                        catalogItems[id.ProductCode] = catItem;
                    }
                }
            }

            // The result is sorted by display name, not by product code.
            return
                (from item in catalogItems.Values
                 select item as IDeviceCatalogItem).OrderBy(
                     c => c.Name).ToList();
        }

        private void InitializeToolsOptions()
        {
            try
            {
                // The returned properties are discarded; only the access matters here, and any
                // exception is logged and swallowed so catalog listing continues.
                this.dte.get_Properties("CCWApp", "CCWPreferences");
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Unable to load CCW Tools Options {0}", e);
            }
        }

        /// <summary>
        /// Same checks as the other overload, but the revision comes from selectedVersion without
        /// any dialog, and the connection path is stored only when it is non-empty.
        /// </summary>
        public void CreateFromCatalogItem(IDeviceCatalogItem catalogItem, System.Version selectedVersion, string connectionPath)
        {
            if (this.CheckControllerExists())
            {
                CCWMessageBox.Show(ShellAndIFRes.OnlyOneControllerProjectSupportedMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var ccwCatItem = GetCcwCatalogItemWithVersion(catalogItem, selectedVersion);

            if (ccwCatItem != null)
            {
                this.CreateFromCatalog(catalogItem, ccwCatItem);
                // Runs after CreateFromCatalog returns, whether or not the project was created,
                // since that method reports no result.
                if ((connectionPath != null) && (connectionPath.Length > 0))
                    SELDALOR.Micro800Controller.ConnectedController.Instance.SetSelectedPath(connectionPath);
            }
        }

        public void SetAdditionalParameters(List<KeyValuePair<object, object>> additionalParams)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region ClipboardSupported Members

        public bool CanUseClipboardData(IDataObject clipboardData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fires when the catalog has been updated.
        /// </summary> 
        /// <remarks>Not supported in this release.</remarks>
        public event EventHandler<EventArgs> CatalogUpdated
        {
            // Handlers are not stored, so subscribing has no effect and the event is never raised.
            add { }
            remove { }
        }

        public void SetClipboardData(IDataObject clipboardData)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IDeviceCatalogDragEvents Members

        /// <summary>
        /// This event is fired when an item start is being dragged. This event is used to update 
        /// the device in the catalog window (i.e. during drag and drop).
        /// </summary>
        /// <param name="e">An instance of an ItemDragEventArgs that provides data for the dragging item.</param>
        /// <remarks>
        /// This event allows the catalog to update the catalog items, for example to indicate that an item cannot to be dragged
        /// and dropped into the target device service.
        /// </remarks>
        public void BeginDragEventRaised(ItemDragEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This event is fired when the dragging ends. This event resets device to its original display state (no longer locked).
        /// </summary>
        /// <param name="e">An instance of an ItemDragEventArgs that provides data for the dragging item.</param>
        public void EndDragEventRaised(ItemDragEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This even is fired at end of to indicate that the program is out of focus.
        /// </summary> 
        /// <remarks>Not supported in this release.</remarks>
        public void ItemAfterSelectEventRaised(TreeViewEventArgs e)
        {
            throw new NotImplementedException();
        }
        #endregion


        /// <summary>
        /// Gets the existing project (if it exists) for the catalog operation to use.
        /// </summary>
        private static IAcfProject GetProjectToUse(Type camType)
        {
            // Returns the first project whose CAM project has exactly the given type; GetType
            // equality means subclasses do not match. Returns null if the solution service is
            // unavailable or no project matches.
            var acfSolution = Package.GetGlobalService(typeof(IAcfSolution)) as IAcfSolution;
            if (acfSolution == null)
            {
                logger.Error("CCW CatalogService.GetProjectToUse could not get the IAcfSolution");
                return null;
            }

            // We pass if we find an existing project.
            foreach (var p in acfSolution.Projects)
            {
                if (p.CamProject.GetType() == camType)
                {
                    return p;
                }
            }

            // We fail if we can't find one
            logger.Error("CCWCatalogService.GetProjectToUse completed without successfully finding or creating a project");
            return null;
        }

        /// <summary>
        /// Every product id maps to one shared dependency instance; Dictionary.Add throws if two
        /// ids share a unique key.
        /// </summary>
        public static Dictionary<string, BrowserItemDependency> GetCatalogDependencyList()
        {
            Dictionary<string, BrowserItemDependency> dependencies = new Dictionary<string, BrowserItemDependency>();
            var browserItemDependency = new CCWBrowserItemDependency();
            foreach (var id in SuperTDB.ControllerProductIDs)
            {
                dependencies.Add(id.UniqueKey, browserItemDependency);
            }
            return dependencies;
        }

        /// <summary>
        /// Gets identity object for the specified communication channel.
        /// </summary>
        /// <param name="comm"></param>
        private static OnlineResponseMessage RequestIdentityObject(CommConnection comm)
        {
            // A CIP Get Attributes All request addressed to instance 1 of the Identity class,
            // which DecodeIdentity then parses.
            var request = new CipMessage()
            {
                ServiceNumber = (byte)CCWShellUtilities.CommandCode.GetAttributesAll,
                IOI = CipMessage.CreateIoi((uint)ObjectClass.Identity, 1, true),
            };

            // Blocks until the controller replies or the connection gives up.
            return comm.SendSynchronous(request);
        }

        /// <summary>
        /// Requires a saved solution with a file name. If a Micro800 device is already loaded, the
        /// project is saved, the solution is added to the recent list and backed up, and the old
        /// controller project is removed before the new one is created; a failed backup returns
        /// false with the backup's own message in outputMessage.
        /// </summary>
        private bool DoCreateFromCatalogItem(CcwDeviceCatalogItem catalogItem, ref string outputMessage)
        {
            if (catalogItem == null)
            {
                logger.InfoFormat(" Catalog Item is null, not able to create a project");
                return false;
            }
            
            var solution = CCWUtilities.SolutionItemsUtil.GetAcfSolution();

            if (solution == null || string.IsNullOrEmpty(solution.FullName))
            {
                logger.ErrorFormat("iAcfSolution is invalid!");
                CCWMessageBox.Show(ShellAndIFRes.DeviceCatalogNoProjectFoundMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (Micro800Utilities.GetMicro800Device() != null)
            {
                CCWUtilities.OutputWindowUtility.WriteToGeneralOutputPane();
                CCWUtilities.SolutionItemsUtil.SaveProject();
                CCWUtilities.MRUItemsUtil.AddToMRUList(solution.FullName);

                if (!CCWUtilities.SolutionItemsUtil.BackupSolution(solution.FullName, out outputMessage))
                {
                    return false;
                }

                CCWUtilities.SolutionItemsUtil.RemoveControllerProjectInSolution();
            }
            // create new project
            bool newProjStatus = this.CreateNewProject(new FileInfo(solution.FullName), catalogItem.FullPath);
            // Only an empty template path produces false here, since CreateNewProject rethrows its
            // directory errors instead of returning false.
            if (!newProjStatus)
            {
                logger.ErrorFormat("Unable to create a project from solution path");
                outputMessage = ShellAndIFRes.DeviceCatalogNoProjectFoundMessage;
                CCWMessageBox.Show(outputMessage, PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return newProjStatus;
        }

        /// <summary>
        /// Throws if the item is not a CcwDeviceCatalogItem, including null. Gathers every product
        /// id with the same device type, product code and vendor, ordered by ascending major
        /// revision; with a single match the given item is returned unchanged.
        /// </summary>
        private static CcwDeviceCatalogItem GetCcwCatalogItemWithVersion(IDeviceCatalogItem catalogItem)
        {
            var controllerCatalogItem = catalogItem as CcwDeviceCatalogItem;
            if (controllerCatalogItem == null)
            {
                throw new System.ArgumentNullException();
            }

            var startingCipProductIds = (from id in SuperTDB.ControllerProductIDs
                                         where id.DeviceType == controllerCatalogItem.CipProductID.DeviceType &&
                                               id.ProductCode == controllerCatalogItem.CipProductID.ProductCode &&
                                               id.VendorID == controllerCatalogItem.CipProductID.VendorID
                                         orderby id.Revision.MajorRev
                                         select id).ToList();

            if (startingCipProductIds.Count > 1)
            {
                // With the latest-firmware preference off, the user picks from a dialog that
                // starts on index 0, the lowest revision; cancelling yields null. With it on, the
                // last entry, the highest revision, is taken: revisions 1 and 2 give 2.
                if (SELDALOR.ShellInterop.CCWPreferencesDataAccess.LatestFirmwareRevision == false)
                {
                    ControllerRevisionSelector revisionSelector = new ControllerRevisionSelector(startingCipProductIds, 0);
                    if (revisionSelector.ShowDialog() == DialogResult.OK)
                    {
                        var index = revisionSelector.SelectedIndex;
                        controllerCatalogItem = new CcwDeviceCatalogItem(startingCipProductIds[index]);
                    }
                    else
                    {
                        controllerCatalogItem = null;
                    }
                    // Disposed after both the OK and the cancel outcome.
                    revisionSelector.Dispose();
                }
                else
                {
                    controllerCatalogItem = new CcwDeviceCatalogItem(startingCipProductIds.Last());
                }
            }

            return controllerCatalogItem;
        }

        /// <summary>
        /// Matches only the Major part of selectedVersion against MajorRev, so 2.5 selects the id
        /// with major revision 2. With a single candidate, selectedVersion is not checked at all;
        /// with several and none matching, it throws.
        /// </summary>
        private static CcwDeviceCatalogItem GetCcwCatalogItemWithVersion(IDeviceCatalogItem catalogItem, System.Version selectedVersion)
        {
            var controllerCatalogItem = catalogItem as CcwDeviceCatalogItem;
            if (controllerCatalogItem == null)
            {
                throw new System.ArgumentNullException();
            }

            var startingCipProductIds = (from id in SuperTDB.ControllerProductIDs
                               where id.DeviceType == controllerCatalogItem.CipProductID.DeviceType &&
                                     id.ProductCode == controllerCatalogItem.CipProductID.ProductCode &&
                                     id.VendorID == controllerCatalogItem.CipProductID.VendorID
                               orderby id.Revision.MajorRev
                               select id).ToList();

            if (startingCipProductIds.Count > 1)
            {
                var selectedProductID = startingCipProductIds.Find(x => x.Revision.MajorRev == selectedVersion.Major);
                if (selectedProductID != null)
                {
                    controllerCatalogItem = new CcwDeviceCatalogItem(selectedProductID);
                }
                else
                {
                    throw new System.NullReferenceException("Catalog item can not created, specified version not found.");
                }
            }

            return controllerCatalogItem;
        }

        /// <summary>
        /// Retrieves identity object from the micro800 controller
        /// </summary>
        /// <param name="comm">comm</param>
        /// <returns>identity object</returns>
        private IdentityObject GetIdentity(CommConnection comm)
        {
            OnlineResponseMessage response = RequestIdentityObject(comm);

            return this.DecodeIdentity(response);
        }

        /// <summary>
        /// Returns null and logs the result header when the reply is unsuccessful; on success, a
        /// fresh IdentityObject builds the Get Attributes All packet layout and fills its fields
        /// from the reply data.
        /// </summary>
        private IdentityObject DecodeIdentity(OnlineResponseMessage response)
        {
            IdentityObject id = null;

            if (response.Result.IsSuccess())
            {
                id = new IdentityObject();

                var packet = id.GetAttributesAll(0, null);
                id.FromPacket(packet, response.Data);
            }
            else
            {
                logger.ErrorFormat(response.Result.Header);
            }

            return id;
        }

        /// <summary>
        /// create new project in CCW directory
        /// </summary>
        /// <param name="solInfo">solution info</param>
        /// <param name="templateName">template name</param>
        /// <param name="cleanTargetFolder">cleanTargetFolder</param>
        private bool CreateNewProject(FileInfo solInfo, string templateName, bool cleanTargetFolder = false)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                return false;
            }

            if (solInfo.DirectoryName == null)
            {
                throw new System.ArgumentNullException();
            }

            var projectPath = Path.Combine(solInfo.DirectoryName, Controller);
            try
            {
                if (Directory.Exists(projectPath))
                {
                    if (cleanTargetFolder)
                    {
                        Directory.Delete(projectPath, true);
                    }
                    else
                    {
                        // After the rename, the Controller folder no longer exists and is not
                        // recreated here; only the branch where no folder existed creates it.
                        int number = 1;
                        do
                        {
                            string newProjectPath = string.Format("{0}.{1}", projectPath, number);
                            if (!Directory.Exists(newProjectPath))
                            {
                                Directory.Move(projectPath, newProjectPath);
                                break;
                            }

                            number++;
                        } while (number < int.MaxValue);

                        if (number == int.MaxValue)
                        {
                            throw new System.ArgumentOutOfRangeException(string.Format("Unable to create controller project path, too many existing similar projects, number = {0}", number));
                        }
                    }
                }
                else
                {
                    Directory.CreateDirectory(projectPath);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", uae);
                throw;
            }
            catch (System.ArgumentNullException ane)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", ane);
                throw;
            }
            catch (PathTooLongException ptle)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", ptle);
                throw;
            }
            catch (DirectoryNotFoundException dnfe)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", dnfe);
                throw;
            }
            catch (NotSupportedException nse)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", nse);
                throw;
            }
            catch (System.ArgumentException ae)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", ae);
                throw;
            }
            catch (IOException ioe)
            {
                logger.ErrorFormat("Exception creating project directory. {0}", ioe);
                throw;
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The destination is passed lower-cased and the last argument false adds the
                // project to the current solution instead of replacing it.
                this.dte.Solution.AddFromTemplate(templateName, projectPath.ToLowerInvariant(), Controller, false);
            }
            finally
            {
                // Restores the cursor even when AddFromTemplate throws, before the exception
                // propagates.
                Cursor.Current = Cursors.Default;
            }
            return true;
        }
    

        /// <summary>
        /// Closes the whole solution through the shell service by passing a null hierarchy;
        /// SaveIfDirty is added to the close options only when save is true.
        /// </summary>
        private void CloseNewSolution(bool save)
        {
            IVsSolution solution = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution;
            if (solution != null)
            {
                uint grfCloseOpts = (uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_DocClose;
                if (save)
                {
                    grfCloseOpts |= (uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty;
                }

                solution.CloseSolutionElement(grfCloseOpts, null, 0);
            }
        }

        #region IHelpAbout Members

        /// <summary>
        /// Returns the same list instance on each call; it is filled once by the constructor.
        /// </summary>
        public IEnumerable<IHelpAboutInformation> GetHelpAboutInformation()
        {
            return this.helpAboutInformations;
        }

        private void SetHelpAboutInfo()
        {
            string productName = PresentationAndUIRes.ComponentControllerCaption;
            string copyRight = CCWUtilities.ProductInfo.GetCopyright();
            var appVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            HelpAboutInformation helpAboutInformation = new HelpAboutInformation(productName, copyRight, appVer, null);
            this.helpAboutInformations.Add(helpAboutInformation);
        }
    
        #endregion
    }
}
