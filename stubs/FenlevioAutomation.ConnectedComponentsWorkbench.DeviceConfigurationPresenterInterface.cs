// Stand-in for the workbench's device-configuration view models (FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface): presenter singletons holding property values and actions in memory.
using System;
using System.Collections.Generic;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;
using SELDALOR.Micro800Controller;
using SELDALOR.UI.Framework;

namespace FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface
{
    // A presenter command: it runs only while IsAvailable is true, which is computed each time
    // it is asked.
    public class PresenterAction
    {
        private readonly Func<bool> isAvailable;

        public PresenterAction(string name, Func<bool> isAvailable)
        {
            this.Name = name;
            this.isAvailable = isAvailable;
        }

        public string Name { get; }

        public bool IsAvailable
        {
            get { return this.isAvailable(); }
        }

        public int ExecutionCount { get; private set; }

        public event EventHandler Executed;

        public void Execute()
        {
            this.ExecutionCount++;
            this.Executed?.Invoke(this, EventArgs.Empty);
        }

        // Returns whether the action ran.
        public bool ExecuteIfAvailable()
        {
            if (!this.IsAvailable)
            {
                return false;
            }

            this.Execute();
            return true;
        }
    }

    // ValueChanged arguments that also carry the value the property had before.
    public class PresenterValueChangedEventArgs : ValueChangedEventArgs
    {
        public PresenterValueChangedEventArgs(IdentifiedValue newValue, IdentifiedValue oldValue, object initiator)
            : base(newValue, initiator)
        {
            this.OldValue = oldValue;
        }

        public IdentifiedValue OldValue { get; }
    }

    // Holds the presenter's properties; ChangeValue sets a property and raises ValueChanged.
    public class PresenterBase
    {
        private readonly Dictionary<PropDesc, Func<object>> getters = new Dictionary<PropDesc, Func<object>>();
        private readonly Dictionary<PropDesc, Action<object, object>> setters = new Dictionary<PropDesc, Action<object, object>>();

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public IdentifiedValue GetValue(PropDesc propDesc)
        {
            Func<object> getter;
            return propDesc != null && this.getters.TryGetValue(propDesc, out getter) ? new IdentifiedValue(propDesc, getter()) : null;
        }

