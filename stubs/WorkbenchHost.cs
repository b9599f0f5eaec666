// Stand-in for the host program (Visual Studio with the workbench loaded): it hands a package the shell's
// services, registers the tree node types it declares, initializes it the way siting does, and keeps
// the open solution, opening each project's tree.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Core.Rights;
using ISaGRAF.ISaGRAF5;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsMetadata;
using SELDALOR.CCWShellUtilities;
using SELDALOR.FeatureMatrix;

namespace WorkbenchHost
{
    public class Host
    {
        public Host(Package package)
        {
            Package = package;
            Shell = new VsShell();
            Solution = new AcfSolution();
            Styles = new AcfStyleManager();
            TreeNodes = new AcfTreeNodeService();
            Features = new CcwFeatureMatrixService();
            Application = new AutomationObject(typeof(EnvDTE80.DTE2), this.GetGlobalService);

            // Loading the workbench's own package makes the shell's automation object available
            // to the workbench's utilities.
            Shell.PackageLoading = guid =>
            {
                if (guid == Isa5Vsct.GuidISa5Pkg)
                {
                    FenlevioAutomation.ConnectedComponentsWorkbench.Utilities.Utility.ApplicationObject = (EnvDTE80.DTE2)Application.GetTransparentProxy();
                }
            };

            // The workbench's own package registers its stock styles before any other package
            // updates them.
            foreach (FieldInfo field in typeof(StylesIsa5).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Guid)))
            {
                Styles.RegisterStyle((Guid)field.GetValue(null), field.Name, string.Empty, (System.Drawing.Image)null);
            }
        }

        public Package Package { get; }

        public VsShell Shell { get; }

        public AcfSolution Solution { get; }

        public AcfStyleManager Styles { get; }

        public AcfTreeNodeService TreeNodes { get; }

        public CcwFeatureMatrixService Features { get; }

        public ISaGRAF.CCW.ClientBase.WbImportExportNotificationService ImportExportNotifications { get; } = new ISaGRAF.CCW.ClientBase.WbImportExportNotificationService();

        // The shell's automation object (DTE).
        public AutomationObject Application { get; }

        // The services the shell offers every package.
        public Dictionary<Type, object> GlobalServices { get; } = new Dictionary<Type, object>();

        private object GetGlobalService(Guid serviceGuid)
        {
            return GlobalServices.Where(s => s.Key.GUID == serviceGuid).Select(s => s.Value).FirstOrDefault();
        }

        public OleMenuCommandService Commands
        {
            get { return ((IServiceProvider)Package).GetService(typeof(IMenuCommandService)) as OleMenuCommandService; }
        }

        // Adds the shell's services to the package's own container, then calls the package's
        // Initialize: the shell's SetSite does the same, but needs WPF, which Mono lacks. Returns
        // what stopped Initialize, or null when it ran to its end.
        public Exception Initialize()
        {
            var container = (IServiceContainer)Package;
            // SVsShell and IVsShell share one Guid, so one entry serves both.
            container.AddService(typeof(SVsShell), Shell);
            container.AddService(typeof(IAcfSolution), Solution);
            container.AddService(typeof(IAcfStyleManager), Styles);
            container.AddService(typeof(IAcfTreeNodeService), TreeNodes);
            GlobalServices[typeof(SAcfFeatureMatrix)] = new AcfFeatureMatrix();
            container.AddService(typeof(SAcfFeatureMatrix), GlobalServices[typeof(SAcfFeatureMatrix)]);
            container.AddService(typeof(ICcwFeatureMatrixService), Features);
            container.AddService(typeof(ISaGRAF.CCW.ClientBase.IWbImportExportNotificationService), ImportExportNotifications);
            ComposeNodeStyles();
            RegisterNodeTypes();
            try
            {
                typeof(Package).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Package, null);
                return null;
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException;
            }
        }

        // The workbench registers the tree node types the package declares, each under its id,
        // then sets up their commands.
        private void RegisterNodeTypes()
        {
            var nodeTypes = Package.GetType().GetCustomAttributes<AcfTreeNodeTypeAttribute>()
                .Select(a => (AcfTreeNodeType)Activator.CreateInstance(a.NodeType)).ToList();
            nodeTypes.ForEach(t => TreeNodes.RegisterNodeType(t.NodeTypeId, t));
            nodeTypes.ForEach(t => t.InitCommands());
        }

        // The package composes its controller node styles with MEF over its own assembly. Under
        // Mono that scan stops at the assembly's WPF types (WPF does not run here), so the host
        // composes the same provider from the exported style types, before the package asks.
        private void ComposeNodeStyles()
        {
            Assembly assembly = Package.GetType().Assembly;
            Type styleType = assembly.GetType("SELDALOR.Vsx.IControllerNodeStyle");
            Type holder = assembly.GetType("SELDALOR.Vsx.NodeStyleProviders");
            if (styleType == null || holder == null)
            {
                return;
            }

            var exports = assembly.GetTypes().Where(t => t.GetCustomAttributesData().Any(a =>
                a.AttributeType == typeof(System.ComponentModel.Composition.ExportAttribute) &&
                a.ConstructorArguments.Any(c => Equals(c.Value, styleType))));
            object provider = holder.GetProperty("ControllerNodeStyleProviderInstance").GetValue(null);
            var container = new System.ComponentModel.Composition.Hosting.CompositionContainer(new System.ComponentModel.Composition.Hosting.TypeCatalog(exports), true);
            System.ComponentModel.Composition.AttributedModelServices.ComposeParts(container, provider);
            provider.GetType().GetField("isComposed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(provider, true);
        }

        // Opens a controller project in the solution, makes it the Micro800 project the
        // workbench's helpers report, and opens its tree.
        public AcfProject OpenProject(string name, IAcfCamProject camProject, IAcfConfiguration device, IAcfResource resource, string path, CIPProductID product)
        {
            // The workbench's device database knows the controller and its project template.
            if (!SuperTDB.ControllerProductIDs.Any(id => id.UniqueKey == product.UniqueKey))
            {
                SuperTDB.ControllerProductIDs.Add(product);
            }

            SuperTDB.Instance.TemplateFiles[product.UniqueKey] = System.IO.Path.Combine(path, product.UniqueKey + ".template");
            SuperTDB.Instance.ProductID = product;
            Micro800Utility.ProductID = product;
            Micro800Utility.Micro800CamProject = camProject;
            Micro800Utility.Micro800Device = device;
            Micro800Utility.Micro800Resource = resource;
            Micro800Utility.Micro800ProjectPath = path;
            var project = new AcfProject { Name = name, CamProject = camProject };
            Solution.Projects.Add(project);
            TreeNodes.OpenProject(project);
            return project;
        }

        // Runs the command's status query, as the shell does before it shows a menu.
        public OleMenuCommand Query(Guid commandSet, int id)
        {
            var command = Commands.FindCommand(new CommandID(commandSet, id)) as OleMenuCommand;
            if (command != null)
            {
                var unused = command.OleStatus;
            }

            return command;
        }

        // Runs the command as the shell does when the user picks it, with its argument if any.
        public OleMenuCommand Invoke(Guid commandSet, int id, object argument = null)
        {
            var command = Query(commandSet, id);
            if (command != null)
            {
                command.Invoke(argument, IntPtr.Zero);
            }

            return command;
        }
    }

    // The shell: loads packages on request and tells the listeners of its property changes.
    public class VsShell : IVsShell
    {
        private readonly System.Collections.Generic.Dictionary<uint, IVsShellPropertyEvents> propertyListeners = new System.Collections.Generic.Dictionary<uint, IVsShellPropertyEvents>();
        private uint nextCookie = 1;

        public System.Collections.Generic.List<Guid> LoadedPackages { get; } = new System.Collections.Generic.List<Guid>();

        public Action<Guid> PackageLoading { get; set; }

        public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            LoadedPackages.Add(guidPackage);
            PackageLoading?.Invoke(guidPackage);
            ppPackage = null;
            return VSConstants.S_OK;
        }

        public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie)
        {
            pdwCookie = nextCookie++;
            propertyListeners[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        public int UnadviseShellPropertyChanges(uint dwCookie)
        {
            return propertyListeners.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = propid == (int)__VSSPROPID.VSSPROPID_Zombie ? (object)false : null;
            return VSConstants.S_OK;
        }

        public int SetProperty(int propid, object var)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int AdviseBroadcastMessages(IVsBroadcastMessageEvents pSink, out uint pdwCookie)
        {
            pdwCookie = 0;
            return VSConstants.E_NOTIMPL;
        }

        public int UnadviseBroadcastMessages(uint dwCookie)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int LoadPackageString(ref Guid guidPackage, uint resid, out string pbstrOut)
        {
            pbstrOut = null;
            return VSConstants.E_NOTIMPL;
        }

        public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut)
        {
            phinstOut = IntPtr.Zero;
            return VSConstants.E_NOTIMPL;
        }

        public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled)
        {
            pfInstalled = 0;
            return VSConstants.S_OK;
        }

        public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            ppPackage = null;
            return LoadedPackages.Contains(guidPackage) ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public int GetPackageEnum(out IEnumPackages ppenum)
        {
            ppenum = null;
            return VSConstants.E_NOTIMPL;
        }
    }

    // An automation object of the shell (DTE and the objects it hands out): it answers every
    // member of its interface. Properties keep what is set and hand back, for an interface type,
    // one object of that kind; events keep their handlers so the host can raise them; methods
    // return what a host registered under their name, else the default. As DTE it is also the
    // OLE service provider of the shell's global services.
    public class AutomationObject : RealProxy, IRemotingTypeInfo
    {
        private readonly Func<Guid, object> globalServices;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        public AutomationObject(Type type, Func<Guid, object> globalServices = null)
            : base(type)
        {
            this.globalServices = globalServices;
        }

        public string TypeName { get; set; }

        // Methods by name: each receives the call's arguments and gives the result.
        public Dictionary<string, Func<object[], object>> Methods { get; } = new Dictionary<string, Func<object[], object>>();

        public void Set(string property, object value)
        {
            values[property] = value;
        }

        public void Raise(string eventName, params object[] args)
        {
            Delegate handler;
            if (handlers.TryGetValue(eventName, out handler) && handler != null)
            {
                handler.DynamicInvoke(args);
            }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            object result = null;
            if (method.Name == "QueryService" && method.DeclaringType == typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider))
            {
                object service = globalServices == null ? null : globalServices((Guid)args[0]);
                args[2] = service == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(service);
                result = service == null ? VSConstants.E_NOINTERFACE : VSConstants.S_OK;
            }
            else if (method.Name.StartsWith("get_") && call.ArgCount == 0)
            {
                result = Child(method.Name.Substring(4), method.ReturnType);
            }
            else if (method.Name.StartsWith("set_") && call.ArgCount == 1)
            {
                values[method.Name.Substring(4)] = args[0];
            }
            else if (method.Name.StartsWith("add_") && call.ArgCount == 1)
            {
                Delegate existing;
                handlers.TryGetValue(method.Name.Substring(4), out existing);
                handlers[method.Name.Substring(4)] = Delegate.Combine(existing, (Delegate)args[0]);
            }
            else if (method.Name.StartsWith("remove_") && call.ArgCount == 1)
            {
                Delegate existing;
                handlers.TryGetValue(method.Name.Substring(7), out existing);
                handlers[method.Name.Substring(7)] = Delegate.Remove(existing, (Delegate)args[0]);
            }
            else if (Methods.ContainsKey(method.Name))
            {
                result = Methods[method.Name](args);
            }
            else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void))
            {
                result = Activator.CreateInstance(method.ReturnType);
            }

            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        private object Child(string property, Type type)
        {
            object value;
            if (!values.TryGetValue(property, out value))
            {
                if (type.IsInterface)
                {
                    value = new AutomationObject(type, globalServices).GetTransparentProxy();
                }
                else if (type.IsValueType)
                {
                    value = Activator.CreateInstance(type);
                }

                values[property] = value;
            }

            return value;
        }
    }
}
