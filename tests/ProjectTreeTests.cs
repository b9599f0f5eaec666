/*
 * Exercises the project tree the package builds for a controller project opened through the shared
 * fixture. It covers the node types, tool windows, services and catalogs declared as attributes on
 * the package, and the controller node's naming, image, dirty, delete and permission rules. It
 * also covers program and folder nodes, the controller styles and the objects the bridge manager
 * publishes. Most tests open a tree with OpenTree or build a lone program node with ProgramNode,
 * then flip shared singletons such as DeviceInfo, ConnectedController, RmdFacade and the
 * connection presenter and restore them in finally blocks. The constructor clears the presenter's
 * name and Dispose cycles the device info, so every test starts alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Core.DistributedComponents;
using ISaGRAF.CCW.ClientBase;
using ISaGRAF.ISaGRAF5;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.Nodes;
using Microsoft.VisualStudio.Shell;
using SELDALOR.CatalogService;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload;
using SELDALOR.ShellExtensions;
using SELDALOR.Vsx.Nodes;
using SELDALOR.Vsx.Standard;
using SELDALOR.Vsx.NodeStyles;
using WorkbenchHost;
using Xunit;
using Library = SELDALOR.Micro800CamLibrary.Micro800CamLibrary;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The project tree of a controller project: the node types the package registers, the nodes
    /// they create, the controller styles, the bridged objects and the build-menu refresh on
    /// selection.
    /// </summary>
    [Collection("Package")]
    public class ProjectTreeTests : IDisposable
    {
        /// <summary>
        /// Command id of the new-configuration handler, paired with the ISa5 command set GUID when
        /// the root node type is asked for it.
        /// </summary>
        private const int NewConfigurationCommand = 0x5001;
        private readonly PackageFixture fixture;

        public ProjectTreeTests(PackageFixture fixture)
        {
            this.fixture = fixture;

            // The presenter outlives the nodes: each test starts with no user-defined name.
            ControllerPresenter.Instance.UserDefinedNameProp.SetCurrValue(null);
        }

        // Controller nodes stay subscribed to the device info until it is uninitialized: each test
        // lets its nodes go that way, then puts the device info back as it was.
        public void Dispose()
        {
            // The product, name and file are read before Uninitialize so they can be handed back
            // to Initialize. An info that was not initialized stays uninitialized.
            DeviceInfo info = DeviceInfo.Instance;
            bool initialized = info.Initialized;
            CIPProductID product = info.ProductID;
            string name = info.Name;
            string file = info.PersistenceFileName;
            info.Uninitialize();
            if (initialized)
            {
                info.Initialize(product, name, file);
            }
        }

        // A controller project as the host opens it, with its tree; a given DTE stands for the
        // shell's automation object under the controller node.
        private OptimusControllerNode OpenTree(string name, out Library library, out AcfTreeNode root, object dte = null)
        {
            AcfProject project;
            // Single fails unless the host put exactly one controller node under the project root.
            library = fixture.OpenControllerProject(name, out project);
            root = (AcfTreeNode)project.RootNode;
            var node = (OptimusControllerNode)root.Nodes.Single();
            if (dte != null)
            {
                // The node looks up the DTE through its ServiceProvider, so a container holding
                // only that service is enough.
                var services = new ServiceContainer();
                services.AddService(typeof(EnvDTE.DTE), dte);
                node.ServiceProvider = services;
            }

            return node;
        }

        // The project's controller as the device info describes it.
        private sealed class ControllerModel : IMicro800Controller
        {
            /// <summary>
            /// WithController sets only ProductID and ProductFamilyName. The other properties stay
            /// at their defaults unless the code under test writes them.
            /// </summary>
            public MajorMinorRevision FWOSRevision { get; set; }
            public CIPProductID ProductID { get; set; }
            public string ProductFamilyName { get; set; }
            public string UserName { get; set; }

            public bool IsMicro810()
            {
                return ProductID.Name.Contains("LC10");
            }
        }

        private static void WithController(string productName, Action action)
        {
            // The device info's controller is swapped for a model with the given catalog name and
            // a fixed family name. It is put back in finally even when an assertion fails.
            IMicro800Controller previous = DeviceInfo.Instance.Controller;
            DeviceInfo.Instance.Controller = new ControllerModel { ProductID = new CIPProductID { Name = productName }, ProductFamilyName = "Micro830" };
            try
            {
                action();
            }
            finally
            {
                DeviceInfo.Instance.Controller = previous;
            }
        }

        // A program "Main" with one local variable, as a node under its resource's node.
        private static OptimusProgramNode ProgramNode(out AcfPou pou, out AcfVariable local, out AcfTreeNode resourceNode)
        {
            // The resource has no configuration or project around it, and the factory attaches the
            // program node under a bare resource node.
            var resource = new Isa5Resource { Name = "Resource1" };
            pou = new AcfPou { Name = "Main", Parent = resource };
            local = new AcfVariable { Name = "Count", Parent = pou };
            pou.Variables.Add(local);
            resource.Pous.Add(pou);
            resourceNode = new AcfTreeNode { Selection = new AcfSelection { Element = resource } };
            var node = (OptimusProgramNode)new AcfTreeNodeFactory(resourceNode, new OptimusProgramNodeType()).AddChildNode(pou, null);
            // The factory-made node is post-initialized here before any test reads its state.
            node.PostInit();
            return node;
        }

        // A7
        [Fact]
        public void RegistrationsDeclareTheTreeWindowsServicesCatalogsAndPort()
        {
            Type package = typeof(CcwVsxPackage);
            var nodeTypes = package.GetCustomAttributes<AcfTreeNodeTypeAttribute>().ToList();
            // Eleven node types are declared, each bound to the controller CAM library type.
            Assert.Equal(11, nodeTypes.Count);
            Assert.All(nodeTypes, a => Assert.Equal(typeof(Library), a.AcfCamProjectType));

            // Registered by id, each node type stays reachable, and controllers are the only nodes
            // under the project node.
            AcfTreeNodeService tree = fixture.Host.TreeNodes;
            // Looked up by its type's GUID, each registered node type must come back as an
            // instance of that type.
            Assert.All(nodeTypes, a => Assert.IsType(a.NodeType, tree.GetNodeType(a.NodeType.GUID)));
            Assert.IsType<OptimusControllerNodeType>(Assert.Single(tree.GetChildNodeTypes(ISaGRAF.Acf.ProjectType.TreeNodes.NodeTypes.Project)));

            var windows = package.GetCustomAttributes<ProvideToolWindowAttribute>().ToList();
            Assert.Equal(new[] { "DeviceWindow", "DiagnosticToolWindow", "MotionDiagnosticToolWindow" }, windows.Select(w => w.ToolType.Name).OrderBy(n => n));
            // Each tool window is single-instance, transient and docked in the MDI area.
            Assert.All(windows, w => Assert.True(!w.MultiInstances && w.Transient && w.Style == VsDockStyle.MDI));

            Assert.Equal(new[] { "AnnexedFilePort", "Isa5DocumentManagerExpress" }, package.GetCustomAttributes<ProvideServiceAttribute>().Select(s => s.Service.Name).OrderBy(n => n));
            // Catalog services are sorted by their Order, with the device catalog coming before
            // the module catalog.
            Assert.Equal(new[] { typeof(CcwDeviceCatalog), typeof(IOFramework.CCWModuleCatalog) }, package.GetCustomAttributes<CcwCatalogServiceAttribute>().OrderBy(c => c.Order).Select(c => c.CatalogType));
            var documents = package.GetCustomAttribute<AcfDocumentManagerAttribute>();
            Assert.Equal(typeof(Isa5DocumentManagerExpress), documents.DocumentManagerType);
            // The document manager is declared with the highest possible int priority.
            Assert.Equal(int.MaxValue, documents.Priority);
            Assert.Equal(typeof(AnnexedFilePort), package.GetCustomAttribute<AcfPortAttribute>().PortType);
        }

        // G1
        [Fact]
        public void NewConfigurationAddsTheNextFreeControllerWithItsResource()
        {
            Library library;
            AcfTreeNode root;
            OpenTree("Micro800_1", out library, out root);
            // The handler is found on the root's node type by the command set GUID and the
            // new-configuration id.
            var command = (AcfTreeNodeCommand)root.NodeType.GetCommandHandler(new CommandID(Isa5Vsct.GuidISa5CmdSet, NewConfigurationCommand));
            string text;

            Assert.Equal(AcfCommandStatus.Enabled, command.QueryStatus(root, out text));
            command.Execute(root);

            IAcfConfiguration added = library.Configurations.Last();
            // With Micro800_1 taken, the added configuration is named Micro800_2 and holds a
            // single resource, Resource1.
            Assert.Equal("Micro800_2", added.Name);
            Assert.Equal("Resource1", Assert.Single(added.Resources).Name);
            Assert.Equal(2, root.Nodes.Count);
            // It is shown as a second controller node whose selection element is the added
            // configuration itself.
            Assert.Same(added, Assert.IsType<OptimusControllerNode>(root.Nodes[1]).Selection.Element);
        }

        // G2
        [Fact]
        public void PostInitPublishesTheNodeAndAppliesAPendingImportOnce()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            string importFile = Path.GetTempFileName();
            // A pending import file on the package must be consumed by the next PostInit.
            fixture.Package.ImportFile = importFile;

            // PostInit runs inside WithController so the device info has a controller while it
            // runs.
            WithController("2080-LC30-24QWB", node.PostInit);

            // PostInit publishes the node and its name through the bridge, records the import file
            // on the device info, deletes the file and clears the package's pending import.
            Assert.Same(node, CCWBridgeManager.Instance.GetValue(CCWBridgeManagerConstants.ConfigNode));
            Assert.Equal("Press", CCWBridgeManager.Instance.GetValue(CCWBridgeManagerConstants.ConfigNodeName));
            Assert.Equal(importFile, DeviceInfo.Instance.LastImportFile);
            Assert.False(File.Exists(importFile));
            Assert.Null(fixture.Package.ImportFile);

            // PostInit ran twice (the host's and this one): a resource added now gets one node.
            var resource = new Isa5Resource { Name = "Resource2", Parent = node.Selection.Configuration };
            node.Selection.Configuration.Resources.Add(resource);
            // Single fails if the two PostInit calls subscribed twice to the resource list.
            Assert.Single(node.Nodes, child => ReferenceEquals(child.Selection.Element, resource));
        }

        // G2
        [Fact]
        public void RenameIsTrimmedCutTo32CharactersAndKeptInStepWithThePresenter()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            Assert.Equal("Press", node.Caption);

            // 31 letters, a space at position 32, then more: the cut leaves a trailing space.
            string letters = new string('A', 31);
            // Trace: trimming gives 31 letters plus " BCD" (35 characters). Cutting to 32 leaves
            // the letters and one space, and that space is trimmed again.
            node.SetEditLabel("  " + letters + " BCD  ");
            Assert.Equal(letters, node.Caption);
            Assert.Equal(letters, ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue());

            // A blank label is refused and the previous name stays.
            node.SetEditLabel("   ");
            Assert.Equal(letters, node.GetEditLabel());

            // A change made through the presenter flows back into the node caption.
            ControllerPresenter.Instance.ChangeValue(ControllerPresenter.Instance.UserDefinedNameProp, "Line 2", null);
            Assert.Equal("Line 2", node.Caption);
        }

        // G2, G5
        [Fact]
        public void ImageFollowsTheControllerStyleAndTheConnection()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);

            WithController("2080-LC30-24QWB", () =>
            {
                // The LC30 catalog name selects Micro830ControllerNodeStyle, whose offline image
                // shows while offline.
                Assert.Equal(node.GetImageIndex(Micro830ControllerNodeStyle.offlineStyle), node.ImageIndex);
                // Going online switches the image to the style's online variant. IsOnline is reset
                // in finally.
                ConnectedController.Instance.IsOnline = true;
                try
                {
                    Assert.Equal(node.GetImageIndex(Micro830ControllerNodeStyle.onlineStyle), node.ImageIndex);
                }
                finally
                {
                    ConnectedController.Instance.IsOnline = false;
                }
            });

            // A catalog name no style knows shows the generic controller.
            WithController("2080-LC90-24QWB", () => Assert.Equal(node.GetImageIndex(Micro800ControllerNodeStyle.offlineStyle), node.ImageIndex));
        }

        // G2
        [Fact]
        public void DirtyConfigurationCleansTheBuildAndMarksTheDocumentAndSavingWritesTheDeviceInfo()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            // Writing to another file first makes LastWrittenFile differ, so the later assertion
            // shows that Save wrote to the persistence file.
            DeviceInfo.Instance.Write("elsewhere");
            // The build is set up to date beforehand so the reset caused by the dirty flag can be
            // seen.
            ConnectedController.Instance.IsCompilationUpToDate = true;

            DeviceInfo.Instance.IsWorkingConfigDirty = true;
            Assert.True(library.IsDirty);
            Assert.False(ConnectedController.Instance.IsCompilationUpToDate);

            // Saving the library writes the device info to its persistence file and clears both
            // dirty flags.
            library.Save(new FileInfo(Path.Combine(Path.GetTempPath(), "Press.acfproj")));
            Assert.Equal(DeviceInfo.Instance.PersistenceFileName, DeviceInfo.Instance.LastWrittenFile);
            Assert.False(DeviceInfo.Instance.IsWorkingConfigDirty);
            Assert.False(library.IsDirty);
        }

        // G2: a change while online or uploading keeps the build, but still marks the document.
        [Fact]
        public void DirtyConfigurationKeepsTheBuildWhileOnlineOrUploading()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            // Write brings the device info back to a clean state, as Save does, so each later
            // dirty flag is a fresh change.
            DeviceInfo.Instance.Write();
            ConnectedController.Instance.IsCompilationUpToDate = true;

            ConnectedController.Instance.IsOnline = true;
            try
            {
                // While online the flag is set with no assertion in between. The build state is
                // checked once, at the end.
                DeviceInfo.Instance.IsWorkingConfigDirty = true;
            }
            finally
            {
                ConnectedController.Instance.IsOnline = false;
                DeviceInfo.Instance.Write();
            }

            // An upload in progress keeps the build as online does, yet the document is still
            // marked dirty.
            ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction = UserAction.Upload;
            try
            {
                DeviceInfo.Instance.IsWorkingConfigDirty = true;
                Assert.True(library.IsDirty);
            }
            finally
            {
                ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;
                DeviceInfo.Instance.Write();
            }

            // Neither dirty change cleared the up-to-date build.
            Assert.True(ConnectedController.Instance.IsCompilationUpToDate);
        }

        // G2: after a firmware flash the configuration takes the family name; the node keeps the
        // user's name.
        [Fact]
        public void AfterAFirmwareFlashTheConfigurationTakesTheFamilyNameAndTheNodeKeepsTheUserName()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            DeviceInfoState state = DeviceInfo.Instance.CurrentDeviceInfoState;
            // Read runs under the FirmwareFlashCompleted state, which the assertion shows takes
            // the controller's family name. The previous state is restored in finally.
            DeviceInfo.Instance.CurrentDeviceInfoState = DeviceInfoState.FirmwareFlashCompleted;
            try
            {
                WithController("2080-LC30-24QWB", () =>
                {
                    DeviceInfo.Instance.Read();
                    Assert.Equal("Micro830", DeviceInfo.Instance.Controller.UserName);
                });
            }
            finally
            {
                DeviceInfo.Instance.CurrentDeviceInfoState = state;
            }

            // The configuration now carries the family name. The user's Press moves to
            // UserDefinedConfigName and stays the caption, and the rename marks the library dirty.
            Assert.Equal("Micro830", node.Selection.Configuration.Name);
            Assert.Equal("Press", DeviceInfo.Instance.UserDefinedConfigName);
            Assert.Equal("Press", node.Caption);
            Assert.True(library.IsDirty);
        }

        // G2: programs added or deleted are passed on to the bridge, except during an import.
        [Fact]
        public void ProgramListChangesReachTheBridgeOutsideAnImport()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            var resource = (Isa5Resource)node.Selection.Configuration.Resources[0];
            // The node's import/export notification service is the one whose status switches the
            // import mode below.
            var notifications = (WbImportExportNotificationService)node.GetService(typeof(IWbImportExportNotificationService));
            var updated = new List<string>();
            EventHandler<BridgedObjectUpdatedEventArgs> handler = (sender, e) => updated.Add(e.Key);
            CCWBridgeManager.Instance.BridgedObjectUpdated += handler;
            try
            {
                resource.Pous.Add(new AcfPou { Name = "Main", Parent = resource });
                Assert.Equal(new[] { CCWBridgeManagerConstants.Pous }, updated);

                notifications.UpdateStatus(AcfImportExportStatus.Importing);
                resource.Pous.Add(new AcfPou { Name = "Imported", Parent = resource });
                notifications.UpdateStatus(AcfImportExportStatus.Imported);
                // A program added between Importing and Imported sends no update, neither during
                // the import nor when it ends.
                Assert.Single(updated);

                resource.Pous.RemoveAt(0);
                // A removal after the import sends the second Pous update.
                Assert.Equal(2, updated.Count);
            }
            finally
            {
                CCWBridgeManager.Instance.BridgedObjectUpdated -= handler;
            }
        }

        // G2: deleting the (last) controller deletes its whole project.
        [Fact]
        public void DeleteRemovesTheConfigurationTheProjectFromTheSolutionAndTheProjectFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Micro800Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string projectFile = Path.Combine(folder, "Oven.acfproj");
            // An empty file is enough for the folder to hold the project file.
            File.WriteAllText(projectFile, string.Empty);

            var dte = new AutomationObject(typeof(EnvDTE.DTE));
            var solution = new AutomationObject(typeof(EnvDTE.Solution));
            var projects = new AutomationObject(typeof(EnvDTE.Projects));
            var other = new AutomationObject(typeof(EnvDTE.Project));
            other.Set("Name", "Documents");
            var oven = new AutomationObject(typeof(EnvDTE.Project));
            oven.Set("Name", "Oven");
            oven.Set("FullName", projectFile);
            var inSolution = new List<object> { other.GetTransparentProxy(), oven.GetTransparentProxy() };
            dte.Set("Solution", solution.GetTransparentProxy());
            solution.Set("Projects", projects.GetTransparentProxy());
            // ToList hands out a copy, so Remove can change inSolution while the projects are
            // enumerated.
            projects.Methods["GetEnumerator"] = args => inSolution.ToList().GetEnumerator();
            // A removed project no longer gives its path.
            solution.Methods["Remove"] = args =>
            {
                inSolution.RemoveAll(p => ReferenceEquals(p, args[0]));
                oven.Set("FullName", string.Empty);
                return null;
            };

            Library library;
            AcfTreeNode root;
            // The DTE proxy reaches the controller node through OpenTree's service container.
            OptimusControllerNode node = OpenTree("Oven", out library, out root, dte.GetTransparentProxy());

            Assert.True(node.CanDeleteItem());
            // Delete removes the configuration and its node, removes the Oven project from the DTE
            // solution and deletes the folder of its project file.
            node.Delete();

            Assert.Empty(library.Configurations);
            Assert.Empty(root.Nodes);
            // The unrelated Documents project must stay in the solution.
            Assert.Same(other.GetTransparentProxy(), Assert.Single(inSolution));
            Assert.False(Directory.Exists(folder));
        }

        // G2
        [Fact]
        public void ControllerCannotBeRenamedOrDeletedWhileBusyOrInRunModeDownload()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            // When idle and outside run mode download, rename and delete are both allowed.
            Assert.True(node.CanNodeRename() && node.CanNodeDelete());

            // A busy connection blocks both. It is cleared in finally.
            ConnectionPresenter.Instance.IsBusyProp.SetCurrValue(true);
            try
            {
                Assert.False(node.CanNodeRename() || node.CanNodeDelete());
            }
            finally
            {
                ConnectionPresenter.Instance.IsBusyProp.SetCurrValue(false);
            }

            // Run mode download alone also blocks both.
            RmdFacade.InRmd = true;
            try
            {
                Assert.False(node.CanNodeRename() || node.CanNodeDelete());
            }
            finally
            {
                RmdFacade.InRmd = false;
            }
        }

        // G3
        [Fact]
        public void RenamingAMarkedProgramUnmarksItsVariablesAndCleansTheBuild()
        {
            AcfPou pou;
            AcfVariable local;
            AcfTreeNode resourceNode;
            OptimusProgramNode node = ProgramNode(out pou, out local, out resourceNode);
            // The local is marked first so the rename has a marked variable to clear.
            VariableUtility.MarkVariable(local);
            ConnectedController.Instance.IsCompilationUpToDate = true;

            // Renaming goes through the node, which must rename the POU, unmark its locals and
            // mark the build out of date.
            node.RenameAcfTreeNode("Main2");

            Assert.Equal("Main2", pou.Name);
            Assert.False(VariableUtility.IsMarkedVariable(local));
            Assert.False(ConnectedController.Instance.IsCompilationUpToDate);
        }

        // G3: outside run mode download everything may change; inside it, a program with marked
        // locals can be neither renamed nor deleted, and an interrupt program cannot be deleted.
        [Fact]
        public void ProgramEditsAreRefusedWhileBusyAndInRunModeDownloadForMarkedOrInterruptPrograms()
        {
            AcfPou pou;
            AcfVariable local;
            AcfTreeNode resourceNode;
            OptimusProgramNode node = ProgramNode(out pou, out local, out resourceNode);
            VariableUtility.MarkVariable(local);
            try
            {
                // Trace: outside run mode download both are allowed, and inside it the marked
                // local blocks both. Once unmarked, both return. An interrupt program blocks only
                // delete, and busy blocks both again.
                Assert.True(node.CanNodeRename() && node.CanNodeDelete());

                RmdFacade.InRmd = true;
                Assert.False(node.CanNodeRename() || node.CanNodeDelete());

                VariableUtility.UnmarkVariable(new[] { local });
                Assert.True(node.CanNodeRename() && node.CanNodeDelete());

                RmdFacade.InterruptPous.Add(pou);
                Assert.True(node.CanNodeRename());
                Assert.False(node.CanNodeDelete());

                RmdFacade.InRmd = false;
                ConnectionPresenter.Instance.IsBusyProp.SetCurrValue(true);
                Assert.False(node.CanNodeRename() || node.CanNodeDelete());
            }
            finally
            {
                // Every flag and list touched above is shared, so all are reset whichever
                // assertion failed.
                RmdFacade.InRmd = false;
                RmdFacade.InterruptPous.Remove(pou);
                VariableUtility.UnmarkVariable(new[] { local });
                ConnectionPresenter.Instance.IsBusyProp.SetCurrValue(false);
            }
        }

        // G3: delete, paste and a new local variable.
        [Fact]
        public void DeletePasteAndNewVariablesKeepTheRunModeDownloadStateRight()
        {
            AcfPou pou;
            AcfVariable local;
            AcfTreeNode resourceNode;
            OptimusProgramNode node = ProgramNode(out pou, out local, out resourceNode);
            var resource = (Isa5Resource)resourceNode.Selection.Element;

            // A new local is watched and restricts the run-time edits.
            RmdFacade.UpdateVariableRmdRestrictState(false, false);
            // The flag was cleared just above, so this assertion shows that adding the local set
            // it.
            pou.Variables.Add(new AcfVariable { Name = "Limit", Parent = pou });
            Assert.True(RmdFacade.VariablesRestricted);

            // Pasting a program restricts them as well.
            RmdFacade.UpdateVariableRmdRestrictState(false, false);
            var pasted = new AcfPou { Name = "Copy" };
            var envelope = new AcfEnvelope();
            envelope.RootElements.Add(pasted);
            // Pasting into the resource node re-parents the pasted program to that resource.
            new OptimusProgramNodeType().PasteIntoParent(resourceNode, new AcfPortFactory(), envelope);
            Assert.Same(resource, pasted.Parent);
            Assert.True(RmdFacade.VariablesRestricted);

            // A marked program is unmarked and the build cleaned before it goes.
            VariableUtility.MarkVariable(local);
            ConnectedController.Instance.IsCompilationUpToDate = true;
            node.Delete();
            // The deleted program leaves both the resource's POU list and the resource node's
            // children.
            Assert.DoesNotContain(pou, resource.Pous);
            Assert.Empty(resourceNode.Nodes);
            Assert.False(VariableUtility.IsMarkedVariable(local));
            Assert.False(ConnectedController.Instance.IsCompilationUpToDate);
        }

        // G4
        [Fact]
        public void FolderIconsFollowTheExpansion()
        {
            // Each folder node type is listed with its default and expanded style GUIDs.
            var folders = new Dictionary<AcfTreeNodeType, Guid[]>
            {
                { new OptimusProgramsNodeType(), new[] { StylesIsa5.ProgramsGroup, GuidList.GuidOptimusProgramsFolderOpenStyle } },
                { new OptimusFunctionBlocksNodeType(), new[] { StylesIsa5.FunctionBlocksGroup, GuidList.GuidOptimusFunctionBlocksFolderOpenStyle } },
                { new OptimusFunctionsNodeType(), new[] { StylesIsa5.FunctionsGroup, GuidList.GuidOptimusFunctionsFolderOpenStyle } },
            };
            foreach (var folder in folders)
            {
                AcfTreeNode node = folder.Key.CreateAcfTreeNode();
                // The node type's own styles must match the pair listed.
                Assert.Equal(new[] { folder.Key.StyleDefault, folder.Key.StyleExpanded }, folder.Value);
                Assert.Equal(node.GetImageIndex(folder.Value[0]), node.ImageIndex);
                ((IExpandableNode)node).Expanded = true;
                // After expanding, the image must come from the expanded style.
                Assert.Equal(node.GetImageIndex(folder.Value[1]), node.ImageIndex);
            }

            // The resource node type and its example variant must not share a registration GUID.
            Assert.NotEqual(typeof(ResourceNodeType).GUID, typeof(ResourceNodeTypeExample).GUID);
        }

        // G4: firmware below R10 hides the Functions folder while it is empty.
        [Fact]
        public void FunctionsFolderIsHiddenBelowFirmwareR10OnlyWhileEmpty()
        {
            var functions = (OptimusFunctionsNode)new OptimusFunctionsNodeType().CreateAcfTreeNode();
            Assert.Equal("Functions", functions.Caption);
            MajorMinorRevision firmware = SuperTDB.Instance.FWOSRevision;
            try
            {
                // One major version below R10, the empty folder is hidden, and adding a child
                // makes it visible.
                SuperTDB.Instance.FWOSRevision = new MajorMinorRevision(PPICDConstants.R10_MAJORVERSION - 1, 0);
                Assert.False(functions.IsVisible);
                functions.AddChild(new AcfTreeNode());
                Assert.True(functions.IsVisible);

                functions.RemoveChild(functions.Nodes[0]);
                // At R10 the folder shows even after its child is removed.
                SuperTDB.Instance.FWOSRevision = new MajorMinorRevision(PPICDConstants.R10_MAJORVERSION, 0);
                Assert.True(functions.IsVisible);
            }
            finally
            {
                // The firmware revision is a shared singleton value, restored whichever assertion
                // fails.
                SuperTDB.Instance.FWOSRevision = firmware;
            }
        }

        // G5
        [Fact]
        public void EachControllerFamilyHasItsOwnStyleFoundByCatalogName()
        {
            IControllerNodeStyleProvider provider = NodeStyleProviders.ControllerNodeStyleProviderInstance;
            var styles = provider.GetNodeStyles().ToList();

            Assert.Equal(6, styles.Count);
            // Six styles with distinct offline and online GUIDs give 6 × 2 = 12 distinct values,
            // and each style's default is its offline one.
            Assert.Equal(12, styles.SelectMany(s => new[] { s.OfflineStyle, s.OnlineStyle }).Distinct().Count());
            Assert.All(styles, s => Assert.Equal(s.OfflineStyle, s.DefaultStyle));
            // The catalog segment picks the style even with a different suffix: LC20 with 20QWB
            // gives the Micro820 style.
            Assert.IsType<Micro820ControllerNodeStyle>(provider.GetNodeStyle("2080-LC20-20QWB"));
            foreach (IControllerNodeStyle style in styles)
            {
                // Each style is found by a catalog name built from its own Catalog segment.
                Assert.Same(style, provider.GetNodeStyle("2080-" + style.Catalog + "-24QWB"));
            }

            // An unknown segment falls back to the generic controller style.
            Assert.IsType<Micro800ControllerNodeStyle>(provider.GetNodeStyle("2080-LC90-24QWB"));
        }

        // K7
        [Fact]
        public void BridgedObjectsAnswerUnderTheirKeys()
        {
            Library library;
            AcfTreeNode root;
            OptimusControllerNode node = OpenTree("Press", out library, out root);
            CCWBridgeManager bridge = CCWBridgeManager.Instance;

            // These keys must be present on the bridge once a controller tree is open.
            Assert.All(new[] { CCWBridgeManagerConstants.CCWProjectClosed, CCWBridgeManagerConstants.Pous, CCWBridgeManagerConstants.CCWPostCompile }, key => Assert.True(bridge.Contains(key)));
            // The library type and the package's error task provider are published by reference.
            Assert.Equal(typeof(Library), bridge.GetValue(CCWBridgeManagerConstants.Micro800CamLibraryType));
            Assert.Same(fixture.Package.ErrorTaskProvider, bridge.GetValue(CCWBridgeManagerConstants.ErrorTaskService));
            Assert.Null(bridge.GetValue(CCWBridgeManagerConstants.CreateProject));

            CompileStatus datalog = CCWPostCompileTask.DatalogCompileTask;
            bool unknownModule = CCWPostCompileTask.UnknownModuleCompileTask;
            try
            {
                // Setting the datalog key writes through to CCWPostCompileTask's static. The
                // unknown-module key is flipped from its saved value so the change can be seen.
                bridge.SetValue(CCWBridgeManagerConstants.DatalogCompileStatus, CompileStatus.Failed);
                bridge.SetValue(CCWBridgeManagerConstants.UnknownModuleCompileStatus, !unknownModule);
                Assert.Equal(CompileStatus.Failed, CCWPostCompileTask.DatalogCompileTask);
                Assert.Equal(!unknownModule, bridge.GetValue(CCWBridgeManagerConstants.UnknownModuleCompileStatus));
                // A bool set on the Modbus key throws InvalidCastException.
                Assert.Throws<InvalidCastException>(() => bridge.SetValue(CCWBridgeManagerConstants.ModbusCompileStatus, true));
            }
            finally
            {
                // Both post-compile statics are restored from the values saved before the sets.
                CCWPostCompileTask.DatalogCompileTask = datalog;
                CCWPostCompileTask.UnknownModuleCompileTask = unknownModule;
            }
        }

        // B9
        [Fact]
        public void SelectionChangeWithoutAControllerProjectRefreshesNothing()
        {
            // The static CAM project is saved and restored, since other tests need it set.
            IAcfCamProject previous = Micro800Utility.Micro800CamProject;
            try
            {
                // With no controller CAM project, SelectionChanged must return without throwing.
                Micro800Utility.Micro800CamProject = null;
                Assert.Null(Record.Exception(() => AcfTreeNodeProxy.SelectionChanged()));
            }
            finally
            {
                Micro800Utility.Micro800CamProject = previous;
            }
        }
    }
}
