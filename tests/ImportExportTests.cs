/*
 * Tests in the shared package collection check that the package's annexed-file port packs a
 * controller configuration's datalog and recipe XML files into an export session, and that import
 * writes those files back. Import also restores a further XML file and the configuration name. The
 * tests also cover the workbench utility helpers, the config data accessor that routes items
 * across module accessors, the VA resolver over the project database, and the debug console that
 * forwards trace output to an output pane. The port tests start from OpenProjectWithFiles, which
 * opens a project, writes the two files, adds datalog and recipe objects to the DeviceInfo
 * singleton and registers the project with the port. Because DeviceInfo outlives a test, each of
 * those tests removes the objects again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DLGRCP;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.DistributedComponents;
using SELDALOR.CCWShellUtilities;
using SELDALOR.DataAccessor;
using SELDALOR.Micro800.Globalization;
using SELDALOR.Micro800Controller;
using WorkbenchHost;
using Xunit;

namespace SELDALOR.Vsx.Tests
{
    /// <summary>
    /// The project's files travel with a configuration as annexed data of the package's port; and
    /// the helpers and parts that nothing starts yet.
    /// </summary>
    [Collection("Package")]
    public class ImportExportTests
    {
        /// <summary>
        /// The collection's shared fixture: it opens controller projects and exposes the package,
        /// and what it sets up stays in place for the later tests of the collection.
        /// </summary>
        private readonly PackageFixture fixture;

        public ImportExportTests(PackageFixture fixture)
        {
            this.fixture = fixture;
        }

        // A controller project whose datalog and recipe configurations are XML files in its folder.
        private IAcfConfiguration OpenProjectWithFiles(string name, out AnnexedFilePort port, out DLGRCP_Manager datalog, out DLGRCP_Manager recipe)
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            var library = fixture.OpenControllerProject(name, out project);
            // Taken after the project is opened, so this is the device of the project just opened.
            IAcfConfiguration device = Micro800Utility.GetMicro800Device();

            // The datalog and recipe files live in the opened project's folder; the VA paths are
            // only set, not written.
            string folder = Micro800Utility.Micro800ProjectPath;
            datalog = new DLGRCP_Manager { XmlConfigFilePath = Path.Combine(folder, "Datalog.xml"), VAFilePath = Path.Combine(folder, "Datalog.va") };
            recipe = new DLGRCP_Manager { XmlConfigFilePath = Path.Combine(folder, "Recipe.xml"), VAFilePath = Path.Combine(folder, "Recipe.va") };
            // Small files with one set each, so a test can compare packed bytes or restored text
            // against them.
            File.WriteAllText(datalog.XmlConfigFilePath, "<Datalog><Set Name=\"Temperatures\"/></Datalog>");
            File.WriteAllText(recipe.XmlConfigFilePath, "<Recipe><Set Name=\"Bread\"/></Recipe>");
            // The port reaches the files only through these objects in the shared DeviceInfo list;
            // they stay there until RemoveFeatureObjects runs.
            DeviceInfo.Instance.Objects.Add(new DatalogObject { DLG_Manager = datalog });
            DeviceInfo.Instance.Objects.Add(new RecipeObject { RCP_Manager = recipe });

            // The package registered its port as a service; the framework adds each loaded project.
            port = (AnnexedFilePort)((IServiceProvider)fixture.Package).GetService(typeof(AnnexedFilePort));
            // The port is told of the project the same way the import test later registers a
            // second one.
            port.AddProject(project);
            return device;
        }

        /// <summary>
        /// Undoes OpenProjectWithFiles on the shared DeviceInfo singleton by removing every datalog
        /// and recipe object. ToList copies the matches first, so the removals do not change the
        /// collection while the query still enumerates it.
        /// </summary>
        private static void RemoveFeatureObjects()
        {
            foreach (var configObject in DeviceInfo.Instance.Objects.Where(o => o is DatalogObject || o is RecipeObject).ToList())
            {
                DeviceInfo.Instance.Objects.Remove(configObject);
            }
        }

        /// <summary>
        /// Reads one byte-array property by name from the annexed payload. GetData deserializes the
        /// payload with a BinaryFormatter, and reflection finds the property, so the tests need no
        /// reference to the payload type. A part name that is not a property makes GetProperty
        /// return null and the call throw.
        /// </summary>
        private static byte[] Packed(IAcfAnnexedData annexed, string part)
        {
            object content = annexed.GetData(new BinaryFormatter());
            return (byte[])content.GetType().GetProperty(part).GetValue(content);
        }

        [Fact]
        public void ExportPacksTheDatalogAndRecipeFilesUnderThePortsGuid()
        {
            AnnexedFilePort port;
            DLGRCP_Manager datalog, recipe;
            IAcfConfiguration device = OpenProjectWithFiles("Bakery", out port, out datalog, out recipe);
            try
            {
                // The device itself is exported into the session first; the port then adds its
                // data to the same session.
                var session = new AcfExportSession();
                session.Export(device);

                // The port attaches one annexed-data entry to the device, carrying both files'
                // bytes.
                port.ExportAnnexedData(session, device);

                // Assert.Single fails unless the envelope holds exactly one annexed entry for the
                // device.
                IAcfAnnexedData annexed = Assert.Single(session.Envelope.GetAnnexedData(device));
                Assert.Equal(AnnexedFilePort.ServiceGuid, annexed.ServiceID);
                // The packed bytes must equal the file on disk byte for byte, so the port stores
                // the raw file content.
                Assert.Equal(File.ReadAllBytes(datalog.XmlConfigFilePath), Packed(annexed, "DatalogData"));
                Assert.Equal(File.ReadAllBytes(recipe.XmlConfigFilePath), Packed(annexed, "RecipeData"));

                // Saving to XML is suppressed only while the device info is written.
                Assert.False(MappingUtility.SkipSaveToFileDuringExport);
                // Both the global flag and the datalog manager's own flag are checked after
                // ExportAnnexedData has returned, and both must read false.
                Assert.False(datalog.SkipSaveToFileDuringExport);
            }
            finally
            {
                // Always runs, so the next test's DeviceInfo holds no datalog or recipe objects
                // from this one.
                RemoveFeatureObjects();
            }
        }

        [Fact]
        public void ExportEdges()
        {
            AnnexedFilePort port;
            DLGRCP_Manager datalog, recipe;
            IAcfConfiguration device = OpenProjectWithFiles("Smithy", out port, out datalog, out recipe);
            try
            {
                // A missing datalog file is packed as empty data; without a recipe object there is
                // no recipe data at all.
                File.Delete(datalog.XmlConfigFilePath);
                // Single also checks that OpenProjectWithFiles left exactly one recipe object to
                // remove.
                DeviceInfo.Instance.Objects.Remove(DeviceInfo.Instance.Objects.OfType<RecipeObject>().Single());
                var session = new AcfExportSession();
                // Any exception from the export is captured rather than thrown, so the assertions
                // below still inspect whatever was packed.
                Record.Exception(() => port.ExportAnnexedData(session, device));
                IAcfAnnexedData annexed = Assert.Single(session.Envelope.GetAnnexedData(device));
                // Assert.Empty needs a non-null array. The missing file therefore gives zero
                // bytes, while the missing recipe object below gives null.
                Assert.Empty(Packed(annexed, "DatalogData"));
                Assert.Null(Packed(annexed, "RecipeData"));

                // Only a configuration carries the port's data.
                IAcfResource resource = Micro800Utility.GetMicro800Resource();
                // The same session is reused; the device's entry stays, and nothing is added for
                // the resource.
                port.ExportAnnexedData(session, resource);
                Assert.Empty(session.Envelope.GetAnnexedData(resource));
            }
            finally
            {
                // Restores DeviceInfo even though the recipe object was already removed above.
                RemoveFeatureObjects();
            }
        }

        [Fact]
        public void ImportOfTheExportedConfigurationGivesTheFilesBack()
        {
            AnnexedFilePort port;
            DLGRCP_Manager datalog, recipe;
            IAcfConfiguration device = OpenProjectWithFiles("Dairy", out port, out datalog, out recipe);
            try
            {
                // A third file in the project folder; OpenProjectWithFiles does not create it, but
                // the round trip must restore it.
                string modbusFile = Path.Combine(Micro800Utility.Micro800ProjectPath, "MbSrvConf.xml");
                File.WriteAllText(modbusFile, "<Modbus><Map Address=\"40001\"/></Modbus>");
                // The configuration name travels with the exported data as well.
                DeviceInfo.Instance.UserDefinedConfigName = "Dairy line";
                // The original texts are kept to compare against after import.
                string datalogText = File.ReadAllText(datalog.XmlConfigFilePath);
                string recipeText = File.ReadAllText(recipe.XmlConfigFilePath);
                var export = new AcfExportSession();
                export.Export(device);
                port.ExportAnnexedData(export, device);
                // Every exported item is changed or deleted after the export. The assertions below
                // pass only if import rewrites each one from the envelope, and the deleted recipe
                // file shows that import recreates a missing file.
                File.WriteAllText(datalog.XmlConfigFilePath, "<Datalog/>");
                File.Delete(recipe.XmlConfigFilePath);
                File.WriteAllText(modbusFile, "<Modbus/>");
                DeviceInfo.Instance.UserDefinedConfigName = "Changed";

                // The import session reads the envelope filled by the export above.
                var import = new AcfImportSession(export.Envelope);
                // The first import goes into the device's own project.
                port.ImportAnnexedData(import, device, Micro800Utility.GetMicro800CamProject());

                // Each check compares against the text captured before the edits, not against what
                // was last written.
                Assert.Equal(datalogText, File.ReadAllText(datalog.XmlConfigFilePath));
                Assert.Equal(recipeText, File.ReadAllText(recipe.XmlConfigFilePath));
                Assert.Equal("<Modbus><Map Address=\"40001\"/></Modbus>", File.ReadAllText(modbusFile));
                Assert.Equal("Dairy line", DeviceInfo.Instance.UserDefinedConfigName);

                // Imported into another project, the controller replaces the project's own.
                ISaGRAF.Acf.Core.Authoring.AcfProject project;
                // Opening a second project makes it the current one; its library then owns the
                // import.
                var library = fixture.OpenControllerProject("Cheese", out project);
                port.AddProject(project);
                import = new AcfImportSession(export.Envelope);
                import.AddOwnerParameters(library).ImportedElements.Add(device);
                import.ImportParameterized();
                // The library, not the first project, is passed as the owner here.
                port.ImportAnnexedData(import, device, library);
                // Assert.Single fails if the library's own configuration were kept next to the
                // imported one. Assert.Same requires the very device object that was imported.
                Assert.Same(device, Assert.Single(library.Configurations));
            }
            finally
            {
                RemoveFeatureObjects();
            }
        }

        [Fact]
        public void OpeningAControllerProjectHandsTheUtilityHelpersOn()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            // Only opening the project happens here; the helpers are read afterwards.
            fixture.OpenControllerProject("Brewery", out project);

            // The target name equals the project name, and the persistence file is persist.ccwx in
            // the project folder.
            Assert.Equal("Brewery", ConnectedController.Instance.GetProjectTargetName());
            Assert.Equal(Micro800Utility.Micro800ProjectPath + "\\persist.ccwx", DeviceInfo.Instance.PersistenceFileName);
        }

        [Fact]
        public void UtilityEdges()
        {
            // Only the workbench's busy-upload counts as uploading.
            ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction = UserAction.CCWBusyUpload;
            // Both values are set on the shared controller singleton, so the action is reset to
            // Undefined afterwards.
            Assert.True(Utility.IsUploading());
            ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction = UserAction.Upload;
            Assert.False(Utility.IsUploading());
            ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction = UserAction.Undefined;

            // No device, no target name; no shell utilities, no CcwShellUtils.
            var device = Micro800Utility.Micro800Device;
            // The device is put back right after the check, so later tests still find it.
            Micro800Utility.Micro800Device = null;
            Assert.Null(Utility.GetTargetNameAsString());
            Micro800Utility.Micro800Device = device;
            // The shell-utilities provider is removed from the singleton; reading CcwShellUtils
            // then throws ArgumentNullException.
            FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWSingleton.Instance.RemoveServiceProvider(FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWSingleton.Provider_CCWShellUtilities);
            try
            {
                Assert.Throws<ArgumentNullException>(() => Utility.CcwShellUtils);
            }
            finally
            {
                // In finally, the same shell-utilities instance is registered again, so later
                // tests in the collection still find it.
                FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWSingleton.Instance.AddServiceProvider(FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons.CCWSingleton.Provider_CCWShellUtilities, SELDALOR.CCWShellUtilities.CCWShellUtilities.Instance);
            }
        }

        [Fact]
        public void ConfigDataAccessorRoutesEachItemToTheFirstModuleThatHasIt()
        {
            // One plug-in and one expansion accessor, with a null entry between them that the
            // routing must tolerate.
            var plugIn = new IOObjectUP(1);
            var expansion = new IOObjectExpansion(1);
            var accessor = new ConfigDataAccessor("Modules", new List<IConfigDataAccessor> { plugIn, null, expansion });

            // ModuleID is in both modules: the plug-in module, listed first, owns it.
            Assert.Equal(0, accessor.SetConfigItemValue("ModuleID", 7));
            // VendorID is routed the same way and returns 0 for success.
            Assert.Equal(0, accessor.SetConfigItemValue("VendorID", 1));
            // The plug-in module got 7 and the expansion module kept 0, so the search stops at the
            // first source that has the name.
            Assert.Equal((ushort)7, plugIn.ConfigElement.ModuleID);
            Assert.Equal((ushort)0, expansion.ConfigElement.ModuleID);
            // Reading follows the same route and returns the value as its ushort type.
            Assert.Equal((ushort)1, accessor.GetConfigItemValue("VendorID"));
            // The type reported is the type of the item in the source that has it, here byte.
            Assert.Equal(typeof(byte), accessor.GetConfigItemType("NumberOfInputChannels"));

            // The combined list is keyed 0 to Count-1 with no gaps, whatever the sources
            // contribute.
            var names = accessor.GetConfigItemNameList();
            Assert.Equal(Enumerable.Range(0, names.Count), names.Keys);
            Assert.Contains("SizeOfIOData", names.Values);
        }

        [Fact]
        public void ConfigDataAccessorEdges()
        {
            // A single plug-in source, so every call either hits it or finds nothing.
            var accessor = new ConfigDataAccessor("Modules", new List<IConfigDataAccessor> { new IOObjectUP(2) });

            // An unknown name: 1 on set, null on read.
            Assert.Equal(1, accessor.SetConfigItemValue("Baud", 9600));
            Assert.Null(accessor.GetConfigItemValue("Baud"));
            // An unknown name also has no type.
            Assert.Null(accessor.GetConfigItemType("Baud"));

            // The source's own error code comes back.
            Assert.Equal(1, accessor.SetConfigItemValue("NumberOfInputChannels", "many"));

            // No sources at all.
            var empty = new ConfigDataAccessor("None", null);
            // With a null source list, the name list is empty and a set returns 1, the same as for
            // an unknown name.
            Assert.Empty(empty.GetConfigItemNameList());
            Assert.Equal(1, empty.SetConfigItemValue("ModuleID", 1));
        }

        [Fact]
        public void VAResolverFindsTheCurrentResourceAndItsVariableAddresses()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Mill", out project);
            // The database path is the project folder joined with the resolver's database file
            // name.
            string database = Micro800Utility.Micro800ProjectPath + "\\" + VAResolver.projectDataBase;
            // The resolver matches the resource's name, in any case.
            HabProImport.HabProInvoke.AddVariable(database, "Other", "Speed", 0x10);
            // Written in upper case, yet it still matches the current resource, so the match
            // ignores case.
            HabProImport.HabProInvoke.AddVariable(database, "RESOURCE", "Speed", 0x2040);

            var resolver = new VAResolver();

            // Resolved from the current resource's row, as an unsigned value.
            Assert.Equal(0x2040u, resolver.GetVA("Speed"));
            // A name with no row resolves to 0 rather than failing.
            Assert.Equal(0u, resolver.GetVA("Missing"));
        }

        [Fact]
        public void VAResolverWithoutAProjectDatabaseResolvesEveryNameToZero()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Quarry", out project);

            var resolver = new VAResolver();

            // No database file was written for this project, so even a name that the previous test
            // found gives 0.
            Assert.Equal(0u, resolver.GetVA("Speed"));
        }

        [Fact]
        public void VAResolverEndsWhenTheDatabaseLacksTheCurrentResource()
        {
            ISaGRAF.Acf.Core.Authoring.AcfProject project;
            fixture.OpenControllerProject("Kiln", out project);
            string database = Micro800Utility.Micro800ProjectPath + "\\" + VAResolver.projectDataBase;
            // Only another resource has a row, so the current resource is absent from the
            // database.
            HabProImport.HabProInvoke.AddVariable(database, "Other", "Speed", 0x10);

            // Constructed on a worker task, so a resolver that kept searching fails the test after
            // the timeout instead of hanging it.
            var construction = System.Threading.Tasks.Task.Run(() => new VAResolver());

            // Wait returns false if construction takes longer than five seconds.
            Assert.True(construction.Wait(TimeSpan.FromSeconds(5)));
            // Once constructed, the resolver answers every name with 0.
            Assert.Equal(0u, construction.Result.GetVA("Speed"));
            Assert.Equal(0u, construction.Result.GetVA("Missing"));
        }

        [Fact]
        public void DebugConsoleWritesDebugAndTraceOutputToThePane()
        {
            // Collects each string the console writes to the pane, in call order.
            var written = new List<string>();
            // The pane is a transparent proxy of the output pane type; its OutputString calls go
            // to the delegate below.
            var pane = new AutomationObject(typeof(EnvDTE.OutputWindowPane));
            pane.Methods["OutputString"] = args => { written.Add((string)args[0]); return null; };
            // The console joins Debug.Listeners, which Trace shares, so output from both classes
            // reaches it.
            var console = new DebugConsole((EnvDTE.OutputWindowPane)pane.GetTransparentProxy());
            try
            {
                // Expected: WriteLine appends "\r\n", Write appends nothing, and after
                // SetNewLine(false) WriteLine appends "\n".
                Debug.WriteLine("first");
                Trace.Write("second");
                console.SetNewLine(false);
                Trace.WriteLine("third");

                Assert.Equal(new[] { "first\r\n", "second", "third\n" }, written);
            }
            finally
            {
                // Removed in finally, so later tests' debug output does not reach this pane.
                Debug.Listeners.Remove(console);
            }
        }
    }
}
