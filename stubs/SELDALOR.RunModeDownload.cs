// Stand-in for run mode download / online edit (SELDALOR.RunModeDownload): the RMD facade and its settable state.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Rights;
using ISaGRAF.ISaGRAF5.Internal.Control;
using SELDALOR.FeatureMatrix;
using SELDALOR.Micro800Controller;
using SELDALOR.RunModeDownload.VariableMarker;

namespace SELDALOR.RunModeDownload
{
    public enum RmcPendingChangesType
    {
        Matched,
        Uncommitted,
        Unmatched,
    }

    public enum RmdEventTypes
    {
        ModeChanged,
    }

    public enum TaskTypes
    {
        InvalidCaseTask,
    }

    public class RmdModeChangedEventArgs : EventArgs
    {
        public RmdModeChangedEventArgs(bool isInRmd)
        {
            this.IsInRmd = isInRmd;
        }

        public bool IsInRmd { get; }
    }

    // Read-only view of the RmdFacade state (IAcfRmdStatusQuerier is ISaGRAF.Acf.Control's).
    public class RmdStatusQuerier : IAcfRmdStatusQuerier
    {
        public bool IsInRmd()
        {
            return RmdFacade.InRmd;
        }

        public bool IsExecuteUploadDownloadByEnterRmc()
        {
            return RmdFacade.ExecuteUploadDownloadByEnterRmc;
        }

        public bool IsRmcSupported()
        {
            return RmdFacade.RmcSupported;
        }

        public bool IsRmcAvailable()
        {
            return RmdFacade.RmcAvailable;
        }
    }

    // A task handed out by RmdFacade.GetExecutableTask; Execute runs the action registered for its type.
    public class RmdExecutableTask
    {
        private readonly Action action;

        public RmdExecutableTask(TaskTypes taskType, Action action)
        {
            this.TaskType = taskType;
            this.action = action;
        }

        public TaskTypes TaskType { get; }

        public void Execute()
        {
            this.action?.Invoke();
        }
    }

    // Marks on variables touched by a run mode edit.
    public static class VariableUtility
    {
        private static readonly HashSet<IAcfVariable> MarkedVariables = new HashSet<IAcfVariable>();

        public static bool IsMarkedVariable(IAcfVariable variable)
        {
            return variable != null && MarkedVariables.Contains(variable);
        }

        public static void MarkVariable(IAcfVariable variable)
        {
            if (variable != null)
            {
                MarkedVariables.Add(variable);
            }
        }

        public static void UnmarkVariable(IEnumerable<IAcfVariable> variables)
        {
            if (variables == null)
            {
                return;
            }

            foreach (IAcfVariable variable in variables)
            {
                MarkedVariables.Remove(variable);
            }
        }

        public static void UnmarkAllVariables()
        {
            MarkedVariables.Clear();
        }
    }

    public class DebuggerListener
    {
        private bool isDebugging;

        public static DebuggerListener Instance { get; } = new DebuggerListener();

        public event EventHandler DebuggingChanged;

