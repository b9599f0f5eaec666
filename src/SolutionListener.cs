/*
 * Receives Visual Studio solution and project events and ties the package's Micro800 setup and
 * teardown to them. The constructor only resolves IVsSolution; Advise must be called to register
 * and store a cookie, and Dispose unregisters it under a static lock. Project events are acted on
 * only when the matching ACF project's CAM project is of the Micro800 CAM library type. For such
 * projects, opening registers global variable events, the module keeper and an IO lock feature.
 * Closing reverses these and may ask the user to confirm. Solution open and close call into the
 * package and close tool windows, and most other events return E_NOTIMPL.
 */
using System;
using ISaGRAF.Acf.CommonServices;
using log4net;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SELDALOR.CCWShellUtilities;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload;
using SELDALOR.UI.Framework;
using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsFeaturePages;
using FenlevioAutomation.ConnectedComponentsWorkbench.Utilities;
using System.Reflection;
using ISaGRAF.Acf.Globalization;
using TorvaZa = FenlevioAutomation;

namespace SELDALOR.Vsx
{
    [CLSCompliant(false)]
    public class SolutionListener : IVsSolutionEvents3, IVsSolutionEvents2, IVsSolutionEvents, IVsSolutionEvents4, IDisposable
    {
        readonly CcwVsxPackage package;
        private uint eventsCookie;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled on first use by AcfSolution and reused afterwards.
        /// </summary>
        private ISaGRAF.Acf.Core.Authoring.IAcfSolution mSolution;

        private bool isDisposed;

        /// <summary>
        /// Zero means not advised. Dispose unadvises only when the cookie is non-zero and resets it
        /// to zero afterwards.
        /// </summary>
        protected uint EventsCookie
        {
            get { return eventsCookie; }
        }

        protected IVsSolution Solution { get; private set; }

        protected IServiceProvider ServiceProvider { get; private set; }

