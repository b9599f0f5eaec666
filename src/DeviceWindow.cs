/*
 * Hosts a Micro800 device view in a Visual Studio tool window and keeps the generated I/O
 * variables in step with edits to the Universal Port (plug-in) and expansion I/O configurations.
 * The constructor subscribes to the device info's refresh events. OnToolWindowCreated publishes
 * the shared service provider, bridges the selection tracker and installs the F1 help contexts.
 * OnShow attaches the configuration-changed handlers and marks both presenters available when the
 * window is shown, and undoes this when it is hidden; the refresh handlers detach and reattach
 * around a configuration reload. Expansion changes are dispatched by operation type to methods
 * that create, remove or rename variables, shifting logical slot indices whenever a power supply
 * is added, removed or moved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using EnvDTE;
using EnvDTE80;
using ISaGRAF.Acf.Core.Authoring;
using log4net;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Framework.AutoRenamePackage;
using SELDALOR.Micro800CamLibrary;
using SELDALOR.Micro800DeviceView;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWHelpContext;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessor;
using FenlevioAutomation.ConnectedComponentsWorkbench.DataAccessorInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationServiceInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using SelectionContainer = Microsoft.VisualStudio.Shell.SelectionContainer;

namespace SELDALOR.Vsx
{
   /// <summary>
   /// Device window class
   /// </summary>
   [Guid("78188AE3-316D-4a6b-8AD1-D985B7B8D0ED")]
   public sealed class DeviceWindow : Micro800ToolWindow, IVsWindowFrameNotify3
   {
      #region Members

      private const string DeviceWindowGuid = "{78188AE3-316D-4a6b-8AD1-D985B7B8D0ED}";
      private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      private static readonly object Lock = new object();

      /// <summary>
      /// Static, so every DeviceWindow shares this value. It stays null until OnToolWindowCreated
      /// assigns it, and the ServiceProvider getter throws until then.
      /// </summary>
      private static ServiceProvider serviceProvider = null;

      private DTE2 applicationObject;
      private readonly SELDALOR.Micro800DeviceView.DeviceView deviceView;

      /// <summary>
      /// Subcontext created in SetUserContext under the window's own user context. SetHelpContext
      /// rewrites its F1 keyword on each selection change.
      /// </summary>
      private IVsUserContext selectionContext;

      #endregion

      #region Constructors

      public DeviceWindow()
         : base(null)
      {
         // Only an initial caption. SetDeviceData and controller-name changes in
         // Presenter_ValueChanged replace it.
         base.Caption = "Tool Window Title";

         base.BitmapResourceID = 403;
         base.BitmapIndex = 0;

         this.deviceView = new DeviceView();
         deviceView.GotFocus += this.deviceView_GotFocus;
         this.Content = deviceView;

         // Each handler is removed before it is added, so this instance never holds more than one
         // subscription to these device-info events.
         CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshing -= HandleCipObjectsRefreshing;
         CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshing += HandleCipObjectsRefreshing;

         CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed -= HandleCipObjectsRefreshed;
         CCWSingleton.Instance.GetDeviceInfo().CIPObjectsRefreshed += HandleCipObjectsRefreshed;
      }

      /// <summary>
      /// Gets the service provider object for the instance of this object.
      /// </summary>
      public static ServiceProvider ServiceProvider
      {
         get
         {
            // Reads and writes both take the same lock, because the value is static and may be
            // touched from more than one window instance.
            lock (Lock)
            {
               if (serviceProvider == null)
               {
                  throw new ApplicationException("Unable to access service provider object from devicewindow");
               }

               return serviceProvider;
            }
         }

         private set
         {
            lock (Lock)
            {
               serviceProvider = value;
            }
         }
      }

      private ExpansionIOConfig ExpansionConfig
      {
         get
         {
            // The lookup is not cached: every use of ExpansionConfig runs a fresh FindObject, so a
            // method that reads it several times may see different objects after a refresh.
            return CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
         }
      }

      #endregion

      public override void OnToolWindowCreated()
      {
         // The base setup runs first because the GetService and Frame calls below depend on the
         // window having been sited.
         base.OnToolWindowCreated();

         // Prepare the ApplicationObject
         DTE aDte = (DTE)this.GetService(typeof(DTE));
         this.applicationObject = aDte as DTE2;
         // Builds the static provider from the DTE's OLE service provider. From here on, the
         // ServiceProvider getter stops throwing.
         DeviceWindow.ServiceProvider = new ServiceProvider(applicationObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);

         // The delegate resolves ITrackSelection each time the bridged object is read, rather than
         // capturing one instance now.
         CCWSingleton.Instance.GetCCWBridgeManagerServer().AddBridgedObject(CCWBridgeManagerConstants.DeviceWindowTrackSelection,
                                                 new BridgedObjectViaDelegate(delegate { return this.GetService(typeof(ITrackSelection)); }));

         SelectAndTrack();

         // This runs last because it reads the window frame's user context and registers the help
         // callbacks that SetHelpContext and DisplayHelp serve.
         SetUserContext();
      }

      private void UniversalPortConfig_ConfigurationChanged(object sender, UPMConfigChangedEventArgs e)
      {
         // Raised by the Universal Port configuration only while OnShow or
         // HandleCipObjectsRefreshed has this handler attached.
         this.UpdatePluginSlot(e.Slot, e.IsUpIOModule);
      }

      internal void ExpansionIOConfig_ConfigurationChanged(object sender, NEOConfigChangedEventArgs e)
      {
         // Forwards the event's old and new physical slots, operation type, sliding actions and
         // the affected module object to the dispatcher.
         this.UpdateExpansionIOSlot(e.OldSlot, e.NewSlot, e.OperationType, e.SlidingActions, e.ModuleObject);
      }

      /// <summary>
      /// Device window gets activated
      /// </summary>
      private void ActivateDeviceWindow()
      {
         // Looks the window up in the DTE Windows collection by its GUID and activates it. It does
         // nothing if DTE or the window cannot be found.
         DTE aDte = (DTE)this.GetService(typeof(DTE));

         if (aDte != null)
         {
            EnvDTE.Window aDeviceWindow = aDte.Windows.Item(DeviceWindowGuid);
            if (aDeviceWindow != null)
            {
               aDeviceWindow.Activate();
            }
         }
      }

      private void UpdatePluginSlot(int slot, bool isUPIOModule)
      {
         // pluginId stays at the invalid marker when the configuration is missing or the slot is
         // out of range, and the removal branch below then runs.
         ushort pluginId = PPICDConstants.UPPlugIn_SLOT_INVALID;
         IUPIOModule upIOModule = null;
         UniversalPortConfig upConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);

         if (upConfig != null)
         {
            if (slot >= 0 && slot < upConfig.Modules.Length)
            {
               pluginId = upConfig.Modules[slot].ModuleID;

               // Update to set the slot for UP IO DFB
               if (PPICDConstants.IsUPIOHSC(pluginId))
               {
                  // Only HSC plug-ins have their module's Slot written back, so the UP IO function
                  // block knows its slot.
                  upConfig.Modules[slot].Slot = slot;
               }

               upIOModule = upConfig.Modules[slot].UPModule as IUPIOModule;                                   
            }
         }

         // If it's HSC Simple mode and is NOT UP IO module
         if (SuperTDB.Instance.IsHscInstructionModeSupported && !isUPIOModule)
         {
            // In HSC instruction mode, a change that is not flagged as a UP IO module is forced
            // into the removal branch.
            upIOModule = null;
         }

         // The complex device is created only when a UP IO module was found, the plug-in id is
         // valid and CanCreateVariablesForHSCModule returns false. Every other case removes the
         // complex device for that slot.
         if (upIOModule != null && (pluginId != PPICDConstants.UPPlugIn_SLOT_INVALID) && !UPIODevice.CanCreateVariablesForHSCModule(upIOModule, slot))
         {
            UPIODevice.Create(upIOModule, slot);
            ActivateDeviceWindow();
         }
         else
         {
            Logger.Info(string.Format("Remove complex device for module in slot {0}!", slot));
            UPIODevice.RemoveComplexDevice(slot);
         }
      }

      private void UpdateExpansionIOSlot(int? oldSlotIndex, int? newSlotIndex, NEOConfigChangedEventArgs.eOperationType operationType, IList<NEOConfigChangedEventArgs.SlidingAction> slidingActions, object moduleObject = null)
      {
         // Each case runs only when the slot indices it needs have values; otherwise it silently
         // does nothing. Operation types not listed here are ignored.
         switch (operationType)
         {
            case NEOConfigChangedEventArgs.eOperationType.Discard:
               if (oldSlotIndex.HasValue)
               {
                  this.UpdateExpansionSlotAfterDelete(oldSlotIndex.Value, moduleObject);
               }

               break;

            case NEOConfigChangedEventArgs.eOperationType.AddNew:
               if (newSlotIndex.HasValue)
               {
                  this.UpdateExpansionSlotAfterAddNew(newSlotIndex.Value);
               }

               break;

            case NEOConfigChangedEventArgs.eOperationType.Move:
               if (oldSlotIndex.HasValue && newSlotIndex.HasValue)
               {
                  this.UpdateExpansionSlotAfterMove(oldSlotIndex.Value, newSlotIndex.Value);
               }

               break;

            case NEOConfigChangedEventArgs.eOperationType.InsertNew:
               if (newSlotIndex.HasValue)
               {
                  this.UpdateExpansionSlotAfterInsertNew(newSlotIndex.Value, slidingActions);
               }

               break;

            case NEOConfigChangedEventArgs.eOperationType.MoveInsert:
               if (oldSlotIndex.HasValue && newSlotIndex.HasValue)
               {
                  this.UpdateExpansionSlotAfterMoveInsert(oldSlotIndex.Value, newSlotIndex.Value, slidingActions);
               }

               break;

            case NEOConfigChangedEventArgs.eOperationType.Insert:
               // A plain Insert has no module to create; it only renames the variables of modules
               // that shifted.
               this.SlidingVariables(slidingActions);
               break;
         }
      }

      private void UpdateExpansionSlotAfterDelete(int physicalSlotIndex, object moduleObject)
      {
         // Removing a power supply deletes no device. Instead, the variables of the modules to its
         // right are renamed to their new logical indices.
         if (moduleObject is PowerSupplyObjectExpansion)
         {
            this.SlideVariablesToRight(physicalSlotIndex);
            return;
         }

         ExpansionIODevice.RemoveComplexDevice(physicalSlotIndex);
      }

      private void SlideVariablesToRight(int physicalSlotIndex)
      {
         List<NEOConfigChangedEventArgs.SlidingAction> slidingActions = new List<NEOConfigChangedEventArgs.SlidingAction>();
         if (ExpansionConfig != null && ExpansionConfig.ExpansionIOConfigs != null)
         {
            // Walks from the last configured module backwards and stops at the first one at or
            // left of the removed slot. This relies on ExpansionIOConfigs being ordered by
            // ascending slot ID.
            for (int i = ExpansionConfig.ExpansionIOConfigs.Count - 1; i >= 0; i--)
            {
               // Slot IDs are 1-based and physical slot indices are 0-based. For example, slot ID
               // 3 gives physical index 2.
               int slotIndex = ExpansionConfig.ExpansionIOConfigs[i].GetSlotID() - 1;
               if (slotIndex <= physicalSlotIndex)
               {
                  break;
               }

               int logicalSlotIndex = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, slotIndex);
               // Modules with no logical index (reported as -1) get no sliding action.
               if (logicalSlotIndex != -1)
               {
                  // Example: with the removed power supply at physical 1 and a module at physical
                  // 3 whose logical index is now 2, the action pairs 1 with 2, so its variables
                  // move from index 1 to index 2.
                  slidingActions.Add(new NEOConfigChangedEventArgs.SlidingAction(logicalSlotIndex - 1, logicalSlotIndex));
               }
            }
         }

         this.SlidingVariables(slidingActions);
      }

      private void SlideVariablesToLeft(int physicalSlotIndex)
      {
         List<NEOConfigChangedEventArgs.SlidingAction> slidingActions = new List<NEOConfigChangedEventArgs.SlidingAction>();
         if (ExpansionConfig != null && ExpansionConfig.ExpansionIOConfigs != null)
         {
            // Unlike SlideVariablesToRight, this checks every module and skips rather than stops,
            // so list order does not matter here.
            foreach (IOObject configObj in ExpansionConfig.ExpansionIOConfigs)
            {
               int slotIndex = configObj.GetSlotID() - 1;
               if (slotIndex <= physicalSlotIndex)
               {
                  continue;
               }

               int logicalSlotIndex = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, slotIndex);
               if (logicalSlotIndex != -1)
               {
                  // This is the opposite of SlideVariablesToRight: each module to the right of the
                  // new power supply gets an action pairing logical plus one with its current
                  // logical index.
                  slidingActions.Add(new NEOConfigChangedEventArgs.SlidingAction(logicalSlotIndex + 1, logicalSlotIndex));
               }
            }
         }

         this.SlidingVariables(slidingActions);
      }

      private void UpdateExpansionSlotAfterAddNew(int physicalSlotIndex)
      {
         // The window is activated before the device is created.
         ActivateDeviceWindow();

         IExpansionIOModule expansionIOModule = this.GetExpansionIOModuleBySlotId((uint)(physicalSlotIndex + 1));
         // The device is created even when the new module is a power supply. The left slide below
         // is added only in that case.
         ExpansionIODevice.Create(expansionIOModule, physicalSlotIndex);

         // ProductType is narrowed to ushort before the power-supply test.
         if (expansionIOModule != null && ExpansionIOUtility.IsExpansionPowerSupply((ushort)expansionIOModule.ProductType))
         {
            this.SlideVariablesToLeft(physicalSlotIndex);
         }
      }

      private void UpdateExpansionSlotAfterMove(int physicalOldSlotIndex, int physicalNewSlotIndex)
      {
         IExpansionIOModule expansionIOModule = this.GetExpansionIOModuleBySlotId((uint)(physicalNewSlotIndex + 1));

         if (expansionIOModule != null)
         {
            // A normal module keeps its neighbours' numbering; only its own variables are renamed
            // between the logical indices of its old and new physical slots.
            if (!ExpansionIOUtility.IsExpansionPowerSupply((ushort)expansionIOModule.ProductType))
            {
               int oldSlot = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, physicalOldSlotIndex);
               int newSlot = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, physicalNewSlotIndex);
               ExpansionIODevice.RenameIOVariables(expansionIOModule, oldSlot, newSlot);
            }
            else
            {
               List<NEOConfigChangedEventArgs.SlidingAction> slidingActions = new List<NEOConfigChangedEventArgs.SlidingAction>();
               // A moved power supply changes the logical index only of modules strictly between
               // its old and new physical slots. Example: moving it from physical 1 to 4 produces
               // actions for modules at 2 and 3, each paired from logical minus one to logical.
               if (physicalOldSlotIndex <= physicalNewSlotIndex)
               {
                  for (int i = ExpansionConfig.ExpansionIOConfigs.Count - 1; i >= 0; i--)
                  {
                     int slotIndex = ExpansionConfig.ExpansionIOConfigs[i].GetSlotID() - 1;
                     if (slotIndex > physicalOldSlotIndex && slotIndex < physicalNewSlotIndex)
                     {
                        int logicalSlotIndex = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, slotIndex);
                        if (logicalSlotIndex != -1)
                        {
                           slidingActions.Add(new NEOConfigChangedEventArgs.SlidingAction(logicalSlotIndex - 1, logicalSlotIndex));
                        }
                     }
                  }
               }
               else
               {
                  // When the power supply moves left, the modules strictly between the new and old
                  // slot get actions paired from logical plus one to logical.
                  foreach (IOObject configObj in ExpansionConfig.ExpansionIOConfigs)
                  {
                     int slotIndex = configObj.GetSlotID() - 1;
                     if (slotIndex > physicalNewSlotIndex && slotIndex < physicalOldSlotIndex)
                     {
                        int logicalSlotIndex = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, slotIndex);
                        if (logicalSlotIndex != -1)
                        {
                           slidingActions.Add(new NEOConfigChangedEventArgs.SlidingAction(logicalSlotIndex + 1, logicalSlotIndex));
                        }
                     }
                  }
               }

               this.SlidingVariables(slidingActions);
            }
         }
      }

      private void UpdateExpansionSlotAfterInsertNew(int physicalSlotIndex, IList<NEOConfigChangedEventArgs.SlidingAction> slidingActions)
      {
         ActivateDeviceWindow();

         // A newly inserted power supply gets neither sliding nor device creation here.
         IExpansionIOModule expansionIOModule = this.GetExpansionIOModuleBySlotId((uint)(physicalSlotIndex + 1));

         if (expansionIOModule != null && !ExpansionIOUtility.IsExpansionPowerSupply((ushort)expansionIOModule.ProductType))
         {
            // The neighbours are renamed first, so the shifted modules' renames finish before the
            // new module's variables are created.
            this.SlidingVariables(slidingActions);
            ExpansionIODevice.Create(expansionIOModule, physicalSlotIndex);
         }
      }

      private void UpdateExpansionSlotAfterMoveInsert(int physicalOldSlotIndex, int physicalNewSlotIndex, IList<NEOConfigChangedEventArgs.SlidingAction> slidingActions)
      {
         // The parking index equals the current slot count, which lies past the 0-based indices of
         // the configured slots. The moved module's variables wait there while its neighbours
         // slide.
         int parkingSlot = ExpansionIOPresenter.Instance.NumSlotsProp.GetCurrValue();
         IExpansionIOModule expansionIOModule = this.GetExpansionIOModuleBySlotId((uint)(physicalNewSlotIndex + 1));
         int oldSlot = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, physicalOldSlotIndex);
         int newSlot = ExpansionIOUtility.GetExpansionIOLogicalSlotIndex(ExpansionConfig, physicalNewSlotIndex);
         if (expansionIOModule != null && !ExpansionIOUtility.IsExpansionPowerSupply((ushort)expansionIOModule.ProductType))
         {
            // When the old physical slot has no logical index, the old logical index is rebuilt
            // from the count of power supplies before it. Example: old physical 3 with one power
            // supply before it gives 2 when moving right, or 1 when moving left.
            if (oldSlot == -1)
            {
               int powerSupplyCountBeforeOldSlot = ExpansionIOUtility.GetPowerSupplyCountBeforeTargetSlotId(ExpansionConfig, physicalOldSlotIndex);
               if (physicalOldSlotIndex < physicalNewSlotIndex)
               {
                  oldSlot = physicalOldSlotIndex - powerSupplyCountBeforeOldSlot;
               }
               else
               {
                  oldSlot = (physicalOldSlotIndex - powerSupplyCountBeforeOldSlot) - 1;
               }
            }

            // The rename runs in three steps: park the moved module, slide its neighbours, then
            // rename it from the parking index to its new logical index. This way no two modules
            // are renamed onto the same index at once.
            this.RenameExpansionIOForMoveInsert(oldSlot, parkingSlot, expansionIOModule);
            this.SlidingVariables(slidingActions);
            this.RenameExpansionIOForMoveInsert(parkingSlot, newSlot, expansionIOModule);
         }
      }

      private void RenameExpansionIOForMoveInsert(int oldSlot, int newSlot, IExpansionIOModule module)
      {
         // While the rename runs, the auto-rename service's IsExpansionMoveInserting is true. It
         // is reset afterwards. If no service is available, the rename still happens.
         IAutoRenameService autoRenameService = Micro800Utility.GetAutoRenameService();
         if (autoRenameService != null)
         {
            autoRenameService.IsExpansionMoveInserting = true;
         }

         ExpansionIODevice.RenameIOVariables(module, oldSlot, newSlot);

         if (autoRenameService != null)
         {
            autoRenameService.IsExpansionMoveInserting = false;
         }
      }

      private void SlidingVariables(IList<NEOConfigChangedEventArgs.SlidingAction> slidingActions)
      {
         if (slidingActions != null)
         {
            foreach (NEOConfigChangedEventArgs.SlidingAction slidingAction in slidingActions)
            {
               // Each action's NewSlot is a logical index. It is mapped back to a physical slot,
               // and then to a 1-based slot ID, to find the module whose variables are renamed
               // from OldSlot to NewSlot.
               int physicalSlotIndex = ExpansionIOUtility.GetExpansionIOPhysicalSlotIndex(ExpansionConfig, slidingAction.NewSlot);
               IExpansionIOModule expansionIOModule = this.GetExpansionIOModuleBySlotId((uint)(physicalSlotIndex + 1));
               // Power supplies in the action list are skipped, so only I/O modules are renamed. A
               // null list does nothing.
               if (expansionIOModule != null && !ExpansionIOUtility.IsExpansionPowerSupply((ushort)expansionIOModule.ProductType))
               {
                  ExpansionIODevice.RenameIOVariables(expansionIOModule, slidingAction.OldSlot, slidingAction.NewSlot);
               }
            }
         }
      }

      private IExpansionIOModule GetExpansionIOModuleBySlotId(uint slot)
      {
         ExpansionIOConfig expansionIOConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
         // Returns a new ExpansionIOModule filled from the configured module's configuration
         // element and data bytes, not the configuration object itself.
         ExpansionIOModule expansionIOModule = new ExpansionIOModule();

         IOObjectExpansion module = expansionIOConfig.FindModule(slot) as IOObjectExpansion;
         if (module == null)
         {
            // Throws when the slot ID holds no IOObjectExpansion, so callers never receive null
            // from this method.
            throw new ArgumentNullException();
         }

         bool isOptionalModule = module.ConfigElement.IsOptionalModule;
         int vendorID = module.ConfigElement.VendorID;
         int productType = module.ConfigElement.ProductType;
         int productCode = module.ConfigElement.ProductCode;
         int seriesRev = module.ConfigElement.SeriesRev;
         int numberOfInputChannels = module.ConfigElement.NumberOfInputChannels;
         int numberOfOutputChannels = module.ConfigElement.NumberOfOutputChannels;
         int sizeOfIOData = module.ConfigElement.SizeOfIOData;
         byte[] data = module.DataElement.Data;

         expansionIOModule.Init(isOptionalModule, vendorID, productType, productCode, seriesRev, numberOfInputChannels, numberOfOutputChannels, sizeOfIOData, data);

         return expansionIOModule;
      }

      private void HandleCipObjectsRefreshing(object sender, EventArgs e)
      {
         // Runs before a configuration reload: it detaches both configuration-changed handlers so
         // nothing fires while the objects are being replaced.
         ExpansionIOConfig expansionIOConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
         if (expansionIOConfig != null)
         {
            expansionIOConfig.ConfigurationChanged -= this.ExpansionIOConfig_ConfigurationChanged;
         }

         UniversalPortConfig upConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
         if (upConfig != null)
         {
            upConfig.ConfigurationChanged -= this.UniversalPortConfig_ConfigurationChanged;
         }
      }

      private void HandleCipObjectsRefreshed(object sender, EventArgs e)
      {
         ExpansionIOConfig expansionIOConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
         // Reattaches a handler only when its presenter is available, which OnShow sets only while
         // the window is shown. A hidden window therefore stays detached after a refresh.
         if (expansionIOConfig != null && ExpansionIOPresenter.Instance.IsAvailable)
         {
            expansionIOConfig.ConfigurationChanged -= this.ExpansionIOConfig_ConfigurationChanged;
            expansionIOConfig.ConfigurationChanged += this.ExpansionIOConfig_ConfigurationChanged;
         }

         UniversalPortConfig upConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
         if (upConfig != null && UPConfigPresenter.Instance.IsAvailable)
         {
            upConfig.ConfigurationChanged -= this.UniversalPortConfig_ConfigurationChanged;
            upConfig.ConfigurationChanged += this.UniversalPortConfig_ConfigurationChanged;
         }
      }

      private void SetUserContext()
      {
         string topic = HelpTopicProvider.Instance.GetTopic("Micro800DeviceDetails");

         object contextObject;
         // Adds the F1 keyword for the device details topic to the frame's own user context.
         ErrorHandler.ThrowOnFailure(((IVsWindowFrame)this.Frame).GetProperty((int)__VSFPROPID.VSFPROPID_UserContext, out contextObject));
         IVsUserContext windowContext = (IVsUserContext)contextObject;
         ErrorHandler.ThrowOnFailure(windowContext.AddAttribute(VSUSERCONTEXTATTRIBUTEUSAGE.VSUC_Usage_LookupF1, "keyword", topic));

         IVsMonitorUserContext monitorUserContext = (IVsMonitorUserContext)this.GetService(typeof(SVsMonitorUserContext));
         IVsUserContext ctx;
         ErrorHandler.ThrowOnFailure(monitorUserContext.CreateEmptyContext(out ctx));

         uint ctxID;
         // The empty subcontext is added under the window context with priority 1000 and kept in
         // selectionContext, so keywords for the current selection can be changed later without
         // touching the window's own keyword.
         ErrorHandler.ThrowOnFailure(windowContext.AddSubcontext(ctx, 1000, out ctxID));

         this.selectionContext = ctx;

         // The help provider calls SetHelpContext and DisplayHelp through these callbacks. They
         // are not removed anywhere in this class.
         CCWHelpContextProvider.Instance.SetHelpContextCallBack += this.SetHelpContext;
         CCWHelpContextProvider.Instance.DisplayHelpCallBack += this.DisplayHelp;
      }

      private void SetHelpContext(string keyword)
      {
         if (this.selectionContext != null)
         {
            // Clears every attribute first. A null or empty keyword leaves the subcontext empty
            // and does not mark it dirty.
            this.selectionContext.RemoveAttribute(null, null);
            if (!String.IsNullOrEmpty(keyword))
            {
               ErrorHandler.ThrowOnFailure(this.selectionContext.AddAttribute(VSUSERCONTEXTATTRIBUTEUSAGE.VSUC_Usage_LookupF1, "keyword", keyword));
               // Marking the context dirty tells the shell to pick up the new keyword.
               this.selectionContext.SetDirty(1);
            }
         }
      }

      private void DisplayHelp(string keyword)
      {
         FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.DisplayF1HelpTopic(keyword);
      }

      private void TrackSelection(object propertyObject)
      {
         // Offers a single object as both the selected and the selectable item and pushes it to
         // the shell's selection tracker. The Properties window then shows that object.
         SelectionContainer container = new SelectionContainer();
         ArrayList itemsList = new ArrayList();

         itemsList.Add(propertyObject);

         ITrackSelection ts = this.GetService(typeof(ITrackSelection)) as ITrackSelection;
         if (ts != null)
         {
            container.SelectedObjects = itemsList;
            container.SelectableObjects = itemsList;
            ts.OnSelectChange(container);
         }
      }

      /// <summary>
      /// Get the Device Window selected
      /// </summary>
      public void deviceView_GotFocus(object sender, RoutedEventArgs e)
      {
         // Activate this device window
         IVsWindowFrame windowFrame = (IVsWindowFrame)this.Frame;

         // Showing the frame when the hosted view takes focus activates this tool window.
         if (windowFrame != null)
         {
            windowFrame.Show();
         }
      }

      /// <summary>
      /// Unsubscribe events
      /// </summary>
      public void UnsubscribeEvents()
      {
         // Detaches only the view's GotFocus handler, which the constructor attached.
         if (deviceView != null)
         {
            deviceView.GotFocus -= this.deviceView_GotFocus;
         }
      }

      /// <summary>
      /// provides data to device window
      /// </summary>
      /// <param name="deviceNode">Device node</param>
      public void SetDeviceData(OptimusControllerNode deviceNode)
      {
         Logger.InfoFormat("SetServiceData");
         // caption is device node name
         base.Caption = deviceNode.Caption;
         SelectAndTrack();
      }

      /// <summary>
      /// Gets the current feature page control
      /// </summary>
      /// <returns>current feature page control</returns>
      public System.Windows.Forms.Control GetCurrentFeaturePageControl()
      {
         // Forwards to the hosted view, which owns the feature pages.
         return deviceView.GetCurrentFeaturePageControl();
      }

      /// <summary>
      /// Catching the information from the Presenter that the controller name 
      /// has been modified and update the Device window toolbar with this information.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void Presenter_ValueChanged(object sender, SELDALOR.UI.Framework.ValueChangedEventArgs e)
      {
         // Ignores changes that this window started. Only a change to the controller's
         // user-defined name property updates the caption.
         if (e.Initiator != this)
         {
            if (e.NewValue.PropDesc == ControllerPresenter.Instance.UserDefinedNameProp)
            {
               base.Caption = e.NewValue.Value.ToString();
            }
         }
      }

      /// <summary>
      /// On device window close
      /// </summary>
      /// <returns></returns>
      public int OnClose(ref uint pgrfSaveOptions)
      {
         // Moves focus from the connect button before the frame closes. Returning S_OK lets the
         // close go ahead.
         ChangeConnectBtnFocus();
         return VSConstants.S_OK;
      }

      /// <summary>
      /// Change connect button focus
      /// </summary>
      private void ChangeConnectBtnFocus()
      {
         deviceView.ChangeConnectBtnFocus();
      }

      /// <summary>
      /// On dockable move
      /// </summary>
      /// <param name="fDockable">dokable</param>
      /// <param name="x">param</param>
      /// <param name="y">param</param>
      /// <param name="w">param</param>
      /// <param name="h">param</param>
      public int OnDockableChange(int fDockable, int x, int y, int w, int h)
      {
         // No docking work is needed; S_OK acknowledges the notification.
         return VSConstants.S_OK;
      }

      /// <summary>
      /// On device window move
      /// </summary>
      /// <param name="x">param</param>
      /// <param name="y">param</param>
      /// <param name="w">param</param>
      /// <param name="h">param</param>
      public int OnMove(int x, int y, int w, int h)
      {
         // Moves need no handling; S_OK is returned.
         return VSConstants.S_OK;
      }

      /// <summary>
      /// Device window gets shown
      /// </summary>
      /// <param name="fShow">param</param>
      public int OnShow(int fShow)
      {
         // When the helper reports the device as uninitialized and cleans the window, the method
         // returns 1 at once and skips all the show and hide handling below.
         if (Utility.CleanToolWindowForUninitializedDevice<DeviceWindow>(fShow))
         {
            return 1;
         }

         const int ShownFormerlyHiddenWindow = (int)__FRAMESHOW.FRAMESHOW_WinShown;
         const int HiddenWindow = (int)__FRAMESHOW.FRAMESHOW_WinHidden;
         const int WindowClosed = (int)__FRAMESHOW.FRAMESHOW_WinClosed;
         if (fShow == ShownFormerlyHiddenWindow)
         {            
            // On becoming visible, the window pushes its selection again, updates the gradient
            // colours and reattaches the configuration handlers that hiding detached.
            SelectAndTrack();
            CCWGradient.Update(this.GetService(typeof(SVsUIShell)) as IVsUIShell2); 
            UniversalPortConfig upConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
            if (upConfig != null)
            {
               upConfig.ConfigurationChanged -= this.UniversalPortConfig_ConfigurationChanged;
               upConfig.ConfigurationChanged += this.UniversalPortConfig_ConfigurationChanged;
               // Setting IsAvailable to true is what lets HandleCipObjectsRefreshed reattach this
               // handler after a later refresh.
               UPConfigPresenter.Instance.IsAvailable = true;
            }

            ExpansionIOConfig expansionIOConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
            if (expansionIOConfig != null)
            {
               expansionIOConfig.ConfigurationChanged -= this.ExpansionIOConfig_ConfigurationChanged;
               expansionIOConfig.ConfigurationChanged += this.ExpansionIOConfig_ConfigurationChanged;
               ExpansionIOPresenter.Instance.IsAvailable = true;
            }

            // The configuration node comes from the bridge manager. Its property object is pushed
            // to selection tracking only when the node has a document.
            AcfTreeNode deviceNode = CCWSingleton.Instance.GetCCWBridgeManager().GetValue(CCWBridgeManagerConstants.ConfigNode) as AcfTreeNode;
            if (deviceNode != null && deviceNode.Document != null)
            {
                TrackSelection(deviceNode.GetPropertyObject());
            }

            deviceView.UpdateShowDeviceGraphics();
            // Removing before adding keeps a single controller-name subscription across repeated
            // shows.
            ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
            ControllerPresenter.Instance.ValueChanged += Presenter_ValueChanged;
         }
         else if (fShow == WindowClosed)
         {            
            // On close, only the controller-name subscription is dropped. The configuration
            // handlers are left as the last show or hide set them.
            ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
         }
         else if (fShow == HiddenWindow)
         {
            UniversalPortConfig upConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<UniversalPortConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_UPConfig);
            if (upConfig != null)
            {
               upConfig.ConfigurationChanged -= this.UniversalPortConfig_ConfigurationChanged;
               // Marking the presenter unavailable stops HandleCipObjectsRefreshed from
               // reattaching while the window is hidden.
               UPConfigPresenter.Instance.IsAvailable = false;
            }

            ExpansionIOConfig expansionIOConfig = CCWSingleton.Instance.GetDeviceInfo().FindObject<ExpansionIOConfig>(configObj => configObj.GetGuid() == SuperTDBConstants.GUID_ExpansionIOConfig);
            if (expansionIOConfig != null)
            {
               expansionIOConfig.ConfigurationChanged -= this.ExpansionIOConfig_ConfigurationChanged;
               ExpansionIOPresenter.Instance.IsAvailable = false;
            }
         }

         return VSConstants.S_OK;
      }

      /// <summary>
      /// On device window size
      /// </summary>
      /// <param name="x">param</param>
      /// <param name="y">param</param>
      /// <param name="w">param</param>
      /// <param name="h">param</param>
      public int OnSize(int x, int y, int w, int h)
      {
         // Resizes need no handling; S_OK is returned.
         return VSConstants.S_OK;
      }
   }
}
