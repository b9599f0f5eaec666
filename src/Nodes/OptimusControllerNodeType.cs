using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

//ISA
using ISaGRAF.Acf;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Globalization;
using ISaGRAF.ISaGRAF5;
using ISaGRAF.ISaGRAF5.Internal;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.Control;
using ISaGRAF.ISaGRAF5.Nodes;
using ISaGRAF.ISaGRAF5.Tree;
using SELDALOR.CCWShellUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using TorvaZa = FenlevioAutomation;

namespace SELDALOR.Vsx.Nodes
{
    /// <summary>OptimusControllerNodeType is class which will be used to create OptimusNode Object.</summary>
    [Guid("fc667a2d-db8a-44c2-95ac-6d5cc0972afa")]
    public class OptimusControllerNodeType : ConfigNodeType
    {
        private OptimusControllerNode optimusTreeNode;

        #region methods
        public override void InitCommands()
        {
            InitializeServiceProviders();

            // Init ProjectNode's New configuration commands;
            const int cmdIdNewConfiguration = 0x5001;
            // The handlers are attached to the shared Project node type's command, so they apply
            // to every project node, not only controller nodes.
            IAcfTreeNodeType projNodeType = Service.GetNodeType(ProjectType.NodeTypes.Project);
            CommandID cmdId = new CommandID(Isa5Vsct.GuidISa5CmdSet, cmdIdNewConfiguration);
            IAcfTreeNodeCommand nodeCommand = projNodeType.GetCommandHandler(cmdId);
            // Each InitCommands call adds another pair of handlers, so a repeated call would add
            // controllers twice per command.
            nodeCommand.Query += newConfigCommand_Query;
            nodeCommand.Invoke += newConfigCommand_Invoke;

            // Add OptimusController node double-click event.
            this.OnDoubleClick += OptimusControllerNodeType_OnDoubleClick;
        }

        void OptimusControllerNodeType_OnDoubleClick(IAcfTreeNode acfNode)
        {
            OptimusControllerNode controllerNode = acfNode as OptimusControllerNode;
            if (controllerNode == null)
            {
                return;
            }
            // The clicked node is kept in a field, so only the most recently opened controller
            // node is held by this node type.
            this.optimusTreeNode = controllerNode;
            InitializeChangePropertyEvent(this.optimusTreeNode);

            // The window is looked up first without creating it, and created only if it does not
            // exist yet or has no frame.
            ToolWindowPane toolWindow = CcwVsxPackage.Instance.FindToolWindow(
                                typeof(DeviceWindow),
                                0,
                                false);

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                toolWindow = CcwVsxPackage.Instance.FindToolWindow(
                             typeof(DeviceWindow),
                             0,
                             true);
            }

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                throw new NotSupportedException("Cannot create window.");
            }

            ((DeviceWindow)toolWindow).SetDeviceData(this.optimusTreeNode);

