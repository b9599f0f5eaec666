/*
 * Backs the controller's configuration node in a project tree. It shows a display name that is
 * kept in step with the controller presenter's user-defined name property and with the device
 * info's identity data, picks an online or offline icon, and handles rename, copy, paste and
 * delete. PostInit is the setup step: it resolves the import/export service, attaches handlers to
 * the configuration, the resource and POU lists, the document, device info, presenter and
 * connected controller, registers the node with the bridge manager and applies any pending import
 * file. DeviceInfo_UnInitialized detaches those handlers again. Changes reach listeners through
 * PropertyChanged with the string names "State", "Name", "Interrupt" and "RMD_Mode_Changed".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.ComponentModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using ISaGRAF.Acf;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131.Authoring;
using ISaGRAF.Acf.Fmi.Authoring;
using ISaGRAF.GenericComponents.Authoring.TypeSystem.Iec61131.Variables;
using SELDALOR.OrganizerPackage;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using Micro800DeviceDetailsDataModel = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using ISaGRAF.Acf.ProjectType;
using ISaGRAF.Acf.ProjectType.TreeNodes;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Editing;
using ISaGRAF.Acf.Aam.Control.TreePart;
using ISaGRAF.CCW.ClientBase;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.Workbench.Aam.Core.Authoring;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using Micro800DeviceDetailsMetadata = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using ISaGRAF.Acf.Control.Iec61131;
using EnvDTE;
using EnvDTE80;
using System.Windows.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using SELDALOR.RunModeDownload;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using INodeStatusQuerier = SELDALOR.OrganizerPackage.INodeStatusQuerier;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// Tree node for one controller configuration. Through INodeStatusQuerier it reports whether
    /// the node may be renamed or deleted, and both answers come from the same busy checks.
    /// </summary>
    public class OptimusControllerNode : NodeConfig, INotifyPropertyChanged, INodeStatusQuerier
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Upper bound on a renamed label. SetEditLabel cuts longer input to this many characters,
        /// so a 40-character label keeps only its first 32.
        /// </summary>
        private const int MaxConfigNodeLabelSize = 32;
        /// <summary>
        /// Online or offline status that ImageIndex reads. PostInit sets it from the connected
        /// controller, and ConnectedController_IsOnlineChanged updates it after that.
        /// </summary>
        private NodeState state;
        /// <summary>
        /// Cached display name. While it is null or empty, the DeviceNodeName getter reloads it
        /// from the presenter or from the configuration name.
        /// </summary>
        private string deviceNodeName;
        /// <summary>
        /// Raises PropertyChanged on the caller's thread and does nothing when no listener is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        /// <summary>
        /// Resolved through GetService on the first PostInit call. If the service cannot be found,
        /// import status is not tracked here.
        /// </summary>
        private IWbImportExportNotificationService iWbImportExportNotificationService;
        /// <summary>
        /// Static, so it is shared by every instance. The first PostInit to run calls
        /// BridgedObjectsProvider.Create, and later calls skip it.
        /// </summary>
        private static bool isBridgeInitialized = false;
        /// <summary>
        /// Tracks the import lifecycle. Importing sets IsImporting, which makes Pous_ListChanged
        /// skip bridge updates for POUs added by the import. Imported clears the flag and, if an
        /// import was running, raises "Interrupt" so listeners re-read. Any other status is
        /// ignored.
        /// </summary>
        private void ImportExportStatusChanged(AcfImportExportStatus newStatus)
        {
            switch (newStatus)
            {
                case AcfImportExportStatus.Imported:
                    if (IsImporting)
                    {
                        OnPropertyChanged(new PropertyChangedEventArgs("Interrupt"));
                    }
                    IsImporting = false;
                    break;
                case AcfImportExportStatus.Importing:
                    IsImporting = true;
                    break;
            }
        }

        /// <summary>
        /// The node starts out not importing. All event wiring waits for PostInit.
        /// </summary>
        public OptimusControllerNode()
        {
            IsImporting = false;
        }

        /// <summary>
        /// Is null when the selected configuration is not an Isa5Configuration. It is the export
        /// root in CopyInvoke, the owner in PasteInvoke and the source of the bridged configuration
        /// name.
        /// </summary>
        private Isa5Configuration Config
        {
            get { return Selection.Configuration as Isa5Configuration; }
        }

        /// <summary>
        /// Virtual so a derived node can supply another style provider. ImageIndex throws when this
        /// returns null.
        /// </summary>
        protected virtual IControllerNodeStyleProvider GetNodeStyleProvider()
        {
            return NodeStyleProviders.ControllerNodeStyleProviderInstance;
        }

        /// <summary>
        /// The setter raises "State" on every assignment, including one that keeps the same value.
        /// </summary>
        [ReadOnly(true)]
        private NodeState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                OnPropertyChanged(new PropertyChangedEventArgs("State"));
            }
        }


        /// <summary>
        /// On the first read with nothing cached, the getter takes the presenter's user-defined
        /// name. If that is empty, it falls back to the configuration name, writes it back to the
        /// presenter with this node as initiator and raises "Name". For example, an empty presenter
        /// value and a configuration named "Config1" make the node show "Config1" and also store it
        /// in the presenter.
        /// </summary>
        private string DeviceNodeName
        {
            get
            {
                if (string.IsNullOrEmpty(deviceNodeName))
                {
                    if (
                        string.IsNullOrEmpty(
                            ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue()))
                    {
                        deviceNodeName = Selection.Configuration.Name;
                        ControllerPresenter.Instance.ChangeValue(
                            new UI.Framework.IdentifiedValue(ControllerPresenter.Instance.UserDefinedNameProp,
                                deviceNodeName),
                            this);
                        OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                    }

                    else
                    {
                        deviceNodeName =
                            ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue();
                    }
                }
                return deviceNodeName;
            }
            set
            {
                // Assigning the name the node already holds is a no-op, so the presenter is not
                // written and "Name" is not raised again.
                if (deviceNodeName != null && deviceNodeName.Equals(value))
                    return;
                deviceNodeName = value;
                ControllerPresenter.Instance.ChangeValue(
                    new UI.Framework.IdentifiedValue(ControllerPresenter.Instance.UserDefinedNameProp, deviceNodeName),
                    this);
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// Set by the constructor and ImportExportStatusChanged, and read by Pous_ListChanged.
        /// </summary>
        public bool IsImporting { get; set; }
#region Event Handlers

        /// <summary>
        /// Accepts only OnlineChange arguments and throws for anything else. The State setter then
        /// raises "State", so the node's icon can be re-read through ImageIndex.
        /// </summary>
        private void ConnectedController_IsOnlineChanged(object sender, EventArgs e)
        {
            SELDALOR.Micro800Controller.OnlineChange onlineEvent = e as SELDALOR.Micro800Controller.OnlineChange;
            if (onlineEvent == null)
            {
                throw new ArgumentNullException();
            }
            State = (onlineEvent.IsOnline ? NodeState.Online : NodeState.Offline);
        }

        /// <summary>
        /// Forwards a run-mode-download mode change as a property notification and changes no
        /// state. PostInit subscribes it through RmdFacade.
        /// </summary>
        private void OnRmdModeChanged(object sender, RmdModeChangedEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("RMD_Mode_Changed"));
        }

        /// <summary>
        /// Copies the device info's working-configuration dirty flag onto the document's IsDirty.
        /// Before that, a dirty configuration cleans the project, but only when no upload is
        /// running and the controller is offline. Throws when the device info or the document
        /// cannot be obtained.
        /// </summary>
        private void DeviceInfo_IsConfigDirtyChanged(object sender, EventArgs e)
        {
            if (Selection == null)
            {
                // to prevent event handling after Uninitialize
                return;
            }

            IDeviceInfo configInfo = CCWSingleton.Instance.GetDeviceInfo();
            if (configInfo == null)
                throw new ApplicationException("Can't get instance of DeviceInfo");

            if (!SELDALOR.Micro800Controller.ConnectedController.Instance.Uploading &&
                configInfo.IsWorkingConfigDirty && !SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnline)
            {
                SELDALOR.CCWShellUtilities.Micro800Utility.CleanMicro800Project(true);
            }
            IAcfDocument acfDocument = Selection.Library as IAcfDocument;
            if (acfDocument == null)
                throw new ApplicationException("Failed to cast OptimusControllerNode.Selection.Libary to IAcfDocument");

            acfDocument.IsDirty = configInfo.IsWorkingConfigDirty;
        }

        private void DeviceInfo_ConfigurationRefreshed(object sender, EventArgs e)
        {
            if (Selection == null)
            {
                // to prevent event handling after Uninitialize
                return;
            }

            // Returns without changes while the configuration or its document does not exist yet.
            if (Selection.Configuration == null || Selection.Configuration.Document == null)
            {
                return;
            }

            Micro800DeviceDetailsDataModel.IdentityObject  identityObj = Micro800DeviceDetailsDataModel.DeviceInfo.Instance.FindObject<ICIPConfigObject>(Micro800DeviceDetailsMetadata.SuperTDBConstants.GUID_Identify) as Micro800DeviceDetailsDataModel.IdentityObject;

            // A non-blank assigned name in the identity object becomes the node name and is pushed
            // to the presenter.
            if ((identityObj != null) && (!String.IsNullOrWhiteSpace(identityObj.Assigned_Name)))
            {
                DeviceNodeName = identityObj.Assigned_Name;
            }
            // Runs only right after a firmware flash, when the configuration name differs from the
            // product family name. The current configuration name is kept as the user-defined
            // name, and the configuration itself is renamed to the family name. For example, a
            // configuration "Line1" in family "F" leaves the node showing "Line1" while the
            // configuration becomes "F". When both steps apply, this name overrides the identity
            // name set above.
            if (Selection.Configuration.Name != CCWSingleton.Instance.GetDeviceInfo().Controller.ProductFamilyName &&
                CCWSingleton.Instance.GetDeviceInfo().CurrentDeviceInfoState == DeviceInfoState.FirmwareFlashCompleted)
            {
                DeviceNodeName = Selection.Configuration.Name;
                CCWSingleton.Instance.GetDeviceInfo().UserDefinedConfigName = DeviceNodeName;
                Selection.Configuration.Name = CCWSingleton.Instance.GetDeviceInfo().Controller.ProductFamilyName;
                CCWSingleton.Instance.GetDeviceInfo().Controller.UserName = Selection.Configuration.Name;
                IAcfDocument acfDocument = Selection.Library as IAcfDocument;
                if (acfDocument == null)
                    throw new ArgumentNullException();

                // The rename changes the project, so the document is marked dirty to be saved.
                acfDocument.IsDirty = true;
            }
        }

        /// <summary>
        /// Counterpart of PostInit that removes the handlers it added. The configuration, resource,
        /// POU, document and import handlers are removed only while Selection is set. The device
        /// info, presenter and controller handlers are removed in every case. The first resource's
        /// POU handler is removed only when the resource list is not empty.
        /// </summary>
        private void DeviceInfo_UnInitialized(object sender, EventArgs e)
        {
            if (Selection != null)
            {
                if (Selection.Configuration != null)
                {
                    Selection.Configuration.PropertyChanged -=
                        new PropertyChangedEventHandler(Configuration_PropertyChanged);
                }
                IAcfResourceCollectionProvider resourceProvider = Selection.Element as IAcfResourceCollectionProvider;
                if (resourceProvider == null)
                {
                    throw new ArgumentNullException();
                }
                if (resourceProvider.Resources != null && resourceProvider.Resources.Count > 0)
                {
                    IAcfPouCollectionProvider pouProvider = resourceProvider.Resources[0] as IAcfPouCollectionProvider;
                    if (pouProvider == null)
                    {
                        throw new ArgumentNullException();
                    }
                    pouProvider.Pous.ListChanged -= new ListChangedEventHandler(Pous_ListChanged);
                }
                if (resourceProvider.Resources == null)
                {
                    throw new ArgumentNullException();
                }
                resourceProvider.Resources.ListChanged -= new ListChangedEventHandler(Resources_ListChanged);
                IAcfDocument acfDocument = Selection.Library as IAcfDocument;
                if (acfDocument != null)
                {
                    acfDocument.DocumentSaved -=
                        new EventHandler<AcfDocumentSavedEventArgs>(HandleDocumentSaved);
                }
                if (iWbImportExportNotificationService != null)
                {
                    iWbImportExportNotificationService.StatusUpdated -= ImportExportStatusChanged;
                }
            }
            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed -= new EventHandler(DeviceInfo_ConfigurationRefreshed);
            CCWSingleton.Instance.GetDeviceInfo().IsWorkingConfigDirtyChanged -= new EventHandler(DeviceInfo_IsConfigDirtyChanged);
            CCWSingleton.Instance.GetDeviceInfo().ModuleAutoDiscovered -= new EventHandler(DeviceInfo_ModuleAutoDiscovered);
            CCWSingleton.Instance.GetDeviceInfo().UnInitialized -= new EventHandler(DeviceInfo_UnInitialized);
            ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
            ControllerPresenter.Instance.InterrputChanged -= Presenter_InterruptChanged;
            SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnlineChanged -= new EventHandler(ConnectedController_IsOnlineChanged);
        }

        /// <summary>
        /// When a module is auto-discovered and the working configuration is dirty, the project is
        /// cleaned. Unlike DeviceInfo_IsConfigDirtyChanged, this does not check for an upload or
        /// for the controller being online.
        /// </summary>
        private void DeviceInfo_ModuleAutoDiscovered(object sender, EventArgs eventArgs)
        {
            IDeviceInfo configInfo = CCWSingleton.Instance.GetDeviceInfo();
            if (configInfo == null)
                throw new ApplicationException("Can't get instance of DeviceInfo");

            if (configInfo.IsWorkingConfigDirty)
            {
                SELDALOR.CCWShellUtilities.Micro800Utility.CleanMicro800Project(true);
            }
        }

        /// <summary>
        /// Applies user-defined name changes made by others. Changes whose initiator is this node
        /// are skipped, because the DeviceNodeName setter writes to the presenter and would
        /// otherwise feed back into itself.
        /// </summary>
        private void Presenter_ValueChanged(object sender, UI.Framework.ValueChangedEventArgs e)
        {
            if (e.Initiator != this && 
                e.NewValue.PropDesc == ControllerPresenter.Instance.UserDefinedNameProp)
            {
                DeviceNodeName = e.NewValue.Value.ToString();
            }
        }

        /// <summary>
        /// Relays the presenter's interrupt signal as an "Interrupt" property change.
        /// </summary>
        private void Presenter_InterruptChanged(object sender,EventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Interrupt"));
        }

        /// <summary>
        /// On save, the device info is written out and the saving document is marked clean. The
        /// cast throws if the sender is not an IAcfDocument, so the null check only covers a null
        /// sender.
        /// </summary>
        private void HandleDocumentSaved(object sender, AcfDocumentSavedEventArgs e)
        {
            CCWSingleton.Instance.GetDeviceInfo().Write();
            IAcfDocument acfDocument = (IAcfDocument)sender;
            if (acfDocument != null)
            {
                acfDocument.IsDirty = false;
            }
        }

        /// <summary>
        /// Only POU additions and deletions trigger a bridge update of the POU list, and only when
        /// no upload or import is running. Other change types are ignored.
        /// </summary>
        private void Pous_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (!Utility.IsUploading() && !IsImporting && (e.ListChangedType == ListChangedType.ItemAdded ||
                (e.ListChangedType == ListChangedType.ItemDeleted)))
            {
                CCWSingleton.Instance.GetCCWBridgeManager().Update(CCWBridgeManagerConstants.Pous);
            }
        }

        /// <summary>
        /// Keeps the child resource nodes matched to the configuration's resource list, and ignores
        /// events from lists that belong to another element. An addition creates a node for the
        /// resource at e.NewIndex. A deletion compares every resource child against the current
        /// list and removes the ones that are no longer in it.
        /// </summary>
        private void Resources_ListChanged(object sender, ListChangedEventArgs e)
        {
            IAcfCollection oCollection = sender as IAcfCollection;
            if (!(sender is IAcfCollection))
            {
                throw new ArgumentNullException();
            }

            if (!ReferenceEquals(oCollection.Aggregator, Selection.Element))
                return;

            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                IAcfResourceCollectionProvider provider = Selection.Element as IAcfResourceCollectionProvider;
                if (provider == null)
                {
                    throw new ArgumentNullException();
                }
                IAcfResource resource = provider.Resources.BindingList[e.NewIndex] as IAcfResource;
                this.GetFactory(NodeTypes.Resource).AddChildNode(resource as IAcfElement, null);
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                IAcfResourceCollectionProvider provider = Selection.Element as IAcfResourceCollectionProvider;
                List<IAcfTreeNode> deletedNodes = new List<IAcfTreeNode>();
                foreach (IAcfTreeNode childNode in Nodes)
                {
                    if (childNode.Selection.Element is IAcfResource)
                    {
                        bool isFound = false;
                        if (provider == null)
                        {
                            throw new ArgumentNullException();
                        }
                        foreach (IAcfResource resource in provider.Resources)
                        {
                            if (ReferenceEquals(childNode.Selection.Element, resource))
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (isFound == false)
                        {
                            deletedNodes.Add(childNode);
                        }
                    }
                }
                // Removal happens in a second loop so that Nodes is not changed while the first
                // loop enumerates it. The children are then refreshed once.
                foreach (IAcfTreeNode childNode in deletedNodes)
                {
                    this.RemoveChild(childNode);
                }
                this.RefreshChildren();
            }
        }

        /// <summary>
        /// Reacts only to Name changes on this node's own configuration. It refreshes the parent's
        /// children and raises "Name", while Caption itself still comes from DeviceNodeName.
        /// </summary>
        private void Configuration_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (!ReferenceEquals(sender, Selection.Configuration))
                return;

            if (e.PropertyName == "Name")
            {
                this.RefreshParentChildren(true);
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
#endregion Event Handlers

        /// <summary>
        /// Each subscription here removes the same handler before adding it, so repeated PostInit
        /// calls leave one subscription of each rather than duplicates. Only the first resource's
        /// POU list is watched, and the method throws when that resource is not a POU provider or
        /// when the document is missing.
        /// </summary>
        public override void PostInit()
        {
            if (iWbImportExportNotificationService == null)
            {
                iWbImportExportNotificationService = GetService(typeof(IWbImportExportNotificationService)) as IWbImportExportNotificationService;
            }
            if (iWbImportExportNotificationService != null)
            {
                iWbImportExportNotificationService.StatusUpdated -= ImportExportStatusChanged;
                iWbImportExportNotificationService.StatusUpdated += ImportExportStatusChanged;
            }

            Selection.Configuration.PropertyChanged -= new PropertyChangedEventHandler(Configuration_PropertyChanged);
            Selection.Configuration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
            IAcfResourceCollectionProvider resourceProvider = Selection.Element as IAcfResourceCollectionProvider;
            if (resourceProvider != null)
            {
                if (resourceProvider.Resources != null)
                {
                    IAcfPouCollectionProvider pouProvider = resourceProvider.Resources[0] as IAcfPouCollectionProvider;
                    if (pouProvider == null)
                    {
                        throw new ArgumentNullException();
                    }
                    pouProvider.Pous.ListChanged -= new ListChangedEventHandler(Pous_ListChanged);
                    pouProvider.Pous.ListChanged += new ListChangedEventHandler(Pous_ListChanged);
                }

                if (resourceProvider.Resources == null)
                {
                    throw new ArgumentNullException();
                }
                resourceProvider.Resources.ListChanged -= new ListChangedEventHandler(Resources_ListChanged);
                resourceProvider.Resources.ListChanged += new ListChangedEventHandler(Resources_ListChanged);
            }
            IAcfDocument acfDocument = Selection.Library as IAcfDocument;
            if (acfDocument == null)
            {
                throw new ArgumentNullException();
            }
            acfDocument.DocumentSaved -= this.HandleDocumentSaved;
            acfDocument.DocumentSaved += this.HandleDocumentSaved;

            if (!isBridgeInitialized)
            {
                BridgedObjectsProvider.Create();
                isBridgeInitialized = true;
            }

            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed -= DeviceInfo_ConfigurationRefreshed;
            CCWSingleton.Instance.GetDeviceInfo().IsWorkingConfigDirtyChanged -= new EventHandler(DeviceInfo_IsConfigDirtyChanged);
            CCWSingleton.Instance.GetDeviceInfo().IsWorkingConfigDirtyChanged += new EventHandler(DeviceInfo_IsConfigDirtyChanged);
            CCWSingleton.Instance.GetDeviceInfo().ModuleAutoDiscovered -= DeviceInfo_ModuleAutoDiscovered;
            CCWSingleton.Instance.GetDeviceInfo().ModuleAutoDiscovered += new EventHandler(DeviceInfo_ModuleAutoDiscovered);
            CCWSingleton.Instance.GetDeviceInfo().ConfigurationRefreshed += DeviceInfo_ConfigurationRefreshed;
            CCWSingleton.Instance.GetDeviceInfo().UnInitialized -= new EventHandler(DeviceInfo_UnInitialized);
            CCWSingleton.Instance.GetDeviceInfo().UnInitialized += new EventHandler(DeviceInfo_UnInitialized);

            var bridgeManager = CCWSingleton.Instance.GetCCWBridgeManagerServer();
            // Bridged values are supplied through delegates, so readers get this node and the
            // configuration's current name each time they read, not values captured at setup.
            bridgeManager.AddBridgedObject(CCWBridgeManagerConstants.ConfigNode, new BridgedObjectViaDelegate(() => this));
            bridgeManager.AddBridgedObject(CCWBridgeManagerConstants.ConfigNodeName, new BridgedObjectViaDelegate(() => ((IAcfNamedPart)Config).Name));

            // The initial state is read directly from the controller. The handler subscribed next
            // keeps it current afterwards.
            State = (SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnline ? NodeState.Online : NodeState.Offline);
            SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnlineChanged -= new EventHandler(ConnectedController_IsOnlineChanged);
            SELDALOR.Micro800Controller.ConnectedController.Instance.IsOnlineChanged += new EventHandler(ConnectedController_IsOnlineChanged);
            String importFile = CcwVsxPackage.Instance.ImportFile;
            // A pending import file is applied to the device info and then deleted, and the
            // package field is cleared, also when the import throws, so a later PostInit never
            // applies the same import again.
            if (!String.IsNullOrEmpty(importFile))
            {
                try
                {
                    CCWSingleton.Instance.GetDeviceInfo().AfterImport(importFile);
                }
                finally
                {
                    File.Delete(importFile);
                    CcwVsxPackage.Instance.ImportFile = null;
                }
            }

            // Presenter handlers are attached after any import has been applied.
            ControllerPresenter.Instance.ValueChanged -= Presenter_ValueChanged;
            ControllerPresenter.Instance.ValueChanged += Presenter_ValueChanged;
            ControllerPresenter.Instance.InterrputChanged -= Presenter_InterruptChanged;
            ControllerPresenter.Instance.InterrputChanged += Presenter_InterruptChanged;
            CCWShellUtilities.Micro800Utility.SelectMicro800DeviceInTreeview();
            RmdFacade.Subscribe<RmdModeChangedEventArgs>(RmdEventTypes.ModeChanged, OnRmdModeChanged);
        }

        /// <summary>
        /// Caption and the edit label both read DeviceNodeName, so the first read may load the name
        /// and write it to the presenter.
        /// </summary>
        public override string Caption
        {
            get
            {
                    return DeviceNodeName;
            }
        }

        public override string GetEditLabel()
        {
            return DeviceNodeName;
        }

        /// <summary>
        /// Trims the input, cuts it to MaxConfigNodeLabelSize and trims again, so the truncation
        /// does not leave trailing spaces. A result that is empty keeps the old name; an input of
        /// only spaces, for example, changes nothing.
        /// </summary>
        public override void SetEditLabel(string label)
        {
            string tmpLabel = label.Trim();
            
            if (tmpLabel.Length > MaxConfigNodeLabelSize)
            {
                tmpLabel = tmpLabel.Remove(MaxConfigNodeLabelSize);
                tmpLabel = tmpLabel.Trim();

            }
            if (!String.IsNullOrEmpty(tmpLabel)) DeviceNodeName = tmpLabel;
 
        }

        /// <summary>
        /// Deletion is always offered here, and CanNodeDelete reports the busy checks separately.
        /// </summary>
        public override bool CanDeleteItem()
        {
            return true;
        }

        /// <summary>
        /// Removes the configuration from both its binding list and its collection. It then finds
        /// the first solution project with the same name, removes it from the solution, saves the
        /// solution and deletes the project's folder from disk.
        /// </summary>
        public override void Delete()
        {
            // This will delete the whole project.
            IAcfConfigurationCollectionProvider configurationProvider = Selection.Configuration.Parent as IAcfConfigurationCollectionProvider;
            if (configurationProvider == null)
            {
                throw new ArgumentNullException();
            }
            configurationProvider.Configurations.BindingList.Remove(Selection.Configuration);
            configurationProvider.Configurations.Remove(Selection.Configuration);
            DTE oDTE = (DTE)GetService(typeof(DTE));
            foreach (EnvDTE.Project pProj in oDTE.Solution.Projects)
            {
                if (pProj.Name == Selection.Project.Name)
                {
                    // The project path is captured before the project is removed and the COM
                    // object released, because pProj cannot be used after either.
                    FileInfo fileInfo = new FileInfo(pProj.FullName);
                    oDTE.Solution.Remove(pProj);
                    if (Marshal.IsComObject(pProj))
                    {
                        Marshal.ReleaseComObject(pProj);
                    }
                    // The solution is saved only when it has a file name; an empty name skips the
                    // save.
                    string fullName = oDTE.Solution.FullName;
                    if (!String.IsNullOrEmpty(fullName))
                    {
                        oDTE.Solution.SaveAs(fullName);
                    }
                    // If the project file no longer exists on disk, the folder is left in place.
                    if (!fileInfo.Exists)
                        break;

                    if (fileInfo.Directory == null)
                        throw new ArgumentNullException();

                    // Recursive delete, so the folder holding the project file goes with
                    // everything under it.
                    fileInfo.Directory.Delete(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Reports copying as unavailable for this node. CopyInvoke, when called, exports the whole
        /// configuration.
        /// </summary>
        protected override bool CopyQuery()
        {
            return false;
        }

        protected override void CopyInvoke(ISaGRAF.Acf.Core.DistributedComponents.IAcfExportSession envelope)
        {
            envelope.Export(Config);
        }

        /// <summary>
        /// Reports pasting as unavailable. PasteInvoke, when called with an envelope, imports the
        /// root elements with the configuration as owner, and a null envelope is ignored.
        /// </summary>
        protected override bool PasteQuery(ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope)
        {
            return false;
        }

        protected override void PasteInvoke(ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope)
        {
            if (envelope == null)
                return;

            ISaGRAF.Acf.Core.DistributedComponents.IAcfImportSession session = host.CreateImportSession(envelope);
            session.AddOwnerParameters(Config).ImportedElements.AddRange(session.Envelope.GetRootElements());
            session.ImportParameterized();
        }


        /// <summary>
        /// The icon depends on the node style for the controller's product ID. Offline and Online
        /// use their own styles, and any other state uses the default style. Throws when either the
        /// style provider or the style cannot be found.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                CIPProductID productID = CCWSingleton.Instance.GetDeviceInfo().Controller.ProductID;
                var provider = GetNodeStyleProvider();
                if (provider == null)
                    throw new NullReferenceException("Failed to get node style provider!");
                var style = provider.GetNodeStyle(productID.Name);
                if (style == null)
                    throw new NullReferenceException("Failed to get node style!");
                switch (State)
                {
                    case NodeState.Offline:
                        return GetImageIndex(style.OfflineStyle);
                    case NodeState.Online:
                        return GetImageIndex(style.OnlineStyle);
                    default:
                        return GetImageIndex(style.DefaultStyle);
                }
            }
        }


        /// <summary>
        /// Rename and delete share one gate, so they are always allowed or refused together.
        /// </summary>
        public bool CanNodeRename()
        {
            return CanControllerNodeEdit();
        }

        public bool CanNodeDelete()
        {
            return CanControllerNodeEdit();
        }

        /// <summary>
        /// Editing is refused while the application is busy or a run-mode download is in progress.
        /// Either condition alone returns false.
        /// </summary>
        bool CanControllerNodeEdit()
        {
            if (OptimusNodeUtility.IsCcwBusy()) return false;
            return !OptimusNodeUtility.IsRmdInProcess();
        }


    }
}
