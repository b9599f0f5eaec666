/*
 * Tests the controller device catalog, the firmware revision dialog, the document manager that
 * opens controller projects, and the controller project library. Most tests change process-wide
 * state (the template folder map, the controller product id list, the firmware preference, the
 * engine version, the connected controller, the service providers) and restore it in a finally
 * block so that later tests start from the same values. Helpers build product ids, fresh temp
 * folders and small solution layouts on disk. The Find helper gets dialog controls by name so the
 * tests can drive the dialog directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using ISaGRAF.Acf;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Control.Iec61131.Aam;
using ISaGRAF.Acf.VsxBase.Project;
using SELDALOR.CatalogService;
using SELDALOR.ControlInfoCollector;
using SELDALOR.Micro800Controller;
using SELDALOR.ShellInterop;
using SELDALOR.UI.Framework;
using SELDALOR.Vsx.Standard;
using Xunit;
using CamLibrary = SELDALOR.Micro800CamLibrary.Micro800CamLibrary;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The device catalog, the revision choice, the document manager that opens controller
    /// projects, and the controller project library.
    /// </summary>
    [Collection("Package")]
    public class CatalogTests
    {
        /// <summary>
        /// Shared by every test in the "Package" collection; its package object is passed to each
        /// library and document manager the tests create.
        /// </summary>
        private readonly PackageFixture fixture;

        /// <summary>
        /// xUnit injects the collection fixture. Tests in one collection run one after another,
        /// which these tests need because they share singletons.
        /// </summary>
        public CatalogTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The unique key joins the key and the major revision with a slash, so two revisions of
        /// one catalog name get different keys. For example, Product("2080-LC50-24QWB", 310, 12)
        /// has the unique key "2080-LC50-24QWB/12". The minor revision is always 0, and the vendor
        /// and device type are fixed.
        /// </summary>
        private static CIPProductID Product(string key, ushort code, ushort major)
        {
            return new CIPProductID { Name = key, DisplayName = key, UniqueKey = key + "/" + major, VendorID = 1, DeviceType = 14, ProductCode = code, Revision = new MajorMinorRevision(major, 0) };
        }

        private static string NewFolder()
        {
            // A GUID in "N" format (32 hex digits, no dashes) names each folder, so tests never
            // share a folder and leftovers from earlier runs don't get in the way. The folders are
            // not deleted afterwards.
            string path = Path.Combine(Path.GetTempPath(), "Micro800Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        // ---- I1-I4: the catalog ----

        [Fact]
        public void CatalogItemShowsItsControllerAndPointsAtItsCachedTemplate()
        {
            CIPProductID id = Product("2080-LC20-20QWB", 301, 12);
            // Maps this product's unique key to the template folder "Micro820". The entry stays in
            // the map after the test.
            SuperTDB.Instance.TemplateFiles[id.UniqueKey] = "Micro820";
            var info = new ControllerInfo(id.DisplayName) { Description = "20 I/O controller", Keywords = "LC20" };
            info.SupportedProjectVersions.Add(new Version(12, 0));
            // The controller info is in the installed list only while the item is built. The
            // description, keyword and version assertions below, made after it is removed, expect
            // the values the item took at construction.
            Micro800ControllerInfoCollector.InstalledControllers.Add(info);

            // The workbench's template cache holds the template shipped with the package.
            var item = new CcwDeviceCatalog.CcwDeviceCatalogItem(id, new CCWBrowserItemDependency());
            Micro800ControllerInfoCollector.InstalledControllers.Remove(info);
            // Two folders above the catalog assembly's folder, then the template cache path, then
            // the folder name registered for this product.
            string templateRoot = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(CcwDeviceCatalog).Assembly.Location)), @"Templates\ProjectTemplatesCache\Fenlevio Automation") + @"\Micro820";
            Directory.CreateDirectory(templateRoot);
            // Copies the template from the source tree, found by SourceFolder. The overwrite flag
            // keeps reruns from failing when the file already exists. The item was built before
            // this copy, yet FullPath is expected to point at the copied file.
            File.Copy(Path.Combine(SourceFolder(), "Templates", "ProjectTemplatesCache", "Fenlevio Automation", "Micro820", "Project.vstemplate"), Path.Combine(templateRoot, "Project.vstemplate"), true);

            Assert.Equal(templateRoot + @"\Project.vstemplate", item.FullPath);
            Assert.Equal("2080-LC20-20QWB", item.Name);
            Assert.Equal("2080-LC20-20QWB", item.CatalogName);
            Assert.Equal(id.UniqueKey, item.ItemDependencyKey);
            // The category is a caption key, a slash, then the template folder name.
            Assert.Equal("DeviceCatalogControllersCaption/Micro820", item.Category);
            Assert.Equal(typeof(CamLibrary), item.CamType);
            Assert.Equal("20 I/O controller", item.GetDescription(null));
            Assert.Equal("LC20", item.GetKeywords(null));
            Assert.Equal(new[] { new Version(12, 0) }, item.SupportedProjectVersion);
            // Reading CatalogItemData is expected to throw.
            Assert.Throws<NotImplementedException>(() => item.CatalogItemData);
        }

        [Fact]
        public void CatalogItemOfUnknownProductOrUncachedTemplateHasNoPath()
        {
            // Unknown product code: no template registered at all.
            var unknown = new CcwDeviceCatalog.CcwDeviceCatalogItem(Product("2080-UNKNOWN", 999, 1));
            // A template registered, but its folder is not in the cache.
            CIPProductID notCached = Product("2080-LC20-NOTCACHED", 302, 12);
            // "NoSuchTemplate" is registered, but no folder by that name exists in the cache.
            SuperTDB.Instance.TemplateFiles[notCached.UniqueKey] = "NoSuchTemplate";
            var missing = new CcwDeviceCatalog.CcwDeviceCatalogItem(notCached);

            Assert.Equal(string.Empty, unknown.FullPath);
            Assert.Equal(string.Empty, missing.FullPath);
            // An unknown product takes the generic controller style, which has no category.
            Assert.Equal("DeviceCatalogControllersCaption/", unknown.Category);
            Assert.NotNull(unknown.Image);
            Assert.Null(unknown.GetDescription(null));
            Assert.Empty(unknown.SupportedProjectVersion);
        }

        // ---- I5: dependency list ----

        [Fact]
        public void DependencyListGivesEveryControllerTheSameDependency()
        {
            // The product table holds two revisions of one controller and another controller.
            var table = SuperTDB.ControllerProductIDs.ToList();
            // Two revisions of one controller get different unique keys (".../10" and ".../12"),
            // so both appear in the list.
            CIPProductID rev10 = Product("2080-LC50-24QWB", 310, 10);
            CIPProductID rev12 = Product("2080-LC50-24QWB", 310, 12);
            CIPProductID other = Product("2080-LC20-20QWB", 301, 12);
            // The global list is replaced for this test. The snapshot taken just above lets the
            // finally block put the original entries back.
            SuperTDB.ControllerProductIDs.Clear();
            SuperTDB.ControllerProductIDs.AddRange(new[] { rev10, rev12, other });
            try
            {
                Dictionary<string, BrowserItemDependency> list = CcwDeviceCatalog.GetCatalogDependencyList();

                // Keys are expected in the same order as the product table.
                Assert.Equal(new[] { rev10.UniqueKey, rev12.UniqueKey, other.UniqueKey }, list.Keys);
                Assert.IsType<CCWBrowserItemDependency>(list[rev10.UniqueKey]);
                // Distinct leaving one value means every key holds an equal dependency object.
                Assert.Single(list.Values.Distinct());
            }
            finally
            {
                SuperTDB.ControllerProductIDs.Clear();
                SuperTDB.ControllerProductIDs.AddRange(table);
            }
        }

        // ---- E1: revision selector ----

        [Fact]
        public void RevisionSelectorListsNewestFirstAndGivesThePickedIndex()
        {
            // The revisions are given out of order (10, 12, 11), so the sort shows in the combo
            // box.
            var revisions = new List<CIPProductID> { Product("2080-LC50-24QWB", 310, 10), Product("2080-LC50-24QWB", 310, 12), Product("2080-LC50-24QWB", 310, 11) };
            bool latest = CCWPreferencesDataAccess.LatestFirmwareRevision;
            // Turned off so the always-latest check box starts unchecked. The old value is
            // restored in finally.
            CCWPreferencesDataAccess.LatestFirmwareRevision = false;
            try
            {
                using (var dialog = new ControllerRevisionSelector(revisions, 0))
                {
                    // Show, not ShowDialog, so the test keeps control and can click buttons
                    // without a modal loop blocking it.
                    dialog.Show();
                    var combo = Find<ComboBox>(dialog, "cbControllerRevision");
                    // The combo box holds the major revisions as ushort values, newest first.
                    Assert.Equal(new ushort[] { 12, 11, 10 }, combo.Items.Cast<ushort>());
                    Assert.Equal("2080-LC50-24QWB", Find<Label>(dialog, "lblControlllerName").Text);
                    // Every control shows whole inside the dialog (its layout comes from the .resx).
                    foreach (string name in new[] { "lblSelRev", "LblCataLogID", "lblControlllerName", "majorRevLbl", "cbControllerRevision", "cbAlwaysUseLatest", "btnOK", "btnCancel", "buttonHelp" })
                    {
                        Control control = Find<Control>(dialog, name);
                        // Maps the control's client area to screen coordinates and then into the
                        // dialog's client coordinates, so controls nested in containers are
                        // checked against the dialog itself.
                        var bounds = dialog.RectangleToClient(control.RectangleToScreen(control.ClientRectangle));
                        // The control name is the failure message, so a failed check says which
                        // control is clipped, hidden or too narrow.
                        Assert.True(control.Visible && dialog.ClientRectangle.Contains(bounds) && control.Width >= control.PreferredSize.Width, name);
                    }

                    // In the sorted order 12, 11, 10, index 1 is revision 11.
                    combo.SelectedIndex = 1;
                    Find<Button>(dialog, "btnOK").PerformClick();

                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    Assert.Equal(1, dialog.SelectedIndex);
                    // The caller's own list was sorted the same way, so the index picks revision 11.
                    Assert.Equal(11, revisions[dialog.SelectedIndex].Revision.MajorRev);
                }
            }
            finally
            {
                CCWPreferencesDataAccess.LatestFirmwareRevision = latest;
            }
        }

        [Fact]
        public void AlwaysLatestChoiceIsStoredAtOnceEvenWhenTheDialogIsCancelled()
        {
            // Two revisions; 0 is the selected index passed in, and SelectedIndex is still 0 after
            // Cancel.
            var revisions = new List<CIPProductID> { Product("2080-LC50-24QWB", 310, 10), Product("2080-LC50-24QWB", 310, 12) };
            bool latest = CCWPreferencesDataAccess.LatestFirmwareRevision;
            CCWPreferencesDataAccess.LatestFirmwareRevision = false;
            try
            {
                using (var dialog = new ControllerRevisionSelector(revisions, 0))
                {
                    dialog.Show();
                    var always = Find<CheckBox>(dialog, "cbAlwaysUseLatest");
                    Assert.False(always.Checked);

                    // Ticking the box writes the preference at once, before either OK or Cancel is
                    // pressed.
                    always.Checked = true;
                    Assert.True(CCWPreferencesDataAccess.LatestFirmwareRevision);

                    // The help button records its topic, which the test reads back through
                    // LastHelpTopic.
                    Find<Button>(dialog, "buttonHelp").PerformClick();
                    Assert.Equal("ControllerRevisionSelectorCtrl", FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.LastHelpTopic);

                    // Cancel leaves the stored preference as it is and keeps the selected index at
                    // its starting value of 0.
                    Find<Button>(dialog, "btnCancel").PerformClick();
                    Assert.True(CCWPreferencesDataAccess.LatestFirmwareRevision);
                    Assert.Equal(0, dialog.SelectedIndex);
                }
            }
            finally
            {
                CCWPreferencesDataAccess.LatestFirmwareRevision = latest;
            }
        }

        // ---- K3: document manager ----

        [Fact]
        public void DocumentManagerOpensAControllerProjectOfTheWorkbenchsVersionIntoTheControllerLibrary()
        {
            // The engine version is a static value. It is saved here and put back in finally.
            // KnownController adds a product that finally removes again.
            Version engine = VersioningUtility.CAMEngineVersion;
            CIPProductID known = KnownController();
            try
            {
                // The engine version equals the project version, so the project opens with no
                // refusal and no backup.
                VersioningUtility.CAMEngineVersion = new Version(12, 1, 3);
                FileInfo file = ProjectFile("2080-LC30-16AWB", new Version(12, 1, 3));
                var manager = new Isa5DocumentManagerExpress(fixture.Package);

                var library = manager.GetProject(file);

                Assert.IsType<CamLibrary>(library);
                // CreateLibrary, called directly, also gives the controller library type.
                Assert.IsType<CamLibrary>(manager.CreateLibrary(fixture.Package));
                // The library keeps the path of the file it was opened from.
                Assert.Equal(file.FullName, library.ProjectFile.FullName);
            }
            finally
            {
                VersioningUtility.CAMEngineVersion = engine;
                SuperTDB.ControllerProductIDs.Remove(known);
            }
        }

        [Fact]
        public void DocumentManagerRefusesNewerProjectsBacksUpOlderOnesAndRejectsProjectsWithoutTemplate()
        {
            Version engine = VersioningUtility.CAMEngineVersion;
            // The command-line flag decides where the backup notice goes, so it is saved and
            // restored too.
            bool commandLine = DteCommandLineFlags.IsCommandExecutedFromCommandLine;
            CIPProductID known = KnownController();
            try
            {
                VersioningUtility.CAMEngineVersion = new Version(12, 1, 3);
                // Gives version 11.1.1 the name "V11", which becomes the backup folder suffix
                // "_Backup_V11".
                CCWVersionConfigParse.AddVersion(new Version(11, 1, 1), "V11");
                var manager = new Isa5DocumentManagerExpress(fixture.Package);

                // Newer than the workbench: refused, nothing backed up.
                FileInfo newer = ProjectFile("2080-LC30-16AWB", new Version(13, 0, 0));
                // 13.0.0 is newer than the engine's 12.1.3, so GetProject returns null and shows
                // the too-high message key.
                Assert.Null(manager.GetProject(newer));
                Assert.Equal("GeneralUtilitiesProjectDBVersionTooHighMessage", CCWMessageBox.LastMessage);

                // A workbench version with a zero minor number is checked all the same.
                VersioningUtility.CAMEngineVersion = new Version(12, 0, 3);
                // 13.0.0 is still newer than 12.0.3, so the project is refused the same way.
                Assert.Null(manager.GetProject(newer));
                VersioningUtility.CAMEngineVersion = new Version(12, 1, 3);

                // Older: the solution folder is backed up beside itself, then the project opens;
                // a second backup takes the next free name.
                FileInfo older = ProjectFile("2080-LC30-16AWB", new Version(11, 1, 1));
                // The file sits in Solution/Controller/Project, so two parents up from its folder
                // is the Solution folder.
                DirectoryInfo solution = older.Directory.Parent.Parent;
                Assert.NotNull(manager.GetProject(older));
                // The backup is a sibling of the Solution folder, named Solution_Backup_V11, and
                // holds a copy of the whole tree.
                Assert.True(File.Exists(Path.Combine(solution.Parent.FullName, solution.Name + "_Backup_V11", "Controller", "Controller.acfproj")));
                Assert.Equal("VersionBackUpMessage", CCWMessageBox.LastMessage);
                // With the command-line flag set, the backup notice goes to the error list as one
                // new entry instead of a message box.
                DteCommandLineFlags.IsCommandExecutedFromCommandLine = true;
                int errors = ErrorListWindowUtility.Entries.Count;
                Assert.NotNull(manager.GetProject(older));
                // The first backup name is taken, so the second gets "(2)" appended.
                Assert.True(Directory.Exists(Path.Combine(solution.Parent.FullName, solution.Name + "_Backup_V11(2)")));
                Assert.Equal("VersionBackUpMessage", ErrorListWindowUtility.Entries.Last().Message);
                Assert.Equal(errors + 1, ErrorListWindowUtility.Entries.Count);

                // An older version the workbench has no name for: refused, no backup.
                FileInfo unnamed = ProjectFile("2080-LC30-16AWB", new Version(10, 0, 1));
                // Version 10.0.1 has no registered name, so the project is refused.
                Assert.Null(manager.GetProject(unnamed));
                // Three parents up is the GUID folder holding Solution. No backup folder was made
                // beside it.
                Assert.Empty(Directory.GetDirectories(unnamed.Directory.Parent.Parent.Parent.FullName, "Solution_Backup*"));

                // A device whose product has no cached template, or no known product: rejected.
                SuperTDB.Instance.TemplateFiles.Remove("2080-LC30-NOTEMPLATE");
                // The product id has a unique key but no template folder mapped to it.
                SuperTDB.ControllerProductIDs.Add(new CIPProductID { Name = "2080-LC30-NOTEMPLATE", UniqueKey = "2080-LC30-NOTEMPLATE" });
                // Showing an empty message resets LastMessage, so the next assertion proves that
                // GetProject set the invalid-device key.
                CCWMessageBox.Show(string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
                Assert.Null(manager.GetProject(ProjectFile("2080-LC30-NOTEMPLATE", new Version(12, 1, 3))));
                Assert.Equal("GeneralUtilitiesInvalidDevice", CCWMessageBox.LastMessage);
                // A device name that no product matches is refused as well.
                Assert.Null(manager.GetProject(ProjectFile("9999-UNKNOWN", new Version(12, 1, 3))));
            }
            finally
            {
                VersioningUtility.CAMEngineVersion = engine;
                DteCommandLineFlags.IsCommandExecutedFromCommandLine = commandLine;
                // RemoveAll matches by name because the added id was never kept in a variable.
                SuperTDB.ControllerProductIDs.RemoveAll(id => id.Name == "2080-LC30-NOTEMPLATE");
                SuperTDB.ControllerProductIDs.Remove(known);
            }
        }

        // A controller the workbench knows, with its template in the cache.
        private static CIPProductID KnownController()
        {
            // Each call adds one more product entry, so every caller removes it in finally. The
            // "Micro830" template mapping stays in the map.
            CIPProductID id = Product("2080-LC30-16AWB", 320, 12);
            SuperTDB.ControllerProductIDs.Add(id);
            SuperTDB.Instance.TemplateFiles[id.UniqueKey] = "Micro830";
            return id;
        }

        // A solution folder <solution>/Controller/Controller.acfproj with the project's file in
        // <solution>/Controller/Project/, listing its one device.
        private FileInfo ProjectFile(string deviceName, Version version)
        {
            // Lays out <guid>/Solution/Controller/Project under a fresh temp folder.
            string controller = Path.Combine(NewFolder(), "Solution", "Controller");
            Directory.CreateDirectory(Path.Combine(controller, "Project"));
            // A minimal project file gives SetCAMProjectVersion a document to write the version
            // into.
            File.WriteAllText(Path.Combine(controller, "Controller.acfproj"), "<Project />");
            VersioningUtility.SetCAMProjectVersion(Path.Combine(controller, "Controller.acfproj"), version);
            string file = Path.Combine(controller, "Project", "Controller.isa");
            // The device name is on the project file's first line, and the document manager looks
            // it up in the product list.
            File.WriteAllText(file, deviceName + Environment.NewLine);
            return new FileInfo(file);
        }

        // ---- K4: the controller project library ----

        [Fact]
        public void WiringNamesTellPlugInExpansionAndEmbeddedPoints()
        {
            // The I/O module keeper the package uses; no expansion module is configured.
            Assert.NotNull(CCWModuleKeeper.Instance);
            // No expansion module is configured, so slot numbers alone decide the names.
            var library = new CamLibrary(fixture.Package);

            // The expected names map the IX, QW and QX prefixes to DI, AO and DO, and pad the
            // point number to two digits (5 becomes 05). The slot number 102 gives P2, 101 gives
            // P1 and 50 gives EM.
            Assert.Equal("_IO_P2_DI_05", library.MakeNameFromWiringProtocol("%IX102.3.5"));
            Assert.Equal("_IO_P1_AO_12", library.MakeNameFromWiringProtocol("%QW101.0.12"));
            Assert.Equal("_IO_EM_DO_00", library.MakeNameFromWiringProtocol("%QX50.1.0"));
            // Expansion slot 1 with no expansion module configured: a plain point.
            Assert.Equal("_IO_X1_DI_03", library.MakeNameFromWiringProtocol("%IX201.0.3"));
            // Without a complex number the workbench names the point.
            Assert.Equal("_IO_IX_1_03", library.MakeNameFromWiringProtocol("%IX1.3"));
            // An address without the leading "%" is expected to throw.
            Assert.Throws<ArgumentException>(() => library.MakeNameFromWiringProtocol("I1.3"));
        }

        [Fact]
        public void DebugLaunchTakesTheControllerOnlineOrOffline()
        {
            // The connected controller is a singleton, so its selected path and online state are
            // saved and restored.
            ConnectedController controller = ConnectedController.Instance;
            string path = controller.SelectedPath;
            bool online = controller.IsOnline;
            try
            {
                var library = new CamLibrary(fixture.Package);
                controller.GoOffline();
                // Chooses an Ethernet path to the loopback address while the controller is
                // offline.
                controller.SetSelectedPath(@"ETH-1\127.0.0.1");

                // From offline, the first call takes the controller online and the second takes it
                // offline again, so each call switches the state.
                library.OnBeforeDebugLaunch();
                Assert.True(controller.IsOnline);

                library.OnBeforeDebugLaunch();
                Assert.False(controller.IsOnline);
            }
            finally
            {
                controller.GoOffline();
                controller.SetSelectedPath(path);
                // Goes back online only if the controller was online before the test.
                if (online)
                {
                    controller.GoOnline(UserAction.Undefined);
                }
            }
        }

        [Fact]
        public void ValidateProjectReportsTypeVersionThenDeviceThenFile()
        {
            // The current product id is saved because the test replaces it several times.
            CIPProductID product = SuperTDB.Instance.ProductID;
            CIPProductID known = KnownController();
            try
            {
                // The project file starts out valid, so the first call checks a project with no
                // faults.
                var library = new CamLibrary(fixture.Package) { ProjectFileValid = true };
                string message;
                int flag;
                SuperTDB.Instance.ProductID = known;

                // On success the flag is 0 and the given software version is kept in
                // CCWSoftwareVersion.
                Assert.True(library.ValidateProject("22.0", out message, out flag));
                Assert.Equal(0, flag);
                Assert.Equal("22.0", library.CCWSoftwareVersion);

                // A type version error comes first, and is reported once.
                library.TypeVersionException = new CCWTypeVersionException(CCWTypeVersionException.GUID_Manifest, "9");
                library.ValidateProjectMessage = "type version";
                // Flag 1 means a type version error. The message is taken from
                // ValidateProjectMessage, and the exception is cleared so the next call does not
                // report it again.
                Assert.False(library.ValidateProject("22.0", out message, out flag));
                Assert.Equal(1, flag);
                Assert.Equal("type version", message);
                Assert.Null(library.TypeVersionException);

                // Then the controller: none, or one the workbench does not know.
                SuperTDB.Instance.ProductID = new CIPProductID { UniqueKey = "9999-UNKNOWN" };
                // Flag 2 covers a product the workbench does not know, and also a null product
                // just below.
                Assert.False(library.ValidateProject("22.0", out message, out flag));
                Assert.Equal(2, flag);
                Assert.Equal("GeneralUtilitiesInvalidDevice", message);
                SuperTDB.Instance.ProductID = null;
                Assert.False(library.ValidateProject("22.0", out message, out flag));
                Assert.Equal(2, flag);

                // Then the project file; its message is handed out once.
                SuperTDB.Instance.ProductID = known;
                // Flag 3 is the project file check. It is reached only once the type version and
                // the device pass.
                library.ProjectFileValid = false;
                library.ValidateProjectMessage = "bad file";
                Assert.False(library.ValidateProject("22.0", out message, out flag));
                Assert.Equal(3, flag);
                Assert.Equal("bad file", message);
                // The message is cleared after it has been returned once.
                Assert.Null(library.ValidateProjectMessage);
            }
            finally
            {
                SuperTDB.Instance.ProductID = product;
                SuperTDB.ControllerProductIDs.Remove(known);
            }
        }

        [Fact]
        public void SaveIsAnnouncedBeforeTheProjectIsSaved()
        {
            // Starts dirty so the test can see when the flag is cleared compared with the event.
            var library = new CamLibrary(fixture.Package) { IsDirty = true };
            var seen = new List<string>();
            // Records the property name and whether the library was still dirty when each event
            // fired.
            library.PropertyChanged += (s, e) => seen.Add(e.PropertyName + (library.IsDirty ? " dirty" : " saved"));
            FileInfo file = new FileInfo(Path.Combine(NewFolder(), "Controller.isa"));

            library.Save(file);

            // Exactly one event fires, and it fires while the library is still dirty, so listeners
            // hear of the save before the flag is cleared.
            Assert.Equal(new[] { "Micro800CamLibrary.SaveProject dirty" }, seen);
            Assert.False(library.IsDirty);
            Assert.Equal(file.FullName, library.ProjectFile.FullName);
        }

        [Fact]
        public void VariableConsumerNamesTheFunctionVariablesAndLeavesTheListenerOnDispose()
        {
            // Saves the registered shell utilities, if any, so they can be put back after the fake
            // is used.
            object before = CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities);
            var shell = new ShellUtilities();
            shell.Variables.Add(new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5ChannelVariable { Name = "Counter" });
            shell.Variables.Add(new ISaGRAF.ISaGRAF5.DeviceManagement.Isa5ChannelVariable { Name = "Limit" });
            // Replaces the shell utilities service with the fake, which holds two variables.
            CCWSingleton.Instance.AddServiceProvider(CCWSingleton.Provider_CCWShellUtilities, shell);
            try
            {
                var library = new CamLibrary(fixture.Package);
                // Building the library registers it with the shell utilities as an event listener.
                Assert.Contains(library, shell.Listeners);

                // The names come back in the fake symbol table's order.
                Assert.Equal(new[] { "Counter", "Limit" }, library.GetReferencedVariableName());

                library.Dispose();
                // Dispose unregisters the library from the listener list.
                Assert.DoesNotContain(library, shell.Listeners);
            }
            finally
            {
                CCWSingleton.Instance.RemoveServiceProvider(CCWSingleton.Provider_CCWShellUtilities);
                // Puts the earlier provider back only if one existed. Otherwise the service stays
                // unregistered.
                if (before != null)
                {
                    CCWSingleton.Instance.AddServiceProvider(CCWSingleton.Provider_CCWShellUtilities, before);
                }
            }

            // Without the shell utilities there is nothing to name.
            if (before == null)
            {
                // Runs only when no provider existed before the test, since only then is the
                // service now unregistered; with no shell utilities the library returns null.
                Assert.Null(new CamLibrary(fixture.Package).GetReferencedVariableName());
            }
        }

        // ---- K5: factory ----

        [Fact]
        public void LibraryHandsOutOneFactoryThatMakesBuildableConfigurations()
        {
            var library = new CamLibrary(fixture.Package);
            var configuration = new ProjectConfiguration();

            // The factory is obtained through the library's GetService, using the generic factory
            // interface as the service type.
            var factory = (IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration>)library.GetService(typeof(IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration>));
            BuildableProjectConfiguration part = factory.CreatePart(configuration);

            Assert.IsType<CCWBuildableProjectConfiguration>(part);
            Assert.Same(configuration, part.ProjectConfiguration);
            // Each CreatePart call builds a new configuration object, wrapping the configuration
            // passed in.
            Assert.NotSame(part, factory.CreatePart(configuration));
            // GetService gives back the same factory instance each time it is asked.
            Assert.Same(factory, library.GetService(typeof(IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration>)));
        }

        private static T Find<T>(Control parent, string name)
            where T : Control
        {
            // Searches all nested children. Single throws unless exactly one control has the name,
            // and the cast throws if it is of another type.
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static string SourceFolder()
        {
            // Walks up from the test's base folder until it reaches the one whose src folder
            // contains Templates.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Templates")))
            {
                dir = dir.Parent;
            }

            return Path.Combine(dir.FullName, "src");
        }

        // The shell utilities as the workbench offers them: the symbol table's variables and the
        // listeners registered for its events.
        private sealed class ShellUtilities : ICCWShellUtilities, ISymbolTableUtils
        {
            public List<IAcfVariable> Variables { get; } = new List<IAcfVariable>();

            public List<object> Listeners { get; } = new List<object>();

            /// <summary>
            /// The fake is its own symbol table helper.
            /// </summary>
            public ISymbolTableUtils SymbolTableUtils => this;

            /// <summary>
            /// Ignores the symbol table class and returns every variable in the list.
            /// </summary>
            public IEnumerable<IAcfVariable> GetSymbolTableVariable(SymbolTableClasses symbolTableClass) => Variables;

            public string GetMicro800ProjectPath() => null;

            /// <summary>
            /// Registering and unregistering only change the Listeners list, which the tests
            /// inspect directly.
            /// </summary>
            public void RegisterToEventListener(object consumer) => Listeners.Add(consumer);

            public void UnregisterFromEventListener(object consumer) => Listeners.Remove(consumer);
        }
    }
}