        public SolutionListener(CcwVsxPackage pkg, EnvDTE80.DTE2 applicationObject)
        {
            package = pkg;
            // The DTE object is wrapped as an OLE service provider. Construction fails with
            // InvalidOperationException when no IVsSolution service is available, so Solution is
            // never null afterwards.
            ServiceProvider = new ServiceProvider(applicationObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
            Solution = ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (Solution == null)
            {
                throw new InvalidOperationException();
            }
        }

        public virtual int OnAfterOpenSolution(Object pUnkReserved, int fNewSolution)
        {
            // The configuration target is set before the package runs its post-open
            // initialisation.
            Utility.SetConfigSlnsTargetToValue(Debugger.Online);
            package.SolutionInitializeAfterOpen();
            return VSConstants.S_OK;
        }

        public virtual int OnAfterCloseSolution(Object reserved)
        {
            // The three tool windows and the output pane are removed before the package
            // uninitialises, and only then is the close logged.
            Utility.CloseToolWindow<DeviceWindow>(package);
            Utility.CloseToolWindow<MotionDiagnosticToolWindow>(package);
            Utility.CloseToolWindow<DiagnosticToolWindow>(package);
            RemoveOutputWindow();
            package.SolutionUninitializeAfterClose();
            Logger.InfoFormat("After Solution closed");
            return VSConstants.S_OK;
        }

        public virtual int OnAfterClosingChildren(IVsHierarchy hierarchy)
        {
            // Events this listener does not handle return E_NOTIMPL.
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterLoadProject(IVsHierarchy stubHierarchy, IVsHierarchy realHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterMergeSolution(Object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterOpenProject(IVsHierarchy hierarchy, int added)
        {
            // Projects that are not Micro800 CAM projects are acknowledged with S_OK and otherwise
            // ignored.
            if (!IsMicro800CamProject(hierarchy))
            {
                return VSConstants.S_OK;
            }

            // Global variable events and the module keeper are set up only when a CAM project is
            // found. The feature registration below runs either way.
            var camProject = Micro800Utility.GetMicro800CamProject();
            if (camProject != null)
            {
                Utility.RegisterGlobalVariablesEvents(camProject as ISaGRAF.ISaGRAF5.Control.Iec61131.IIsa5Library);
                CCWModuleKeeper.Instance.OnProjectOpen(Micro800Utility.Micro800ProjectPath);
            }

            ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix matrix = Package.GetGlobalService(typeof(ISaGRAF.Acf.Core.Rights.SAcfFeatureMatrix)) as ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix;
            SELDALOR.FeatureMatrix.ICcwFeatureMatrixService service = Package.GetGlobalService(typeof(SELDALOR.FeatureMatrix.ICcwFeatureMatrixService)) as SELDALOR.FeatureMatrix.ICcwFeatureMatrixService;
            if (service != null)
            {
                ISaGRAF.Acf.Control.Network.IAcfDeviceNode node = Micro800Utility.GetMicro800Device() as ISaGRAF.Acf.Control.Network.IAcfDeviceNode;
                if (node != null)
                {
                    // The feature is registered only when both the feature matrix service and a
                    // device node are available. OnBeforeCloseProject unregisters it by name.
                    service.Register(new Micro800Feature.IoLockFeature(matrix, camProject, node.Info));
                }
            }

            return VSConstants.S_OK;
        }

        public virtual int OnAfterOpeningChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        ISaGRAF.Acf.Core.Authoring.IAcfSolution AcfSolution
        {
            get
            {
                // A null result is not cached, so the service is asked again on the next access.
                if (mSolution == null)
                {
                    object solutionObject = Package.GetGlobalService(typeof(ISaGRAF.Acf.Core.Authoring.IAcfSolution));
                    mSolution = solutionObject as ISaGRAF.Acf.Core.Authoring.IAcfSolution;
                }
                return mSolution;
            }
        }

        ISaGRAF.Acf.Core.Authoring.IAcfProject GetAcfProject(string projectName)
        {
            if (AcfSolution == null)
            {
                return null;
            }
            // Returns the first project whose name matches exactly, with ordinal and
            // case-sensitive comparison, or null if no project matches or there is no ACF
            // solution.
            foreach (var item in AcfSolution.Projects)
            {
                if (string.Equals(item.Name, projectName))
                {
                    return item;
                }
            }
            return null;
        }

        bool IsMicro800CamProject(IVsHierarchy hierarchy)
        {
            string projectName = GetProjectName(hierarchy);
            if (string.IsNullOrEmpty(projectName))
            {
                return false;
            }
            ISaGRAF.Acf.Core.Authoring.IAcfProject acfProject = GetAcfProject(projectName);
            // The CAM project is identified by comparing its runtime type's full name as a string,
            // not by a type reference.
            return acfProject != null && acfProject.CamProject.GetType().ToString() == "SELDALOR.Micro800CamLibrary.Micro800CamLibrary";
        }

        string GetProjectName(IVsHierarchy hierarchy)
        {
            if (hierarchy == null)
            {
                return String.Empty;
            }
            
            object targetObject;
            // Reads the name property of the hierarchy's root item.
            hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out targetObject);

            return targetObject.ToString();
        }

        public virtual int OnBeforeCloseProject(IVsHierarchy hierarchy, int removed)
        {
            if (!IsMicro800CamProject(hierarchy))
            {
                return VSConstants.S_OK;
            }
            // Teardown runs in reverse of OnAfterOpenProject: it closes the auxiliary windows,
            // unregisters the IO lock feature, clears the error task list, then unregisters global
            // variable events and tells the module keeper.
            ExpansionAdvancedSettingsWindow.Instance.CloseWindow();
            ScanCycleChartWindow.Instance.CloseWindow();

            SELDALOR.FeatureMatrix.ICcwFeatureMatrixService service = Package.GetGlobalService(typeof(SELDALOR.FeatureMatrix.ICcwFeatureMatrixService)) as SELDALOR.FeatureMatrix.ICcwFeatureMatrixService;
            if (service != null)
            {
                service.Unregister("IO_Lock");
            }

            if (CcwVsxPackage.Instance.ErrorTaskProvider != null)
            {
                CcwVsxPackage.Instance.ErrorTaskProvider.Clear();
            }
            var camProject = Micro800Utility.GetMicro800CamProject();
            if (camProject != null)
            {
                Utility.UnregisterGlobalVariablesEvents(camProject as ISaGRAF.ISaGRAF5.Control.Iec61131.IIsa5Library);
                CCWModuleKeeper.Instance.OnProjectClosed(Micro800Utility.Micro800ProjectPath);
            }
            return VSConstants.S_OK;
        }

        public virtual int OnBeforeClosingChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeOpeningChildren(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnBeforeUnloadProject(IVsHierarchy realHierarchy, IVsHierarchy stubHierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryCloseProject(IVsHierarchy hierarchy, int removing, ref int cancel)
        {
            if (!IsMicro800CamProject(hierarchy))
            {
                return VSConstants.S_OK;
            }

            ConnectedController connController = ConnectedController.Instance;

            // The previous and current compiled images and the image running on the controller are
            // passed together to build the pending-change message.
            ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo previousCompiledImageInfo = Micro800Utility.GetPreviousCompiledImageInfo();
            ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo currentCompiledImageInfo = Micro800Utility.GetCompiledImageInfo();
            ISaGRAF.ISaGRAF5.Internal.Control.IIsa5ResourceImageInfo runningImageInfo = connController.RunningImageInfo;
            string message = RmdFacade.BuildPendingChangeMessage(SELDALOR.Micro800.Globalization.PresentationAndUIRes.CloseProjectActionMessage, connController, previousCompiledImageInfo, currentCompiledImageInfo, runningImageInfo);
            // An empty or whitespace message skips the prompt and leaves cancel unchanged.
            if (!string.IsNullOrWhiteSpace(message))
            {
                // Answering No sets cancel to 1. Answering Yes leaves cancel at its incoming
                // value; if that is 0, the controller leaves RMC mode and goes offline before the
                // project closes.
                if (CCWMessageBox.Show(message, SELDALOR.Micro800.Globalization.PresentationAndUIRes.CloseProjectActionTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                {
                    cancel = 1;
                }
                if (cancel == 0)
                {
                    RmdFacade.ExitRmcMode(false, true);
                    ConnectedController.Instance.GoOffline();
                }
            }

            return VSConstants.S_OK;
        }

        public virtual int OnBeforeCloseSolution(Object pUnkReserved)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryCloseSolution(Object pUnkReserved, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }



        public virtual int OnQueryChangeProjectParent(IVsHierarchy hierarchy, IVsHierarchy newParentHier, ref int cancel)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterAsynchOpenProject(IVsHierarchy hierarchy, int added)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterChangeProjectParent(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public virtual int OnAfterRenameProject(IVsHierarchy hierarchy)
        {
            return VSConstants.E_NOTIMPL;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Microsoft.VisualStudio.Shell.Interop.IVsSolution.UnadviseSolutionEvents(System.UInt32)")]
        protected virtual void Dispose(bool disposing)
        {
            // isDisposed is checked before taking the lock, and the cookie is released and cleared
            // inside it. A second Dispose therefore does nothing.
            if (!isDisposed)
            {
                lock (mutex)
                {
                    if (disposing && (EventsCookie != 0) && (Solution != null))
                    {
                        Solution.UnadviseSolutionEvents(EventsCookie);
                        eventsCookie = 0;
                    }
                    isDisposed = true;
                }
            }
        }

        public void Advise()
        {
            if (null != Solution)
            {
                // A failing HRESULT from the shell is turned into an exception, and the returned
                // cookie is kept for Dispose.
                ErrorHandler.ThrowOnFailure(
                       Solution.AdviseSolutionEvents(this, out eventsCookie));
            }
        }

        /// <summary>
        /// Static, so every listener instance shares one lock in Dispose.
        /// </summary>
        static volatile object mutex = new object();

        void RemoveOutputWindow()
        {
            // The output pane is identified by its localized label, so the pane is removed only if
            // it was created with this same label.
            TorvaZa.ConnectedComponentsWorkbench.CCWUtilities.OutputWindowUtility.RemoveOutputPane(SELDALOR.Micro800.Globalization.PresentationAndUIRes.ControllerChangeProjectConversionLabel);
        }
    }
}