        public void ChangeValue(IdentifiedValue newValue, object initiator)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue));
            }

            this.ChangeValue(newValue.PropDesc, newValue.Value, initiator);
        }

        public void ChangeValue(PropDesc propDesc, object value, object initiator = null)
        {
            Action<object, object> setter;
            if (propDesc == null || !this.setters.TryGetValue(propDesc, out setter))
            {
                throw new ArgumentException("The property does not belong to this presenter.", nameof(propDesc));
            }

            object oldValue = this.getters[propDesc]();
            if (Equals(oldValue, value))
            {
                return;
            }

            setter(value, initiator);
            this.ValueChanged?.Invoke(
                this,
                new PresenterValueChangedEventArgs(new IdentifiedValue(propDesc, value), new IdentifiedValue(propDesc, oldValue), initiator));
        }

        protected PropDesc<T> AddProperty<T>(string name, T initialValue, params T[] valueRange)
        {
            var propDesc = new PropDesc<T>(name, valueRange);
            propDesc.SetCurrValue(initialValue);
            this.getters[propDesc] = () => propDesc.GetCurrValue();
            this.setters[propDesc] = (value, initiator) => propDesc.SetCurrValue((T)value, initiator);
            return propDesc;
        }
    }

    public class ConnectionPresenter : PresenterBase
    {
        public ConnectionPresenter()
        {
            this.MajorFaultStatusProp = this.AddProperty("MajorFaultStatus", MajorFaultState.NO_FAULT, MajorFaultState.NO_FAULT, MajorFaultState.FAULT);
            this.SoftSwitchProp = this.AddProperty("SoftSwitch", SoftSwitchState.Program, SoftSwitchState.Program, SoftSwitchState.Run);
            this.IsBusyProp = this.AddProperty("IsBusy", false, false, true);
            this.UserActionProp = this.AddProperty("UserAction", default(UserAction), (UserAction[])Enum.GetValues(typeof(UserAction)));

            // The download and upload actions run the project's download and upload.
            this.DownloadAction.Executed += (sender, e) => SELDALOR.CCWShellUtilities.Micro800Utility.ExecuteDownload();
            this.UploadAction.Executed += (sender, e) => SELDALOR.CCWShellUtilities.Micro800Utility.ExecuteUpload(false);

            // A change to program or run mode changes the controller's mode.
            this.ValueChanged += (sender, e) =>
            {
                if (e.NewValue.PropDesc == this.SoftSwitchProp)
                {
                    ConnectedController.Instance.ChangeControllerMode((SoftSwitchState)e.NewValue.Value == SoftSwitchState.Run ? ControllerMode.RUN : ControllerMode.PROGRAM);
                }
            };

            // The connection toggle takes the controller online or offline.
            this.ToggleOnlineAction.Executed += (sender, e) =>
            {
                if (ConnectedController.Instance.IsOnline)
                {
                    ConnectedController.Instance.GoOffline();
                }
                else
                {
                    ConnectedController.Instance.GoOnline(UserAction.ToggleOnline);
                }
            };
        }

        public enum MajorFaultState
        {
            NO_FAULT,
            FAULT,
        }

        // Program mode comes first in the value range, run mode second.
        public enum SoftSwitchState
        {
            Program,
            Run,
        }

        public static ConnectionPresenter Instance { get; } = new ConnectionPresenter();

        // The controller's actions are available while it is online and busy with no other
        // operation; the connection toggle always is.
        private static bool IsControllerReady()
        {
            return ConnectedController.Instance.IsOnline && !ConnectedController.Instance.IsBusy;
        }

        public PropDesc<MajorFaultState> MajorFaultStatusProp { get; }

        public PropDesc<SoftSwitchState> SoftSwitchProp { get; }

        public PropDesc<bool> IsBusyProp { get; }

        public PropDesc<UserAction> UserActionProp { get; }

        public PresenterAction ToggleOnlineAction { get; } = new PresenterAction("ToggleOnline", () => true);

        public PresenterAction DownloadAction { get; } = new PresenterAction("Download", IsControllerReady);

        public PresenterAction UploadAction { get; } = new PresenterAction("Upload", IsControllerReady);

        public PresenterAction SecureAction { get; } = new PresenterAction("Secure", IsControllerReady);

        public PresenterAction SetPasswordAction { get; } = new PresenterAction("SetPassword", IsControllerReady);

        public PresenterAction ChangePasswordAction { get; } = new PresenterAction("ChangePassword", IsControllerReady);

        public PresenterAction ClearPasswordAction { get; } = new PresenterAction("ClearPassword", IsControllerReady);

        public PresenterAction CommunicationAccessAction { get; } = new PresenterAction("CommunicationAccess", IsControllerReady);

        public PresenterAction AxisMonitorAction { get; } = new PresenterAction("AxisMonitor", IsControllerReady);

        public PresenterAction ControllerDiagnoseAction { get; } = new PresenterAction("ControllerDiagnose", IsControllerReady);

        public PresenterAction FaultDiagnoseAction { get; } = new PresenterAction("FaultDiagnose", IsControllerReady);

        public PresenterAction NetworkDiagnoseAction { get; } = new PresenterAction("NetworkDiagnose", IsControllerReady);

        public bool IsAxisMonitorEnabled()
        {
            return this.AxisMonitorAction.IsAvailable;
        }
    }

    public class ControllerPresenter : PresenterBase
    {
        private bool isInterrupted;

        public ControllerPresenter()
        {
            this.UserDefinedNameProp = this.AddProperty<string>("UserDefinedName", null);
        }

        public static ControllerPresenter Instance { get; } = new ControllerPresenter();

        public PropDesc<string> UserDefinedNameProp { get; }

        // Raised when IsInterrupted changes.
        public event EventHandler InterrputChanged;

        public bool IsInterrupted
        {
            get
            {
                return this.isInterrupted;
            }

            set
            {
                if (this.isInterrupted == value)
                {
                    return;
                }

                this.isInterrupted = value;
                this.InterrputChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ExpansionIOPresenter : PresenterBase
    {
        public ExpansionIOPresenter()
        {
            this.NumSlotsProp = this.AddProperty("NumSlots", 0);
        }

        public static ExpansionIOPresenter Instance { get; } = new ExpansionIOPresenter();

        public bool IsAvailable { get; set; }

        public PropDesc<int> NumSlotsProp { get; }
    }

    public class UPConfigPresenter : PresenterBase
    {
        private readonly HashSet<int> udfbModeSlots = new HashSet<int>();

        public static UPConfigPresenter Instance { get; } = new UPConfigPresenter();

        public bool IsAvailable { get; set; }

        public void SetUDFBMode(int slot, bool isUDFBMode)
        {
            if (isUDFBMode)
            {
                this.udfbModeSlots.Add(slot);
            }
            else
            {
                this.udfbModeSlots.Remove(slot);
            }
        }

        public bool IsConfiguredUDFBMode(int slot)
        {
            return this.udfbModeSlots.Contains(slot);
        }
    }

    public class SelectionPresenter : PresenterBase
    {
        public SelectionPresenter()
        {
            this.FeatureSelectionProp = this.AddProperty<string>("FeatureSelection", null);
        }

        public static SelectionPresenter Instance { get; } = new SelectionPresenter();

        // The selected feature page name.
        public PropDesc<string> FeatureSelectionProp { get; }
    }

    public class CommonDiagnoseFunction
    {
        public static bool IsCommunicationDiagnoseAvailable()
        {
            return ConnectionPresenter.Instance != null && ConnectionPresenter.Instance.NetworkDiagnoseAction.IsAvailable;
        }
    }
}
