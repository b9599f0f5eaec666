using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Shell.Interop;

namespace SELDALOR.Vsx
{
    /// <summary>
    /// Wraps any OutputWindow pane and allows writing of trace and debug info to it.
    /// </summary>
    internal sealed class DebugConsole : TraceListener
    {
        private Action<string> OutputString;
        private bool UseCrWl = true;//Assume CR will be used for WriteLine

        /// <summary>
        /// To be called by native code.
        /// </summary>
        /// <param name="output"></param>
        public DebugConsole(IVsOutputWindowPane output)
        {
            OutputString = s => output.OutputString(s);
            // Passing true registers the listener with Debug only, not Trace. Each construction or
            // Init call adds the listener again, so repeated calls duplicate the output.
            Init(true, true); // Default to using Both trace and Debug system
        }

        /// <summary>
        /// Managed access constructor.
        /// </summary>
        /// <param name="output"></param>
        public DebugConsole(EnvDTE.OutputWindowPane output)
        {
            OutputString = s => output.OutputString(s);
            Init(true, true);
        }

        /// <summary>
        /// Choosing Debug or Trace is exclusive. The newline choice can be changed later with
        /// SetNewLine.
        /// </summary>
        public void Init(bool UseDebugOutput, bool UseCrForWriteLine)
        {
            if (UseDebugOutput)
                Debug.Listeners.Add(this);
            else
                Trace.Listeners.Add(this);

            SetNewLine(UseCrForWriteLine);
        }

        /// <summary>
        /// Set newline behaviour to \r\n or \n
        /// </summary>
        /// <param name="UseCrForWriteLine"></param>
        public void SetNewLine(bool UseCrForWriteLine) { UseCrWl = UseCrForWriteLine; }

        public override void Write(string message)
        {
            OutputString(message);
        }

        public override void WriteLine(string message)
        {
            if (UseCrWl)
            {
                OutputString(String.Format("{0}\r\n", message));
            }
            else
            {
                OutputString(String.Format("{0}\n", message));
            }
        }

    }

}
