/*
 * Main builds a Host around a new CcwVsxPackage and initializes it, then makes sure the command
 * set is registered. It lists which ids from 0x1000 to 0x3FFF have commands and builds a small
 * in-memory project tree that the host opens as a solution. Each command-line argument is then
 * looked up, invoked only when it is visible and enabled, and followed by the state of the
 * ConnectedController singleton. Each stage catches and prints its own failure, so later stages
 * still run after an earlier one stops.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using Microsoft.VisualStudio.Shell;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Micro800CamLibrary;
using SELDALOR.Micro800Controller;
using SELDALOR.Vsx;
using WorkbenchHost;

// Does the host's part: creates the package, hands it the shell's stand-in services, initializes
// it, opens a solution with one controller project, then runs the menu commands whose ids are
// given on the command line (hexadecimal with 0x, or decimal) and prints what each did.
internal static class Program
{
    private static int Main(string[] args)
    {
        var package = new CcwVsxPackage();
        var host = new Host(package);
        // Initialize returns the exception that stopped it rather than throwing, or null when
        // every step ran.
        Exception stop = host.Initialize();
        if (stop == null)
        {
            Console.WriteLine("package initialized");
        }
        else
        {
            // Under Mono the SDK's ServiceProvider.GetService needs WPF, which is missing here;
            // Initialize stops at the first step that asks it for a service.
            string step = new StackTrace(stop, false).GetFrames()
                .Select(f => f.GetMethod())
                .Where(m => m != null && m.DeclaringType == typeof(CcwVsxPackage))
                .Select(m => m.Name)
                .FirstOrDefault() ?? "Initialize";
            // StackTrace frames run from the throwing frame outward, so the step printed is the
            // package method nearest the throw; with no package frame on the stack it reads
            // "Initialize".
            Console.WriteLine("package initialized up to {0}: {1}: {2}", step, stop.GetType().Name, stop.Message);
        }

        try
        {
            // Command id 4096 (0x1000) is a probe: if it is already registered, Initialize got as
            // far as joining the commands, and they are not joined a second time.
            if (host.Commands.FindCommand(new System.ComponentModel.Design.CommandID(GuidList.GuidControllerDeviceMenuCmdSet, 4096)) == null)
            {
                // The package's last step: its commands join its own menu command service.
                Micro800MenuCommandService.Instance.InitializeCommands(host.Commands);
                Console.WriteLine("commands joined to the package's menu command service");
            }
        }
        catch (TypeInitializationException e)
        {
            // The command service's toolbar pictures are COM pictures, and Mono has no COM.
            Console.WriteLine("menu command service not created: {0}: {1}", e.InnerException.GetType().Name, e.InnerException.Message);
        }

        // Enumerable.Range takes a start and a count, so this scans 0x1000 through 0x3FFF (0x1000
        // + 0x3000 - 1); registered ids outside that range are not listed.
        var ids = Enumerable.Range(0x1000, 0x3000)
            .Where(id => host.Commands.FindCommand(new System.ComponentModel.Design.CommandID(GuidList.GuidControllerDeviceMenuCmdSet, id)) != null)
            .Select(id => "0x" + id.ToString("X4")).ToList();
        Console.WriteLine("commands registered ({0}): {1}", ids.Count, string.Join(" ", ids));

        string projectPath = Path.Combine(Path.GetTempPath(), "Micro800Example", "Controller");
        // CreateDirectory does nothing when the folder already exists, so repeated runs reuse it.
        Directory.CreateDirectory(projectPath);
        var library = new Micro800CamLibrary(package);
        // Parent is set on each child and each child is also added to its parent's collection, so
        // the tree can be walked both upward and downward before it is opened.
        var device = new Isa5Configuration { Name = "Controller", Parent = library };
        var resource = new Isa5Resource { Name = "Resource", Parent = device };
        device.Resources.Add(resource);
        library.Configurations.Add(device);
        // The connection path and device context are set ahead of OpenProject, so they are in
        // place when the package reacts to the opened solution.
        ConnectedController.Instance.SetSelectedPath("AB_ETHIP-1\\127.0.0.1");
        Micro800Utility.CurrentDeviceContext = DeviceContext.Micro800;
        try
        {
            var product = new FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase.CIPProductID { Name = "2080-LC30-24QWB", UniqueKey = "2080-LC30-24QWB", VendorID = 1, DeviceType = 14, ProductCode = 200 };
            host.OpenProject("Controller", library, device, resource, projectPath, product);
            Console.WriteLine("solution opened with project Controller ({0})", projectPath);
            // Device info is read only after OpenProject returns; an exception from opening or
            // from these reads goes to the catch below, and the command loop still runs.
            var deviceInfo = FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.DeviceInfo.Instance;
            Console.WriteLine("device info loaded: {0} {1} ({2}); project file valid: {3}; download hook: {4}",
                deviceInfo.ProductID.UniqueKey, deviceInfo.Name, deviceInfo.PersistenceFileName, library.ProjectFileValid,
                library.TargetExecution.Download.CustomInvoke == null ? "none" : library.TargetExecution.Download.CustomInvoke.GetType().Name);
        }
        catch (Exception e)
        {
            Console.WriteLine("solution opened; the package's reaction stopped: {0}: {1}", e.GetType().Name, e.Message);
        }

        foreach (string arg in args)
        {
            // NumberStyles.HexNumber does not accept a "0x" prefix, so it is cut off first:
            // "0x1000" gives 4096, and "4100" is read as decimal 4100. An argument that parses
            // neither way throws FormatException, which nothing here catches.
            int id = arg.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(arg.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(arg, CultureInfo.InvariantCulture);
            // Query gives null for an id with no registered command.
            OleMenuCommand command = host.Query(GuidList.GuidControllerDeviceMenuCmdSet, id);
            if (command == null)
            {
                Console.WriteLine("0x{0:X4}: no such command", id);
                continue;
            }

            Console.Write("0x{0:X4}: visible={1} enabled={2} checked={3}", id, command.Visible, command.Enabled, command.Checked);
            // Invoking only a visible, enabled command matches what a user could actually click in
            // the menu.
            if (command.Visible && command.Enabled)
            {
                try
                {
                    host.Invoke(GuidList.GuidControllerDeviceMenuCmdSet, id);
                    Console.Write(" -> invoked");
                }
                catch (Exception e)
                {
                    // When the exception wraps an inner one, the inner message is printed, since
                    // it names the actual cause.
                    Console.Write(" -> stopped: {0}: {1}", e.GetType().Name, (e.InnerException ?? e).Message);
                }
            }
            else
            {
                Console.Write(" -> not invoked");
            }

            // The controller is read after every command, so each output line shows the state that
            // command left behind.
            ConnectedController controller = ConnectedController.Instance;
            Console.WriteLine("; controller {0}, mode {1}, image {2}", controller.IsOnline ? "online" : "offline", controller.GetCurrentControllerMode(), controller.RunningImageInfo == null ? "none" : controller.RunningImageInfo.ToString());
        }

        return 0;
    }
}
