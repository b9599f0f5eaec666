// Stand-in for the RMD variable marker (SELDALOR.RunModeDownload.VariableMarker): keeps the registered variable consumers and their reference counts.
using System;
using System.Collections.Generic;

namespace SELDALOR.RunModeDownload.VariableMarker
{
    public delegate void VarRefChangedEventHandler(object sender, EventArgs e);

    // Something (a project) that references variables by name.
    public interface IVariableConsumer
    {
        event VarRefChangedEventHandler VariableReferenceChanged;

        IEnumerable<string> GetReferencedVariableName();
    }

    public class VarRefMonitor
    {
        private readonly List<IVariableConsumer> consumers = new List<IVariableConsumer>();
        private readonly Dictionary<string, int> referenceCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static VarRefMonitor Instance { get; } = new VarRefMonitor();

        public IList<IVariableConsumer> Consumers
        {
            get
            {
                return this.consumers.AsReadOnly();
            }
        }

        public void Register(IVariableConsumer consumer)
        {
            if (consumer == null || this.consumers.Contains(consumer))
            {
                return;
            }

            this.consumers.Add(consumer);
            consumer.VariableReferenceChanged += this.HandleVariableReferenceChanged;
        }

        public int GetReferenceCount(string variableName)
        {
            int count;
            return variableName != null && this.referenceCounts.TryGetValue(variableName, out count) ? count : 0;
        }

        // Recounts the variable names referenced by all registered consumers.
        public void Refresh()
        {
            this.referenceCounts.Clear();
            foreach (IVariableConsumer consumer in this.consumers)
            {
                IEnumerable<string> names = consumer.GetReferencedVariableName();
                if (names == null)
                {
                    continue;
                }

                foreach (string name in names)
                {
                    if (name == null)
                    {
                        continue;
                    }

                    int count;
                    this.referenceCounts.TryGetValue(name, out count);
                    this.referenceCounts[name] = count + 1;
                }
            }
        }

        private void HandleVariableReferenceChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }
    }
}