        public bool IsDebugging
        {
            get
            {
                return this.isDebugging;
            }
            set
            {
                if (this.isDebugging != value)
                {
                    this.isDebugging = value;
                    this.DebuggingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class RmcStateMgr
    {
        // Enters run mode change; with downloadIfNeeded the next download/upload is marked as
        // started by entering RMC.
        public void EnterRmc(bool downloadIfNeeded)
        {
            if (downloadIfNeeded)
            {
                RmdFacade.ExecuteUploadDownloadByEnterRmc = true;
            }

            RmdFacade.InRmd = true;
        }
    }

    public static class RmdFacade
    {
        private static bool inRmd;
        private static readonly RmdStatusQuerier StatusQuerier = new RmdStatusQuerier();
        private static readonly Dictionary<RmdEventTypes, List<Delegate>> Subscribers = new Dictionary<RmdEventTypes, List<Delegate>>();
        private static readonly Dictionary<TaskTypes, Action> TaskActions = new Dictionary<TaskTypes, Action>();

        // Setting it raises RmdEventTypes.ModeChanged to the subscribers.
        public static bool InRmd
        {
            get
            {
                return inRmd;
            }
            set
            {
                if (inRmd != value)
                {
                    inRmd = value;
                    Publish(RmdEventTypes.ModeChanged, null, new RmdModeChangedEventArgs(value));
                }
            }
        }

        public static bool ExecuteUploadDownloadByEnterRmc { get; set; }
        public static bool RmcSupported { get; set; }
        public static bool RmcAvailable { get; set; }
        public static bool DeveloperEdition { get; set; }
        public static bool RebuildNeeded { get; set; }
        public static bool RmdFeatureExistingInDevice { get; set; }
        public static bool RmdModeButtonEnabled { get; private set; }
        public static bool VariablesRestricted { get; private set; }
        public static ICollection<IAcfPou> InterruptPous { get; } = new HashSet<IAcfPou>();

        public static RmdStatusQuerier GetRmdStatusQuerier()
        {
            return StatusQuerier;
        }

        public static bool IsInRmc()
        {
            return InRmd;
        }

        public static bool IsDeveloperEdition()
        {
            return DeveloperEdition;
        }

        public static bool IsRebuildNeededIsaGraf()
        {
            return RebuildNeeded;
        }

        public static bool IsRmdFeatureExistingInDevice()
        {
            return IsRmdFeatureExistingInDevice(DeviceInfo.Instance);
        }

        public static bool IsRmdFeatureExistingInDevice(DeviceInfo deviceInfo)
        {
            return deviceInfo != null && RmdFeatureExistingInDevice;
        }

        public static bool IsInterruptPou(IAcfPou pou)
        {
            return pou != null && InterruptPous.Contains(pou);
        }

        public static void ExitRmcMode(bool keepChanges, bool force)
        {
            ExecuteUploadDownloadByEnterRmc = false;
            InRmd = false;
        }

        public static void ResetIsExecuteDownlodingByEnterRmc()
        {
            ExecuteUploadDownloadByEnterRmc = false;
        }

        public static void UpdateRmdModeButtonStatus(IDeviceInfo deviceInfo)
        {
            RmdModeButtonEnabled = deviceInfo != null && RmdFeatureExistingInDevice && DeveloperEdition;
        }

        public static void UpdateRmdModeButtonByEdition()
        {
            RmdModeButtonEnabled = DeveloperEdition;
        }

        public static void InitializeVariableReferenceCount()
        {
            VarRefMonitor.Instance.Refresh();
        }

        public static void UnmarkLocalVariableInCurrentProject()
        {
            VariableUtility.UnmarkAllVariables();
        }

        public static void UpdateVariableRmdRestrictState(bool restrictEdit, bool forceRefresh)
        {
            VariablesRestricted = restrictEdit;
        }

        // A variable edited while in RMD gets marked.
        public static void VariablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InRmd)
            {
                VariableUtility.MarkVariable(sender as IAcfVariable);
            }
        }

        public static bool DoesAnyVariableMatched(List<IAcfVariable> variables, Func<IAcfVariable, bool> predicate)
        {
            return variables != null && variables.Any(predicate);
        }

        // Matched when the controller runs the current compiled image; otherwise Uncommitted when
        // the controller holds uncommitted online edits, else Unmatched.
        public static RmcPendingChangesType HaveRmcPendingChanges(ConnectedController ctrl, IIsa5ResourceImageInfo previousCompiledImageInfo, IIsa5ResourceImageInfo currentCompiledImageInfo, IIsa5ResourceImageInfo runningImageInfo)
        {
            if (object.Equals(currentCompiledImageInfo, runningImageInfo))
            {
                return RmcPendingChangesType.Matched;
            }

            if (ctrl != null && ctrl.HasUncommittedChanges())
            {
                return RmcPendingChangesType.Uncommitted;
            }

            return RmcPendingChangesType.Unmatched;
        }

        // Empty when nothing is pending, otherwise the action message to confirm.
        public static string BuildPendingChangeMessage(string actionMessage, ConnectedController connController, IIsa5ResourceImageInfo previousCompiledImageInfo, IIsa5ResourceImageInfo currentCompiledImageInfo, IIsa5ResourceImageInfo runningImageInfo)
        {
            if (!InRmd || HaveRmcPendingChanges(connController, previousCompiledImageInfo, currentCompiledImageInfo, runningImageInfo) == RmcPendingChangesType.Matched)
            {
                return string.Empty;
            }

            return actionMessage;
        }

        public static void RegisterTask(TaskTypes taskType, Action action)
        {
            TaskActions[taskType] = action;
        }

        public static RmdExecutableTask GetExecutableTask(TaskTypes taskType)
        {
            Action action;
            TaskActions.TryGetValue(taskType, out action);
            return new RmdExecutableTask(taskType, action);
        }

        public static void Subscribe<T>(RmdEventTypes eventType, EventHandler<T> handler) where T : EventArgs
        {
            List<Delegate> handlers;
            if (!Subscribers.TryGetValue(eventType, out handlers))
            {
                handlers = new List<Delegate>();
                Subscribers[eventType] = handlers;
            }

            handlers.Add(handler);
        }

        // Calls the subscribers of eventType whose argument type accepts args.
        public static void Publish<T>(RmdEventTypes eventType, object sender, T args) where T : EventArgs
        {
            List<Delegate> handlers;
            if (!Subscribers.TryGetValue(eventType, out handlers))
            {
                return;
            }

            foreach (EventHandler<T> handler in handlers.OfType<EventHandler<T>>().ToList())
            {
                handler(sender, args);
            }
        }
    }

    public class RmdFeature : CcwFeature
    {
        public RmdFeature(IDeviceInfo deviceInfo, IAcfFeatureMatrix localFeatureMatrix)
            : base(localFeatureMatrix)
        {
            this.DeviceInfo = deviceInfo;
        }

        public IDeviceInfo DeviceInfo { get; }
    }

    public class RmdModeFeature : CcwFeature
    {
        public RmdModeFeature(IDeviceInfo deviceInfo, IAcfFeatureMatrix localFeatureMatrix)
            : base(localFeatureMatrix)
        {
            this.DeviceInfo = deviceInfo;
        }

        public IDeviceInfo DeviceInfo { get; }
    }
}
