// Stand-in for the workbench UI framework (SELDALOR.UI.Framework): presenter property values, their change events and the message box.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SELDALOR.UI.Framework
{
    // A presenter property; ValueChanged is raised when its current value changes.
    public class PropDesc
    {
        public PropDesc(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        protected void OnValueChanged(IdentifiedValue newValue, object initiator)
        {
            this.ValueChanged?.Invoke(this, new ValueChangedEventArgs(newValue, initiator));
        }
    }

    // A presenter property holding a value of type T, with the range of values it may take.
    public class PropDesc<T> : PropDesc
    {
        private T currentValue;

        public PropDesc(string name, params T[] valueRange)
            : base(name)
        {
            this.RawValueRange = new List<T>(valueRange ?? new T[0]);
        }

        public List<T> RawValueRange { get; }

        public List<IdentifiedValue> ValueRange
        {
            get { return this.RawValueRange.Select(value => new IdentifiedValue(this, value)).ToList(); }
        }

        public T GetCurrValue()
        {
            return this.currentValue;
        }

        public void SetCurrValue(T value, object initiator = null)
        {
            if (EqualityComparer<T>.Default.Equals(this.currentValue, value))
            {
                return;
            }

            this.currentValue = value;
            this.OnValueChanged(new IdentifiedValue(this, value), initiator);
        }
    }

    // A value tagged with the property it belongs to.
    public class IdentifiedValue
    {
        public IdentifiedValue(PropDesc propDesc, object value)
        {
            this.PropDesc = propDesc;
            this.Value = value;
        }

        public PropDesc PropDesc { get; }

        public object Value { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs()
        {
        }

        public ValueChangedEventArgs(IdentifiedValue newValue, object initiator)
        {
            this.NewValue = newValue;
            this.Initiator = initiator;
        }

        public IdentifiedValue NewValue { get; set; }

        // Whoever made the change, so a subscriber can skip its own changes.
        public object Initiator { get; set; }
    }

    // Shows nothing: every call records its message and caption, and Show returns the preset Result.
    public static class CCWMessageBox
    {
        public static DialogResult Result { get; set; } = DialogResult.None;

        public static string LastMessage { get; private set; }

        public static string LastCaption { get; private set; }

        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Record(message, caption);
            return Result;
        }

        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Record(message, caption);
            return Result;
        }

        public static void ShowError(string message, string caption)
        {
            Record(message, caption);
        }

        public static void ShowWarning(string message, string caption)
        {
            Record(message, caption);
        }

        private static void Record(string message, string caption)
        {
            LastMessage = message;
            LastCaption = caption;
        }
    }
}
