/*
 * Registers a set of named bridged objects with the workbench bridge manager, which it gets from
 * the CCWSingleton instance. A caller triggers this once through the static Create method, which
 * hands off to a single private instance. Each registration pairs a CCWBridgeManagerConstants key
 * with a getter object and an optional setter delegate. Some getters are BridgedObjectCached
 * instances built with null. Others are delegates that read package state, tool windows or
 * CCWPostCompileTask statics when evaluated. Setters, where given, cast the incoming value and
 * write it back to those statics.
 */
using System;


using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using SELDALOR.ShellExtensions;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// Holds no state of its own; the only instance exists so that the registration methods can run
    /// through Create.
    /// </summary>
    public class BridgedObjectsProvider
    {
        /// <summary>
        /// The static constructor runs before Create's first use of Instance, so Instance is never
        /// null there.
        /// </summary>
        static BridgedObjectsProvider()
        {
            Instance = new BridgedObjectsProvider();
        }

        /// <summary>
        /// Each call registers the full set again. What a repeated key does depends on
        /// AddBridgedObject.
        /// </summary>
        public static void Create()
        {
            Instance.CreateAll();
        }

        /// <summary>
        /// Only the static constructor assigns this property.
        /// </summary>
        private static BridgedObjectsProvider Instance
        {
            get;
            set;
        }

        /// <summary>
        /// Private so that the static constructor's instance is the only one.
        /// </summary>
        private BridgedObjectsProvider()
        {
        }

        private void CreateAll()
        {
            ICCWBridgeManagerServer bridgeMgr = CCWSingleton.Instance.GetCCWBridgeManagerServer();

            CreateBridgedObjects(bridgeMgr);
        }

        /// <summary>
        /// Each helper makes one AddBridgedObject call. The getters that are delegates run only
        /// when the manager evaluates them, not here.
        /// </summary>
        private void CreateBridgedObjects(ICCWBridgeManagerServer bridgeMgr)
        {
            CreateBridgedObjectOfCcwProjectClosed(bridgeMgr);
            CreateBridgedObjectOfMicro800CamLibraryType(bridgeMgr);
            CreateBridgedObjectOfPous(bridgeMgr);
            CreateBridgedObjectOfCcwPostCompile(bridgeMgr);

            CreateBridgedObjectOfMotionToolWindow(bridgeMgr);
            CreateBridgedObjectOfErrorTaskService(bridgeMgr);
            CreateBridgedObjectOfDiagnoseToolWindow(bridgeMgr);
            CreateBridgedObjectOfNewProject(bridgeMgr);
            CreateBridgedObjectOfUnknownModuleCompileStatus(bridgeMgr);
            CreateBridgedObjectOfDatalogCompileStatus(bridgeMgr);
            CreateBridgedObjectOfRecipeCompileStatus(bridgeMgr);
            CreateBridgedObjectOfModbusCompileStatus(bridgeMgr);
        }

        /// <summary>
        /// Registered as a BridgedObjectCached built with null and with no setter.
        /// </summary>
        private void CreateBridgedObjectOfCcwProjectClosed(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.CCWProjectClosed,
                                       new BridgedObjectCached(null),
                                       null);
        }

        private void CreateBridgedObjectOfMicro800CamLibraryType(ICCWBridgeManagerServer bridgeMgr)
        {
            // The delegate returns the Micro800CamLibrary Type object, not an instance of it.
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.Micro800CamLibraryType,
                                       new BridgedObjectViaDelegate(() => typeof(Micro800CamLibrary.Micro800CamLibrary)),
                                       null);
        }

        private void CreateBridgedObjectOfPous(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.Pous,
                                       new BridgedObjectCached(null),
                                       null);
        }

        private static void CreateBridgedObjectOfCcwPostCompile(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.CCWPostCompile,
                                       new BridgedObjectCached(null),
                                       null);
        }

        private void CreateBridgedObjectOfDiagnoseToolWindow(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.DiagnoseToolWindow,
                                       new BridgedObjectViaDelegate(() =>
                                       {
                                           // The first lookup passes false as the last argument. A
                                           // window that is found and still has a Frame is
                                           // returned as is.
                                           var toolWindow = CcwVsxPackage.Instance.FindToolWindow(typeof(DiagnosticToolWindow), 0, false);
                                           if (toolWindow == null || toolWindow.Frame == null)
                                           {
                                               // A missing window, or one whose Frame is null, is
                                               // looked up again with true as the last argument.
                                               // The delegate returns whatever that second call
                                               // gives.
                                               toolWindow = CcwVsxPackage.Instance.FindToolWindow(typeof(DiagnosticToolWindow), 0, true);
                                           }
                                           return toolWindow;
                                       }),
                                       null);
        }

        private void CreateBridgedObjectOfMotionToolWindow(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.MotionToolWindow,
                                       new BridgedObjectViaDelegate(() =>
                                       {
                                           // Same two-step lookup as the diagnose window, for the
                                           // motion diagnostic window type.
                                           var toolWindow = CcwVsxPackage.Instance.FindToolWindow(typeof(MotionDiagnosticToolWindow), 0, false);
                                           if (toolWindow == null || toolWindow.Frame == null)
                                           {
                                               toolWindow = CcwVsxPackage.Instance.FindToolWindow(typeof(MotionDiagnosticToolWindow), 0, true);
                                           }
                                           
                                           return toolWindow;
                                       }),
                                       null);
        }

        private void CreateBridgedObjectOfErrorTaskService(ICCWBridgeManagerServer bridgeMgr)
        {
            // The provider is read from the package each time the delegate runs, so a later change
            // to ErrorTaskProvider is seen.
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.ErrorTaskService,
                                       new BridgedObjectViaDelegate(() => CcwVsxPackage.Instance.ErrorTaskProvider),
                                       null);
        }

        private void CreateBridgedObjectOfUnknownModuleCompileStatus(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.UnknownModuleCompileStatus,
                                       new BridgedObjectViaDelegate(() => CCWPostCompileTask.UnknownModuleCompileTask),
                                       value => { CCWPostCompileTask.UnknownModuleCompileTask = (bool)value; });
        }

        private void CreateBridgedObjectOfDatalogCompileStatus(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.DatalogCompileStatus,
                                       new BridgedObjectViaDelegate(() => CCWPostCompileTask.DatalogCompileTask),
                                       value => { CCWPostCompileTask.DatalogCompileTask = (CompileStatus)value; });
        }

        private void CreateBridgedObjectOfRecipeCompileStatus(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.RecipeCompileStatus,
                                       new BridgedObjectViaDelegate(() => CCWPostCompileTask.RecipeCompileTask),
                                       value => { CCWPostCompileTask.RecipeCompileTask = (CompileStatus)value; });
        }

        private void CreateBridgedObjectOfModbusCompileStatus(ICCWBridgeManagerServer bridgeMgr)
        {
            bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.ModbusCompileStatus,
                                       new BridgedObjectViaDelegate(() => CCWPostCompileTask.ModbusCompileTask),
                                       value => { CCWPostCompileTask.ModbusCompileTask = (CompileStatus)value; });
        }

        private void CreateBridgedObjectOfNewProject(ICCWBridgeManagerServer bridgeMgr)
        {

			// Works as a write-only command. Reading this key always yields null, and setting it
			// with a product ID starts catalog creation.
			bridgeMgr.AddBridgedObject(CCWBridgeManagerConstants.CreateProject, new BridgedObjectViaDelegate(() =>
			{
				return null;
			}), value =>
			{
				/*
					Create a new device catalog item via product ID here.
				*/
				CIPProductID productID = value as CIPProductID;
				if( productID != null)
			{
					// A fresh catalog is built on every set. Items are read and created through
					// that same catalog.
					var catalog = new CcwDeviceCatalog();
					foreach (CatalogService.IDeviceCatalogItem item in catalog.GetCatalogItems())
					{
						// The name comparison is ordinal and case-sensitive. For example,
						// "2080-LC50" would not match "2080-lc50". A null item Name throws here.
						if (item.Name.Equals( productID.Name ))
						{
							catalog.CreateFromCatalog(item, new CcwDeviceCatalog.CcwDeviceCatalogItem(productID));
							// Only the first matching item is used. If no item matches, nothing is
							// created and no error is raised.
							break;
						}
					}
				}
			});

		}
    }
}