            // A failed Show is turned into an exception instead of being ignored.
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)toolWindow.Frame).Show());
        }

        private void InitializeChangePropertyEvent(IAcfTreeNode node)
        {
            // The chained as-casts give null for anything that is not an Isa5Configuration, and
            // that case throws.
            INotifyPropertyChanged deviceNode = node.Selection.Element as Isa5Configuration as INotifyPropertyChanged;
            if (deviceNode == null)
            {
                throw new ArgumentNullException();
            }

            // Removing before adding keeps exactly one subscription when the same node is opened
            // repeatedly.
            deviceNode.PropertyChanged -= deviceNode_PropertyChanged;
            deviceNode.PropertyChanged += deviceNode_PropertyChanged;
        }

        private void deviceNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only renames are passed on, so the bridge manager holds the controller's current
            // name.
            if (e.PropertyName == "Name")
            {
                IAcfDeviceNode selectedNode = sender as IAcfDeviceNode;
                if (selectedNode != null)
                {
                    CCWSingleton.Instance.GetCCWBridgeManagerServer().SetValue(CCWBridgeManagerConstants.ControllerUserName, selectedNode.Name);
                }
            }
        }

        /// <summary>
        /// Enables the new configuration command
        /// </summary>
        /// <param name="node"></param>
        /// <param name="status"></param>
        /// <param name="text"></param>
        private void newConfigCommand_Query(IAcfTreeNode node, ref AcfCommandStatus status, ref string text)
        {
            // Status values outside the enum throw; every valid value is overwritten, so the
            // command is always enabled.
            if (!Enum.IsDefined(typeof(AcfCommandStatus), status))
                throw new InvalidEnumArgumentException("status", (int)status, typeof(AcfCommandStatus));

            status = AcfCommandStatus.Enabled;
        }

        /// <summary>
        /// Adds Optimus Controller Node
        /// </summary>
        /// <param name="node"></param>
        private void newConfigCommand_Invoke(IAcfTreeNode node)
        {
            AddOptimusController(node);
        }

        /// <summary>
        /// Insert a new configuration
        /// </summary>
        /// <param name="acfProjectNode">Node to which the configuration needs to be added</param>
        /// <returns></returns>
        public Boolean AddOptimusController(IAcfTreeNode acfProjectNode)
        {
            // Update the index accordingly on success
            int index = acfProjectNode.Nodes.Count;

            // Add the isa5 configuration to the ConfigurationCollectionProvider.
            IAcfConfigurationCollectionProvider acfConfigCollProvider = acfProjectNode.Selection.Element as IAcfConfigurationCollectionProvider;
            const string baseDeviceName = "Micro800";
            int number = 1;
            string configName = baseDeviceName + "_" + number;

            if (acfConfigCollProvider == null)
            {
                throw new ArgumentNullException();
            }

            // Picks the lowest free suffix, for example Micro800_1 and Micro800_2 existing gives
            // Micro800_3.
            while (acfConfigCollProvider.Configurations.Count(c => c.Name == configName) > 0)
            {
                ++number;
                configName = baseDeviceName + "_" + number;
            }
            IIsa5Configuration isa5Configuration = acfConfigCollProvider.CreateConfiguration() as IIsa5Configuration;
            if (isa5Configuration == null)
            {
                throw new ArgumentNullException();
            }

            // The parent and name are set before the configuration is added to the binding list,
            // so anything reacting to the add already sees both.
            isa5Configuration.Parent = (IAcfElement)acfConfigCollProvider;
            isa5Configuration.Name = configName;
            acfConfigCollProvider.Configurations.BindingList.Add(isa5Configuration);

            // Assumes the tree creates the child node synchronously when the configuration is
            // added; a missing node would make AddDefaultResource fail.
            AcfTreeNode configTreeNode = acfProjectNode.Nodes.ElementAt(index) as AcfTreeNode;

            AddDefaultResource(configTreeNode);

            return true;
        }

        /// <summary>
        /// Add a default Resource to the specified configuration
        /// </summary>
        /// <param name="acfParentNode"></param>
        private void AddDefaultResource(IAcfTreeNode acfParentNode)
        {
            IAcfResourceCollectionProvider resCollProvider = acfParentNode.Selection.Element as IAcfResourceCollectionProvider;
            string baseDeviceName = NodeIcons.ResourceDefaultName;
            int number = 1;
            // Unlike configurations, no underscore is used: the name is ResourceDefaultName
            // followed directly by the number, starting at 1.
            string resName = baseDeviceName + number;

            if (resCollProvider == null)
            {
                throw new ArgumentNullException();
            }

            while (resCollProvider.Resources.Count(c => c.Name == resName) > 0)
            {
                ++number;
                resName = baseDeviceName + number;
            }

            Isa5Resource isa5Resource = resCollProvider.CreateResource() as Isa5Resource;
            if (isa5Resource == null)
            {
                throw new ArgumentNullException();
            }

            isa5Resource.Parent = (IAcfElement)resCollProvider;
            isa5Resource.Name = resName;

            resCollProvider.Resources.BindingList.Add(isa5Resource);
        }

        #endregion methods

        #region Callbacks

        /// <summary>
        /// Build callback, used to create sub-items of the root's parent node
        /// </summary>
        /// <param name="parentNode">Root's parent node</param>
        /// <param name="factory">Factory for creating sub-items</param>
        protected override void OnParentBuild(IAcfTreeNode parentNode, IAcfTreeNodeFactory factory)
        {
            IAcfConfigurationCollectionProvider acfConfigCollProvider = parentNode.Selection.Element as IAcfConfigurationCollectionProvider;

            if (acfConfigCollProvider != null)
            {
                foreach (IAcfConfiguration acfConfig in acfConfigCollProvider.Configurations)
                {
                    // One child node is added per configuration, in collection order.
                    factory.AddChildNode((IAcfElement)acfConfig, null);
                }
            }
        }

        #endregion

        #region IAcfTreeNodeType

        /// <summary>Node's style when closed</summary>
        public override Guid StyleDefault
        {
            get
            {
                return Micro800ControllerNodeStyle.offlineStyle;
            }
        }

        public override Guid[] Parents
        {
            get
            {
                return new Guid[] { ProjectType.NodeTypes.Project };
            }
        }

        public override int SortPriority
        {
            get
            {
                return ProjectType.NodeTypePriorities.Configuration;
            }
        }

        #endregion IAcfTreeNodeType

        /// <summary>
        /// Initializes the singletons the controller node depends on.
        /// </summary>
        private void InitializeServiceProviders()
        {
            // IS-68102: DeviceInfo.Instance must be called on the main thread because it will create a DeviceModels COM object, which
            // can only be created on main thread.
            _ = DeviceInfo.Instance;
            // IS-72061: Since this function is also used by DeviceConfig-Catalog to get the Modules, call this before any.
            _ = TorvaZa.ConnectedComponentsWorkbench.CCWSingletons.CCWBridgeManager.Instance;

            // IS-72061: Since this function is also used by DeviceConfig-Catalog to get the Modules, call this before any.
            _ = CCWModuleKeeper.Instance;
            // The order is kept on purpose: DeviceInfo first, on the main thread, then the bridge
            // manager and module keeper before anything that reads modules.
            _ = FeaturePagesUIFactory.Instance;
        }

        /// <summary>
        /// Gets a new instance of ACF tree node.
        /// </summary>
        /// <returns></returns>
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new OptimusControllerNode();
        }


    }

    /// <summary>
    /// Function blocks node.
    /// </summary>
    public class OptimusFunctionBlocksNode : FunctionBlocksNode, SELDALOR.CatalogService.IExpandableNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptimusFunctionBlocksNode"/> class.
        /// </summary>
        public OptimusFunctionBlocksNode()
        {
            Expanded = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OptimusFunctionBlocksNode"/> is expanded.
        /// </summary>
        public bool Expanded { get; set; }

        /// <summary>
        /// Image Index
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                if (Expanded)
                {
                    // The open-folder icon is shown only while Expanded is true; new nodes start
                    // collapsed.
                    return GetImageIndex(GuidList.GuidOptimusFunctionBlocksFolderOpenStyle);
                }

                return GetImageIndex(StylesIsa5.FunctionBlocksGroup);
            }
        }
    }
}
