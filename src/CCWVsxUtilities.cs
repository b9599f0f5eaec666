using EnvDTE;
using EnvDTE80;
using ISaGRAF.Acf;
using ISaGRAF.Acf.Control.Iec61131;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Globalization;
using ISaGRAF.Acf.Vsx.Base;
using ISaGRAF.ISaGRAF5.Control.Iec61131;
using ISaGRAF.ISaGRAF5.Control;
using ISaGRAF.ISaGRAF5.Internal;
using ISaGRAF.ISaGRAF5.Vsx;
using ISaGRAF.ISaGRAF5;
using ISaGRAF.Workbench.Aam;
using log4net;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using SELDALOR.Framework.Types;
using SELDALOR.Logger;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload;
using RA.UDC.Utilities.Message;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWSingletons;
using FenlevioAutomation.ConnectedComponentsWorkbench.ConfigPresenter;
using FenlevioAutomation.ConnectedComponentsWorkbench.ControllerChange;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CCWUtilities = FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using Debugger = ISaGRAF.Acf.Globalization.Debugger;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// Class containing utility functions for this solution.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Logger handled for this assembly.
        /// </summary>
        private static readonly CCWLogger Logger = CCWLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached on the first read of CcwShellUtils and reused after that; it stays null until
        /// that property is read.
        /// </summary>
        private static ICCWShellUtilities ccwShellUtils;

        /// <summary>
        /// Get the path for the persist file (used to save offline mode information when CCW is shut down).
        /// </summary>
        public static string PersistenceFileName
        {
            get
            {
                // The file sits directly under the Micro800 project path, so its location follows
                // that path whenever the path changes.
                return string.Format("{0}\\persist.ccwx",
                    SELDALOR.CCWShellUtilities.Micro800Utility.Micro800ProjectPath);
            }
        }

        /// <summary>
        /// Is VisualStudio in any debug-mode from build/run ?
        /// </summary>
        /// <returns></returns>
        public static bool IsDebugging()
        {
            bool rv = false;

            // Returns false when the DTE service is not available, so a missing environment is
            // treated as not debugging.
            DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
            if (dte != null)
                rv = (dte.Debugger.CurrentMode != dbgDebugMode.dbgDesignMode);

            return rv;
        }

        /// <summary>
        /// Is CCW currently uploading from controller ?
        /// </summary>
        /// <returns></returns>
        public static bool IsUploading()
        {
            // Each link in the chain is checked for null, so with no connected controller or no
            // download/upload manager this returns false instead of throwing.
            if (ConnectedController.Instance != null && ConnectedController.Instance.DownloadUploadMgr != null &&
                ConnectedController.Instance.DownloadUploadMgr.InProgressUserAction == UserAction.CCWBusyUpload)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the debugger only from design mode; in run or break mode the call is skipped and
        /// only logged.
        /// </summary>
        public static void StartDebugging()
        {
            DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
            if (dte != null)
            {
                dbgDebugMode debugMode = dte.Debugger.CurrentMode;
                Logger.DebugFormat("StartDebugging - debugger mode is {0}", debugMode.ToString());
                if (debugMode == dbgDebugMode.dbgDesignMode)
                {
                    try
                    {
                        // The argument false makes Go return without waiting for the debugger to
                        // reach run mode.
                        dte.Debugger.Go(false);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and swallowed, so callers cannot tell whether
                        // debugging actually started.
                        Logger.DebugFormat("StartDebugging exception: " + ex.Message);
                    }
                }
                else
                {
                    Logger.DebugFormat("StartDebugging - unable to call Debugger.Go ");
                }
            }
        }

        /// <summary>
        /// Stop Debugging in Visual Studio (if current mode is RUN or Break mode)
        /// </summary>
        public static void StopDebugging()
        {
            DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
            if (dte != null)
            {
                try
                {
                    // The argument true waits until debugging has ended before returning; any
                    // failure is logged and not rethrown, so solution closing can continue.
                    dte.Debugger.Stop(true);
                }
                catch (Exception exception)
                {
                    Logger.ErrorFormat("Unable to stop Debugging internally during solution closing. Reason: {0} ",
                        exception.Message);
                }
            }
        }

        public static string PackageName
        {
            get
            {
                return "AB_";
            }
        }

        /// <summary>
        /// Driver name is not the acf-target-name.
        /// driver-name is responsible for loading the correct IO-Framework for the controller.
        /// </summary>
        public static string DriverName
        {
            get
            {
                return "OPTIMUS_";
            }
        }

        /// <summary>
        /// Gets the variables of the Micro800 resource that are wired to a channel and pass the filter.
        /// </summary>
        /// <param name="filter">The test a channel variable must pass.</param>
        /// <returns>The matching channel variables.</returns>
        public static IEnumerable<IAcfVariable> GetAllChannelVariables(Func<IAcfVariable, bool> filter)
        {
            IAcfVariableCollectionProvider resource = SELDALOR.CCWShellUtilities.Micro800Utility.GetMicro800Resource() as IAcfVariableCollectionProvider;
            if (resource == null)
            {
                return Enumerable.Empty<IAcfVariable>();
            }

            return resource.Variables.Where(variable => variable.Channel != null).Where(filter);
        }

        /// <summary>
        /// Getter method to retrieve device name configured
        /// </summary>
        /// <returns></returns>
        public static string GetTargetNameAsString()
        {
            // Returns null when no Micro800 device is configured.
            IAcfConfiguration configuration = SELDALOR.CCWShellUtilities.Micro800Utility.GetMicro800Device();
            return configuration == null ? null : configuration.Name;
        }

        /// <summary>
        /// Apparently a <see cref="Configuration"/> equates to a Solution-Target in the 'Active Solution Configurations / Target'.
        /// </summary>
        /// <param name="targetValue">Value to set the target box in the VisualStudio UI to.
        /// <see cref="Target"/> care is taken for validity before setting.
        /// </param>
        public static void SetConfigSlnsTargetToValue(string targetValue)
        {
            // The name is checked first because SolutionConfigurations.Item throws for a name that
            // is not present.
            if (IsConfigSlnTargetPresent(targetValue))
            {
                DTE dte = Package.GetGlobalService(typeof(DTE)) as DTE;
                if (dte != null)
                {
                    var slnBuild = dte.Solution.SolutionBuild;
                    if (slnBuild != null)
                    {
                        var configurations = slnBuild.SolutionConfigurations;

                        if (configurations != null)
                            // Calling Activate sets it as solution setting.
                            configurations.Item(targetValue).Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Makes the solution configuration named after the controller the active one and removes the
        /// default 'Online' and 'Release' solution configurations when they are present.
        /// When the controller's configuration doesn't exist yet, it is created from the 'Online' one.
        /// </summary>
        public static void SetOnlineToDeviceInConfigSln()
        {
            // Nothing happens without an open solution, or when neither the controller's
            // configuration nor 'Online' exists.
            Solution2 activeSolution = CCWUtilities.SolutionItemsUtil.GetSolution2();
            if (activeSolution != null)
            {
                try
                {
                    var configurations = activeSolution.SolutionBuild.SolutionConfigurations;
                    // GetMicro800Device is not null-checked here; a null device throws inside the
                    // try and is reported through the message box.
                    string Target = SELDALOR.CCWShellUtilities.Micro800Utility.GetMicro800Device().Name;
                    if (IsConfigSlnTargetPresent(Target))
                    {
                        // The defaults are removed only while 'Online' is still present, so
                        // repeated calls after the first cleanup leave the configurations as they
                        // are.
                        if (IsConfigSlnTargetPresent(Debugger.Online))
                        {
                            // The controller's configuration is activated before the others are
                            // deleted, so the active configuration is never one that is about to
                            // be removed.
                            configurations.Item(Target).Activate();
                            configurations.Item(Debugger.Online).Delete();
                            configurations.Item(Debugger.Release).Delete();
                        }
                    }
                    else if (IsConfigSlnTargetPresent(Debugger.Online))
                    {
                        // The new configuration copies its settings from 'Online'; true also
                        // creates matching project configurations.
                        configurations.Add(Target, Debugger.Online, true);
                        configurations.Item(Target).Activate();
                        configurations.Item(Debugger.Online).Delete();
                        configurations.Item(Debugger.Release).Delete();
                    }
                }
                // when duplicate, do nothing.
                catch (ArgumentException) { }
                catch (Exception e)
                {
                    // Any other failure is shown to the user and not rethrown.
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// This method validates a configuration exists. doesn't throw Null exceptions.
        /// </summary>
        /// <param name="targetName"></param>
        /// <returns> false if solution not active, or if no solution configuration has the given name.</returns>
        internal static bool IsConfigSlnTargetPresent(string targetName)
        {
            var rv = false;

            Solution2 activeSolution = CCWUtilities.SolutionItemsUtil.GetSolution2();
            if (activeSolution != null)
            {
                try
                {
                    // Enumeration failures are logged and rethrown, so the no-throw promise covers
                    // only a missing solution, not COM errors.
                    foreach (var con in activeSolution.SolutionBuild.SolutionConfigurations)
                    {
                        var configuration = con as SolutionConfiguration;
                        // The name comparison is ordinal and case-sensitive; a null targetName
                        // simply matches nothing.
                        if (configuration != null && configuration.Name == targetName)
                        {
                            rv = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw;
                }
            }
            return rv;
        }

        /// <summary>
        /// return a list of all ACF Projects names
        /// </summary>
        public static List<string> GetActiveSolutionProjects()
        {
            List<string> lst = new List<string>();

            IAcfSolution acfSolution = CCWUtilities.SolutionItemsUtil.GetAcfSolution();
            if (acfSolution != null)
            {
                IAcfCollection<IAcfProject> acfProjList = acfSolution.Projects;
                if (acfProjList != null)
                {
                    // Returns an empty list, never null, when there is no ACF solution or it has
                    // no projects.
                    lst.AddRange(from IAcfProject proj in acfProjList select proj.Name);
                }
            }

            return lst;
        }

        /// <summary>
        /// Getter to returns state types as <see cref="vsBuildState"/> representation.
        /// </summary>
        public static vsBuildState GetBuildState()
        {
            DTE2 dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
            // With no DTE service, the state is reported as not started.
            return (dte == null ? vsBuildState.vsBuildStateNotStarted : dte.Solution.SolutionBuild.BuildState);
        }


        /// <summary>
        /// Hides the tool window of the given type when the device is not initialized yet.
        /// </summary>
        /// <param name="fShow">The show state passed to the tool window.</param>
        /// <returns>true if the device is not initialized.</returns>
        internal static bool CleanToolWindowForUninitializedDevice <T>(int fShow) where T : ToolWindowPane
        {
            // Returns early with false when the device is initialized, and the window is then left
            // untouched.
            if (!DeviceInfo.Instance.Initialized)
            {
                // FindToolWindow is called with create set to false, so the frame cast assumes the
                // window of type T already exists.
                IVsWindowFrame windowFrame = (IVsWindowFrame)CcwVsxPackage.Instance.FindToolWindow(typeof(T),
                                    0,
                                    false).Frame;

                //Hide the window. this fShow is passed from toogletoolwindow, button. Don't hide when we click create from toolbar
                if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinShown)
                {
                    windowFrame.Hide();
                }
               return true;
            }
           return false;
        }

        /// <summary>
        /// Register events for all the global variables in the supplied <see cref="IIsa5Library"/> instance.
        /// </summary>
        /// <param name="lib">The library to register for events for.</param>
        public static void RegisterGlobalVariablesEvents(IIsa5Library lib)
        {
            if (lib != null)
            {
                // Add a module event handler for each of the POUs in the library.
                foreach (IAcfConfiguration config in lib.Configurations)
                {
                    // Only the first resource that exposes a variable collection is hooked in each
                    // configuration, so later resources are not monitored.
                    if (config.Resources != null)
                        foreach (IAcfResource resource in config.Resources)
                        {
                            IAcfVariableCollectionProvider globalVariables = resource as IAcfVariableCollectionProvider;
                            if (globalVariables != null)
                            {
                                ((INotifyCollectionChanged)globalVariables.Variables).CollectionChanged += OnVariablesCollectionChanged;
                                break; // just need to register one event.
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Un-register events for a global variable in the supplied <see cref="IIsa5Library"/> instance.
        /// </summary>
        /// <param name="lib">The library to unregister events for.</param>
        public static void UnregisterGlobalVariablesEvents(IIsa5Library lib)
        {
            if (lib != null)
            {
                // Remove the event handler for each of the POUs in the library.
                foreach (IAcfConfiguration config in lib.Configurations)
                {
                    if (config.Resources != null)
                        foreach (IAcfResource resource in config.Resources)
                        {
                            IAcfVariableCollectionProvider globalVariables = resource as IAcfVariableCollectionProvider;
                            if (globalVariables != null)
                            {
                                ((INotifyCollectionChanged)globalVariables.Variables).CollectionChanged -= OnVariablesCollectionChanged;
                                break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Marks newly added global variables as not user addressable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnVariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Variables created while the controller is being switched keep their flags, and
            // Micro810 controllers are never flagged.
            if (ControllerChangeManager.Instance.IsMorphingController) //if we are switching controllers
                return;
            if (DeviceInfo.Instance.Controller.IsMicro810())
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Only Add is handled; removals, replacements and resets are ignored.
                        foreach (var isa5Variable in (e.NewItems.OfType<IAcfVariable>()))
                        {
                            //Set bit to indicate, user cannot access this
                            (isa5Variable as IIsa5Variable).SetUserAddressFlag(0, true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the frame of the tool window of the given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="package"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        internal static IVsWindowFrame GetToolWindow<T>(Package package, bool create = false) where T : ToolWindowPane
        {
            ToolWindowPane window = package.FindToolWindow(typeof(T), 0, create);

            if (window != null)
            {
                return window.Frame as IVsWindowFrame;
            }

            return null;
        }

        /// <summary>
        /// Closes the tool window of the given type, if it exists.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="package"></param>
        public static void CloseToolWindow<T>(Package package) where T : ToolWindowPane
        {
            var frame = GetToolWindow<T>(package);

            if (frame != null)
            {
                frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
            }
        }

        #region Singletons
        public static ICCWShellUtilities CcwShellUtils
        {
            get
            {
                if (Utility.ccwShellUtils != null) return Utility.ccwShellUtils;
                // The lookup is retried on each read until it succeeds; a null result throws, so
                // this property never returns null.
                Utility.ccwShellUtils = (CCWSingleton.Instance.GetServiceProvider(CCWSingleton.Provider_CCWShellUtilities) as ICCWShellUtilities);
                if (Utility.ccwShellUtils == null) throw new ArgumentNullException("Can't get ICCWShellUtilities.");
                return Utility.ccwShellUtils;
            }
        }
        #endregion Singletons

        /// <summary>
        /// Uses the controller device name to find the window for the controler and show it
        /// </summary>  
        public static void ShowMicro800DeviceWindow()
        {
            // The window is looked up by the controller's user-defined name, so it is found only
            // if that name matches the device window's name.
            var controllerWindowName = ControllerPresenter.Instance.UserDefinedNameProp.GetCurrValue();

            CCWUtilities.SolutionItemsUtil.ShowMicro800DeviceWindow(controllerWindowName);
        }

        public static bool IsMicro800Context()
        {
            return (SELDALOR.CCWShellUtilities.Micro800Utility.GetCurrentDeviceContext() == DeviceContext.Micro800);
        }

        /// <summary>Get the first new item which extends Micro800 project type. Returns null if not found.</summary>
        public static IAcfProject FirstMicro800ProjectOrNull(System.Collections.IList newItems)
        {
            if (newItems != null)
            {
                // Go through each element.
                foreach (object o in newItems)
                {
                    var project = o as IAcfProject;
                    // Matches the exact runtime type only, so a type derived from
                    // Micro800CamLibrary is not accepted.
                    if (project != null && project.CamProject.GetType() == typeof(SELDALOR.Micro800CamLibrary.Micro800CamLibrary))
                    {
                        return project;
                    }
                }
            }

            // Also returns null for a null or empty list.
            return null;
        }
    }

    /// <summary>
    /// This class allows adding an event listener to an <see cref="IAcfPou"/> to react when the PPU's
    /// variables are modified, added or removed.
    /// </summary>
    internal class VariableEventListener
    {
        /// <summary>
        /// Adds an event listener to the supplied <see cref="IAcfPou"/>.
        /// </summary>
        /// <param name="acfPou">The PPU to listen to changes on.</param>
        public void AdviseVariableEvent(IAcfPou acfPou)
        {
            if (acfPou == null)
                throw new ArgumentNullException("acfPou");
            // A POU without a variable collection is skipped silently; a null POU throws.
            if (acfPou.Variables == null)
                return;

            ((IAcfNotifyChange)acfPou.Variables).ListChanged += VariableListChanged;
            // Only variables present now are hooked here; variables added later get hooked in
            // VariableListChanged.
            foreach (IAcfVariable acfVariable in acfPou.Variables) // listen to property changes on the variables as well.
            {
                ((INotifyPropertyChanged)acfVariable).PropertyChanged += AcfVariablePropertyChanged;
            }
        }

        /// <summary>
        /// Listener for <see cref="IAcfNotifyChange.ListChanged"/> event. If a new item has been added then listens to
        /// its property changes and updates the run mode download restriction state.
        /// </summary>
        /// <param name="sender">The <see cref="IAcfCollection"/>.</param>
        /// <param name="e">The <see cref="ListChangedEventArgs"/>.</param>
        private void VariableListChanged(object sender, ListChangedEventArgs e)
        {
            IAcfCollection acfVars = sender as IAcfCollection;
            if (acfVars == null)
                return;

            // Changes made while debugging neither hook the new variable nor update the run mode
            // download restriction state.
            if (CCWUtilities.SolutionItemsUtil.IsDebugging())
                return;

            // Need to check whether the variable was added or removed.
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        // Relies on NewIndex still pointing at the added item when the event is
                        // raised.
                        IAcfVariable acfVariable = acfVars.BindingList[e.NewIndex] as IAcfVariable;
                        if (acfVariable == null)
                            return;

                        ((INotifyPropertyChanged)acfVariable).PropertyChanged += AcfVariablePropertyChanged;

                        //Restrict real-time edit so that we can disable add I/O and remove
                        RmdFacade.UpdateVariableRmdRestrictState(true, false);
                    }
                    break;
                //do nothing, in all other cases.
            }
        }


        private void AcfVariablePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RmdFacade.VariablePropertyChanged(sender, e);
        }
    }
}
