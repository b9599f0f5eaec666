/*
 * Builds the controller entries for a new-project device catalog and creates a controller project
 * either from a chosen catalog item or from a live communication connection. GetCatalogItems
 * reduces the controller product IDs to one item per product code. CreateFromCatalogItem first
 * resolves a firmware revision through CatalogItemProvider. Both creation paths then go through
 * DoCreateFromCatalogItem, which either adds a project to the open solution or closes it and
 * builds a fresh solution with MakeNewSolution before CreateNewProject adds the template project.
 * The connection path reads the device identity with RequestIdentityObject and DecodeIdentity,
 * goes online, and closes the new solution again when no upload finished.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

using ISaGRAF.Acf;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Vsx.Base;
using RA.IDF.BasicObjects;
using RA.IDF.Comm;
using RA.IDF.Comm.Message;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using SELDALOR.Logger;
using RA_CCW_Micro800Controller = SELDALOR.Micro800Controller;
using Interop = Microsoft.VisualStudio.Shell.Interop;


using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationServiceInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800Controller;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsWinFormGUIPulsedImplementation;

using SELDALOR.UI.Framework;
using SELDALOR.CatalogService;
using SELDALOR.ShellInterop;
using SELDALOR.Micro800.Globalization;
using SELDALOR.CommsUtility;
using SELDALOR.Micro800DeviceBrowserDependency;

namespace SELDALOR.Vsx
{
   /// <summary>
   /// Catalog service for controller projects; the DTE handle, the logger and the help-about list
   /// are shared by every method below, and most creation helpers depend on the solution state in
   /// the shell at call time.
   /// </summary>
   public class CCWDeviceCatalog : IDeviceCatalog, IHelpAbout
   {
      /// <summary>
      /// Used three ways: as the project folder name beside the solution, as the project name
      /// passed to AddFromTemplate, and as the substring CheckControllerExists looks for in project
      /// names.
      /// </summary>
      private const string CONTROLLER = "Controller";
      private static CCWLogger logger_ = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      private static Dictionary<string, BrowserItemDependency> m_controllerDependencyList = new Dictionary<string, BrowserItemDependency>();


      /// <summary>
      /// Holds whatever synchronization context is current on the constructing thread, which is
      /// null on a thread that has none.
      /// </summary>
      private SynchronizationContext threadContext_;
      private List<IHelpAboutInformation> m_helpAboutInformations = new List<IHelpAboutInformation>();
      /// <summary>
      /// Runs as a field initializer, so it is fetched before the constructor body;
      /// InitializeToolsOptions and CreateNewProject both rely on it.
      /// </summary>
      private DTE dte_ = (DTE)Package.GetGlobalService(typeof(DTE));

      public CCWDeviceCatalog()
      {
         threadContext_ = SynchronizationContext.Current;

         // Fills the help-about list once, so GetHelpAboutInformation returns exactly one entry
         // per catalog instance.
         SetHelpAboutInfo();
      }

      private void SetHelpAboutInfo()
      {
         string helpAboutProduct = PresentationAndUIRes.ComponentControllerCaption;
         string helpAboutCopyright = FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.ProductInfo.GetCopyright();
         string helpProductVersion = FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.ProductInfo.GetProductVersion();
         // Version.Parse throws when the product version string is null or not in dotted numeric
         // form, which makes the constructor fail.
         Version helpAboutVersion = Version.Parse(helpProductVersion);
         HelpAboutInformation helpAboutInformation = new HelpAboutInformation(helpAboutProduct, helpAboutCopyright, helpAboutVersion, null);
         m_helpAboutInformations.Add(helpAboutInformation);
      }

      public Type CamType
      {
         get 
         {
            return typeof(Micro800CamLibrary);
         }
      }

      /// <summary>
      /// Sends an identity request synchronously over the connection; the answer is true only when
      /// the reply decodes and SuperTDB reports its product ID as a supported controller type.
      /// </summary>
      public bool CanCreateFromCommResponse(CommConnection comm)
      {
         IdentityObject identity = GetIdentity(comm);
         return identity != null && SuperTDB.Instance.IsSupportedControllerType(identity.ProductID);
      }

      public void CreateFromCatalogItem(IDeviceCatalogItem catalogItem)
      {
         // Only one controller per solution is allowed, so the user is told and nothing is created
         // when one is already present.
         if (CheckControllerExists())
         {
            CCWMessageBox.Show(ShellAndIFRes.OnlyOneControllerProjectSupportedMessage,
                                                                PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
         }
         // Returns null when the user cancels the revision dialog, which skips creation entirely.
         CCWDeviceCatalogItem ccwCatItem = CatalogItemProvider(catalogItem);
         if (ccwCatItem != null)
         {
            CreateFromCatalog(catalogItem, ccwCatItem);
         }
      }

      /// <summary>
      /// Uses two tests: a configured device counts, and otherwise any solution project whose
      /// UniqueName contains the word Controller counts; Contains is case-sensitive, so a project
      /// named MyControllerTests also matches while one named mycontroller does not.
      /// </summary>
      private bool CheckControllerExists()
      {
         IAcfConfiguration controller = Utility.GetDevice();
         if (controller != null)
         {
            return true;
         }
         Solution2 sol2Info = Utility.GetSolution2();
         if (sol2Info != null && sol2Info.Projects != null)
         {
            foreach (EnvDTE.Project p in sol2Info.Projects)
            {
               if (p.UniqueName.Contains(CONTROLLER))
               { 
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// After a successful creation, finds the first project whose cam project type equals the
      /// item's CamType and marks its library dirty, so the new project is treated as unsaved.
      /// </summary>
      public void CreateFromCatalog(IDeviceCatalogItem catalogItem, CCWDeviceCatalogItem ccwCatItem)
      {
         if (DoCreateFromCatalogItem(ccwCatItem))
         {
            IAcfProject proj = GetProjectToUse(catalogItem.CamType);
            if (proj != null)
            {
               // now set the dirty flag after ID the cam and device have be set and we are guaranteed to have a controller selected
               // the actualy tree node can be null, so send back the logic cam instead
               IAcfTreeNode treenode = proj.FindTreeNode(proj.CamProject);
               if (treenode != null)
               {
                  (treenode.Selection.CamProject as Micro800CamLibrary).IsDirty = true;
               }
            }
         }

      }

      public void CreateFromCommResponse(CommConnection comm)
      {
         // Permission is requested before any traffic is sent, so a refused request leaves the
         // connection untouched and only shows an error.
         if (!CommsUtility.CCWControllerConnectionManager.Instance.RequestConnPermission())
         {
            CCWMessageBox.Show(GeneralUtilitesRes.ControllerConnectionPermissionExceptionMessage,
                                                    PresentationAndUIRes.ConnectedComponentsCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
         }

          
         // Reads the identity again here, separately from the read done in
         // CanCreateFromCommResponse.
         IdentityObject controller = GetIdentity(comm);
         // Starts from the product ID the device reports; the block below may replace it with a
         // more specific one.
         CIPProductID cipProductId = controller != null ? controller.ProductID : null;
         // update if this is not a CIP revision 0, 1 controller
         if (controller != null && SuperTDB.Instance.IsSupportedControllerType(controller.ProductID))
         {
            // Devices at major revision 0 or 1 keep the reported product ID. From revision 2 on,
            // the configuration target name is read and mapped to a product ID; an empty name or a
            // name with no mapping keeps the reported one.
            if (controller.Revision.MajorRev > 1)
            {
               string targetName = CommsUcmmIXLObjectMessaging.GetIXLConfigurationTargetName(comm);
               if (!String.IsNullOrEmpty(targetName))
               {
                  CIPProductID newCipId = SuperTDB.CIPProductIDFromTargetName(targetName);
                  if (newCipId != null)
                  {
                     cipProductId = newCipId;
                  }
               }
            }
            // Matches the catalog by UniqueKey and takes the first hit, so the catalog item
            // reflects any refined product ID from the step above.
            var catItemId = SuperTDB.ControllerProductIDs.Where(item => item.UniqueKey == cipProductId.UniqueKey).FirstOrDefault();
            if (catItemId != null )
            {
               // Created without a browser dependency, unlike the items that GetCatalogItems
               // returns.
               CCWDeviceCatalogItem ccwCatItem = new CCWDeviceCatalogItem(catItemId);
               if (DoCreateFromCatalogItem(ccwCatItem))
               {
                  RA_CCW_Micro800Controller.ConnectedController con = RA_CCW_Micro800Controller.ConnectedController.Instance;

                  // The flag has to be cleared before going online; it is checked below to decide
                  // whether the new solution should stay.
                  con.UploadFinished = false;         // reset the upload value so we can check it later
                  con.SetSelectedPath(comm.ConnectionPath);
                  con.GoOnline(UserAction.Online);

                  // The shell command is only issued when GoOnline actually left the controller
                  // online.
                  if (con.IsOnline)
                  {
                     con.DownloadUploadMgr.SetUserOkay();
                     object pvaIn = null;
                     object pvaOut = null;

                     // Command group and command id handed to the shell, which routes them to
                     // whatever handler is registered under that pair.
                     const string MENU_CONTX_GUID = "{827abd9b-acbc-4d4f-935f-8caf96eb6b9c}";

                     // give Shell a command to force the controller online
                     const uint cmdidMenuBarForceOnline = 24578;

                     Utility.ExecuteShellMenuCommand(MENU_CONTX_GUID, cmdidMenuBarForceOnline, ref pvaIn, ref pvaOut);
                  }

                  // if the upload did not finish, remove the default controller from tree
                  if( !con.UploadFinished)
                  {
                     CloseNewSolution(false);
                  }
                  else
                  {
                     // Resetting here lets the next connection attempt test the flag from a known
                     // false state.
                     con.UploadFinished = false;      // false so next attempt we will be able to see if we got the upload
                  }
               }
               else
               {
                  logger_.InfoFormat("project not created from User Selection in Rswho");
               }
            }
            else
            {
                // Reached when a supported identity was read but no catalog product ID has the
                // same UniqueKey.
                throw new System.NullReferenceException("project not created since no controller type supported found");
            }
         }  
      }

      /// <summary>
      /// Creation from an arbitrary object is accepted but has no effect.
      /// </summary>
      public void CreateFromObject(object o,Type type)
      {
      }
		
      /// <summary>
      /// Loads the tools-options preferences first, then returns one item per product code, sorted
      /// by display name, all sharing one dependency object.
      /// </summary>
      public List<IDeviceCatalogItem> GetCatalogItems()
      {
        InitializeToolsOptions();
         CCWBrowserItemDependency browserItemDependency = new CCWBrowserItemDependency();
         
         // Keyed by ProductCode alone, so revisions of one product collapse into one entry.
         Dictionary<uint, CCWDeviceCatalogItem> dictItems = new Dictionary<uint, CCWDeviceCatalogItem>();
         foreach (CIPProductID id in SuperTDB.ControllerProductIDs)
         {

            
            CCWDeviceCatalogItem item = null;
            if (dictItems.ContainsKey(id.ProductCode))
            {
                // if we find a higher revision, use that one in latest product ids
                if (dictItems[id.ProductCode].CIPProductID.Revision.MajorRev < id.Revision.MajorRev)
                {
                    item = new CCWDeviceCatalogItem(id, browserItemDependency);
                }

            }
            else
            {
                item = new CCWDeviceCatalogItem(id, browserItemDependency);
            }

            if (item != null)
            {
                dictItems[id.ProductCode] = item;
            }

         }
         return new List<IDeviceCatalogItem>((from c in dictItems.Values select (IDeviceCatalogItem)c).OrderBy( (c) => c.Name));
      }

      /// <summary>
      /// Reading the property collection forces the preferences page to load; any failure is only
      /// logged, so catalog listing still proceeds.
      /// </summary>
      private void InitializeToolsOptions()
      {
         try
         {
            // loads when the DTE is instantiated
            dte_.get_Properties("CCWApp", "CCWPreferences");
         }
         catch (Exception ex)
         {
            logger_.ErrorFormat("Unable to load CCW Tools Options {0}", ex);
         }
      }

      /// <summary>
      /// Returns the first solution project whose cam project runtime type equals camType exactly,
      /// so a subclass does not match; null when the solution service is missing or nothing
      /// matches.
      /// </summary>
      private static IAcfProject GetProjectToUse(Type camType)
      {
         // get the solution
         Object service = Package.GetGlobalService(typeof(IAcfSolution));
         IAcfSolution acfSol = service as IAcfSolution;
         if (acfSol == null)
         {
            logger_.Error("CCW CatalogService.GetProjectToUse could not get the IAcfSolution");
            return null;
         }

         IList<IAcfProject> projs = acfSol.Projects;
         foreach (IAcfProject proj in projs)
         {
            IAcfCamProject camProject = proj.CamProject;
            if (camProject.GetType() == camType)
            {
               return proj;
            }
         }

         logger_.Error("CCWCatalogService.GetProjectToUse completed without successfully finding or creating a project");
         return null;
      }

      /// <summary>
      /// Maps every controller UniqueKey to one shared dependency instance; Dictionary.Add throws
      /// ArgumentException if two product IDs have the same UniqueKey.
      /// </summary>
      public static Dictionary<string,BrowserItemDependency> GetCatalogDependencyList()
      {
         Dictionary<string, BrowserItemDependency> dependencyList = new Dictionary<string, BrowserItemDependency>();
         CCWBrowserItemDependency browserItemDependency = new CCWBrowserItemDependency();

         foreach (CIPProductID id in SuperTDB.ControllerProductIDs)
         {
            dependencyList.Add(id.UniqueKey, browserItemDependency);
         }
         return dependencyList;
      }

#region Private Methods

      /// <summary>
      /// Builds a CIP request, whose reply DecodeIdentity parses as identity attributes, and blocks
      /// on SendSynchronous until the response arrives.
      /// </summary>
      private static OnlineResponseMessage RequestIdentityObject(CommConnection comm)
      {
         CipMessage message = new CipMessage();
         message.ServiceNumber = 1;
         message.IOI = CipMessage.CreateIoi(1u, 1u, true);
         OnlineResponseMessage response = comm.SendSynchronous(message);
         return response;
         
      }

      /// <summary>
      /// With no controller device configured, the project is added to the current solution, which
      /// must have a file name. Otherwise the current solution is closed, with a save prompt, and a
      /// new one is made. The result is true only when CreateNewProject succeeded.
      /// </summary>
      private bool DoCreateFromCatalogItem(CCWDeviceCatalogItem catalogItem)
      {
         bool ret = false;
         if (catalogItem != null)
         {
            IAcfConfiguration controller = Utility.GetDevice();
            if (controller == null)
            {
               IAcfSolution solutionItem = SolutionItemsUtil.GetAcfSolution();
               if (solutionItem == null || string.IsNullOrEmpty(solutionItem.FullName))
               {
                  logger_.ErrorFormat("iAcfSolution is invalid!");
                  CCWMessageBox.Show(ShellAndIFRes.DeviceCatalogNoProjectFoundMessage, PresentationAndUIRes.ConnectedComponentsCaption,
                                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                  return false;
               }
               // The FileInfo only supplies the folder beside which the controller project
               // directory is created.
               FileInfo solInfo = new FileInfo(solutionItem.FullName);
               if (solInfo != null)
               {
                  ret = CreateNewProject(solInfo, catalogItem.FullPath);
               }
               if (!ret)
               {
                  logger_.ErrorFormat("Not able to create a project from Solution path");
                  CCWMessageBox.Show(ShellAndIFRes.DeviceCatalogNoProjectFoundMessage, PresentationAndUIRes.ConnectedComponentsCaption,
                                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
               }
            }
            else
            {
               try
               {
                  IAcfSolution solutionItem = SolutionItemsUtil.GetAcfSolution();
                  string currSolPath = String.Empty;
                  if (solutionItem != null)
                  {
                     currSolPath =  solutionItem.FullName;
                  }  
                  // S_OK continues with a new solution, E_ABORT returns false silently, and any
                  // other code is logged and reported to the user.
                  int hr = SolutionItemsUtil.CloseSolutionPromptSaveIfDirty();
                  // Active VS solution successfully closed
                  if (hr == VSConstants.S_OK)
                  {
                     if (!String.IsNullOrEmpty(currSolPath))
                     {
                        // make sure the solution item that was just cleared is still there before adding back to the MRU filelist
                        FileInfo currSolInfo = new FileInfo(currSolPath);
                        // Only a solution file that still exists on disk is added back to the
                        // recently used list after closing.
                        if (currSolInfo.Exists)
                        {
                           MRUItemsUtil.AddToMRUList(currSolPath);
                        }
                     }
                     FileInfo solInfo = MakeNewSolution();
                     if (solInfo != null)
                     {
                        ret = CreateNewProject(solInfo, catalogItem.FullPath);
                     }
                     if (!ret)
                     {
                        logger_.ErrorFormat("Not able to create a project from Solution path");
                        MessageBox.Show(ShellAndIFRes.DeviceCatalogNoProjectFoundMessage);
                     }
                  }
                  // Either Active VS Solution operation not successful or unknown error
                  else if (hr != VSConstants.E_ABORT)
                  {
                     logger_.ErrorFormat("Not able to close solution, VSConstants value :{0}", hr.ToString());
                     MessageBox.Show(ShellAndIFRes.ShellAndIFNotAbleToCloseProject);
                  }
               }
               catch (Exception e)
               {
                  logger_.Error(e);
                  // A plain throw keeps the original stack trace after logging.
                  throw;
               }
            }
         }
         else
         {
            logger_.InfoFormat(" Catalog Item is null, not able to create a project");
         }
         return ret;
      }

      /// <summary>
      /// When several revisions share the item's device type, product code and vendor, one is
      /// chosen either by preference or by dialog; with a single match, the passed-in item is
      /// returned unchanged.
      /// </summary>
      private CCWDeviceCatalogItem CatalogItemProvider(IDeviceCatalogItem catalogItem)
      {
         CCWDeviceCatalogItem ccwCatItem = catalogItem as CCWDeviceCatalogItem;

        
         // Sorted ascending by major revision, so the last element is the newest and dialog
         // indexes map directly into this list.
         List<CIPProductID> productIdList = (from id in SuperTDB.ControllerProductIDs
                                            where id.DeviceType == ccwCatItem.CIPProductID.DeviceType &&
                                            id.ProductCode == ccwCatItem.CIPProductID.ProductCode &&
                                            id.VendorID == ccwCatItem.CIPProductID.VendorID orderby id.Revision.MajorRev
                                            select id).Select(id => id).ToList();

         if (productIdList.Count() > 1)
         {
             bool useLatest = CCWPreferencesDataAccess.LatestFirmwareRevision;
             //if the user set the firmware as their personal preference then the dialog must be suppressed
             if(!useLatest)
             {
                 ControllerRevisionSelector revisionSelector = new ControllerRevisionSelector(productIdList, 0);

                 // if user selects cancel, do not create new project
                 DialogResult result = revisionSelector.ShowDialog();
                 // Cancel yields null, and CreateFromCatalogItem then creates nothing.
                 if (result == DialogResult.OK)
                 {
                     int selectedIndex = revisionSelector.SelectedIndex;
                     ccwCatItem = new CCWDeviceCatalogItem(productIdList[selectedIndex]);
                 }
                 else
                 {
                     ccwCatItem = null;

                 }
                 // Disposed only after SelectedIndex has been read.
                 revisionSelector.Dispose();
             }
             else
             {
                   //user chose to use the latest firmware version. Retrive the max revision from the CIP-revision list.
                   ccwCatItem = new CCWDeviceCatalogItem(productIdList.Last()) ;
             }
         }
         
         return ccwCatItem;
      }

      private IdentityObject GetIdentity(CommConnection comm)
      {
         OnlineResponseMessage response = RequestIdentityObject(comm);
         IdentityObject controller = DecodeIdentity(response);
         return controller;
      }


      /// <summary>
      /// On failure, the error caption is logged and null is returned, which callers treat as an
      /// unidentified device.
      /// </summary>
      private IdentityObject DecodeIdentity(OnlineResponseMessage response)
      {
         IdentityObject retVal = null;
         if (response.ResultInfo.IsSuccess)
         {
            retVal = new IdentityObject();
            // The command produced by GetAttributesAll describes the attribute layout that
            // FromPacket uses to parse the raw response bytes.
            ICIPServiceCommand cmd = retVal.GetAttributesAll(0, null);
            retVal.FromPacket(cmd,response.ResponseData);
         }
         else
         {
            logger_.ErrorFormat(response.ResultInfo.ErrorMessage.Caption);
         }
         return retVal;
      }

      /// <summary>
      /// An empty template path returns false before touching the disk; GetTemplateFullPath yields
      /// an empty string whenever the template folder is missing.
      /// </summary>
      private bool CreateNewProject(FileInfo solInfo,string templateName)
      {
         if( String.IsNullOrEmpty(templateName))
         {
            return false;
         }

         // The project always goes in a Controller folder next to the solution file.
         string projPath = Path.Combine(solInfo.DirectoryName,CONTROLLER);
         try
         {
            // if it exists, move it..else create it.
            if (Directory.Exists(projPath))
            {
               int i = 1;
               do
               {
                  string newName = String.Format("{0}.{1}",projPath,i);
                  if (!Directory.Exists(newName))
                  {
                     Directory.Move(projPath, newName);
                     break; 
                  }
                  i++;

               } while (i < int.MaxValue);
               if (i == int.MaxValue)
                  throw new Exception("Unable to create controller project file");

            }
            else
            {
               Directory.CreateDirectory(projPath);
            }
         }
         catch (UnauthorizedAccessException e)
         {
            logger_.ErrorFormat( "Exception creating project directory. {0}", e);
            // All three exception types are logged and then propagated to the caller.
            throw e;
         }
         catch (IOException e)
         {
            logger_.ErrorFormat("Exception creating project directory. {0}", e);
             throw e;
         }
         catch (ArgumentException e)
         {
             logger_.ErrorFormat("Exception creating project directory. {0}", e);
             throw e;
         }
         try
         {
            // The wait cursor is restored in the finally block even if AddFromTemplate throws.
            Cursor.Current = Cursors.WaitCursor;

            // First add project into the solution....controller project
            dte_.Solution.AddFromTemplate(templateName, projPath.ToLowerInvariant(), CONTROLLER, false);
         }
         finally
         {
               Cursor.Current = Cursors.Default;
         }
         return true;
      }

      /// <summary>
      /// Probes Project1, Project2 and so on under the default project folder and creates the first
      /// missing folder. For example, when Project1 and Project2 exist, the result is Project3
      /// holding Project3.ccwsln.
      /// </summary>
      private FileInfo MakeNewSolution()
      {
        FileInfo retVal = null;
        try
        {
            string baseSolutionPath = AppRegUtils.DefaultNewProjectFolder;
            int index = 1;
            string folderName;
            string solutionName;
            while (true)
            {
               folderName = "";
               solutionName = "Project" + index;
               if (solutionName != null)
               {
                  folderName = System.IO.Path.Combine(baseSolutionPath, solutionName);
               }
               else
               {
                  Exception ex = new NotSupportedException("Bad file path from Resources.DefaultSolutionName");
                  logger_.Fatal(ex);
                  throw ex;
               }

               if (!System.IO.Directory.Exists(folderName))
               {
                  System.IO.Directory.CreateDirectory(folderName);
                  break;
               }
               index++;
            }

            string solutionFileName = solutionName + ".ccwsln";
            FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities.SolutionItemsUtil.CreateSolution(folderName, solutionFileName, 0);
            retVal = new FileInfo(System.IO.Path.Combine(folderName, solutionFileName));
        }
        catch (Exception e)
        {
            logger_.ErrorFormat("Exception during solution/project creation {0}", e);
            throw e;
        }
        return retVal;
      }


      /// <summary>
      /// Closes the solution through IVsSolution, passing no hierarchy and a zero cookie; a true
      /// save argument adds the low bit to the fixed flag value.
      /// </summary>
      private void CloseNewSolution(bool save)
      {
         IVsSolution sol = Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution;
         if (sol != null)
         {
            uint options = 64;
            if (save)
            {
               options |= 1;
            }
            sol.CloseSolutionElement(options, null, 0);
         }
      }

#endregion

       /// <summary>
       /// Returns the live list filled in the constructor, not a copy.
       /// </summary>
       public System.Collections.Generic.IEnumerable<IHelpAboutInformation> GetHelpAboutInformation()
       {
           return m_helpAboutInformations;
       }

      /// <summary>
      /// a device catalog item, as displayed in the New Project Dialog
      /// </summary>
      public class CCWDeviceCatalogItem : IDeviceCatalogItem, IDeviceCatalogDependencyItem
      {
         /// <summary>
         /// Used for items built during project creation, which need no browser dependency.
         /// </summary>
         public CCWDeviceCatalogItem(CIPProductID id)
         {
            CIPProductID = id;
            BrowserItemDependency = null;
         }

         public CCWDeviceCatalogItem(CIPProductID id, BrowserItemDependency browserItemDependency)
         {
            CIPProductID = id;
            BrowserItemDependency = browserItemDependency;
         }

         /// <summary>
         /// Looks up the template folder name for the key, joins it under TemplatePath, and returns
         /// the Project.vstemplate path inside it. An empty string is returned when the lookup
         /// gives nothing or the folder does not exist.
         /// </summary>
         private string GetTemplateFullPath(string uniqueKey)
         {
            //Get the templateFile from SuperTDB based on the product Details
            string templateFile = SuperTDB.Instance.GetTemplateFile(uniqueKey, true);
            //validate of the templateFile is empty or null
            if (String.IsNullOrEmpty(templateFile))
            {
               return String.Empty;
            }
            //Create the fullPath to that Templatefile for creating the project
            string fullPath = Path.Combine(TemplatePath, templateFile);
            //Validate if the fullPath exists
            if (Directory.Exists(fullPath))
            {
               fullPath = Path.Combine(fullPath, "Project.vstemplate");
               return fullPath;
            }
            else
            {
               return String.Empty;
            }
         }

         /// <summary>
         /// Goes two directory levels up from the executing assembly's module file, then appends
         /// the fixed templates subfolder; a module at X\bin\A.dll gives a path under X.
         /// </summary>
         private string TemplatePath
         {
            get
            {
               //Location of the templates files in CCW application directory
               string templatesDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
               string templatesDeviceDetails = "";
               templatesDeviceDetails = String.Format("Templates\\ProjectTemplatesCache\\Fenlevio Automation");
               return Path.Combine(templatesDir, templatesDeviceDetails);
            }
         }

         /// <summary>
         /// Virtual so that a derived item can supply a different style provider, which Category
         /// and Image both use.
         /// </summary>
         protected virtual IControllerNodeStyleProvider GetNodeStyleProvider()
         {
            return NodeStyleProviders.ControllerNodeStyleProviderInstance;
         }

         #region IDeviceCatalogItem Members


         public Type CamType
         {
            get
            {
               return typeof(Micro800CamLibrary);
            }
         }

         public CIPProductID CIPProductID
         {
            get;
            private set;
         }


         /// <summary>
         /// Device-Specific Data to be associated with this catalog item
         /// </summary>
         public object CatalogItemData
         {
            get;
            private set;
         }

         /// <summary>
         /// Device category, displayed in the Device Catalog dialog
         /// </summary>
         public string Category
         {
            // Combines the controllers caption with the style category, so caption C and category
            // K give C/K; without a provider or a style, the caption alone is returned.
            get
            {
               string retVal = ShellAndIFRes.DeviceCatalogControllersCaption;
               IControllerNodeStyleProvider styleProvider = GetNodeStyleProvider();
               if (styleProvider != null)
               {
                  IControllerNodeStyle style = styleProvider.GetNodeStyle(CIPProductID.Name);
                  if (style != null)
                  {
                     retVal += "/";
                     retVal += style.Category;
                  }
               }
               return retVal;
            }
         }

         /// <summary>
         /// Display image, as shown in the CCW Device Catalog
         /// </summary>
         public System.Drawing.Image Image
         {
            // Unlike Category, a missing provider or style throws here instead of falling back.
            get
            {
               IControllerNodeStyleProvider styleProvider = GetNodeStyleProvider();
               if (styleProvider == null)
               {
                  throw new NullReferenceException("Failed to get node style provider!");
               }
               IControllerNodeStyle style = styleProvider.GetNodeStyle(CIPProductID.Name);
               if (style == null)
               {
                  throw new NullReferenceException("Failed to get node style!");
               }
               return style.Image;
            }
         }

         public string Name
         {
            get
            {
               return CIPProductID.DisplayName;
            }
         }

         /// <summary>
         /// Recomputed on every access from the file system; an empty result makes CreateNewProject
         /// return false.
         /// </summary>
         public string FullPath
         {
            get
            {
               return GetTemplateFullPath(CIPProductID.UniqueKey);
            }
         }

         #endregion

         #region devicedependency

         public BrowserItemDependency BrowserItemDependency
         {
            get;
            private set;
         }

         /// <summary>
         /// Uses the same UniqueKey that GetCatalogDependencyList uses for its keys, so an item can
         /// be matched to its dependency entry.
         /// </summary>
         public string ItemDependencyKey 
         {
            get
            {
                return CIPProductID.UniqueKey;
            }
         }
         #endregion
      }
   }


}
