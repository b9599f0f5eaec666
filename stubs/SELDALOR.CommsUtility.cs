// Stand-in for the workbench communication helpers (SELDALOR.CommsUtility): times a CIP exchange against a timeout.
using System;
using System.Diagnostics;

namespace SELDALOR.CommsUtility
{
    // Started by CreateAndStart; Result is the time elapsed since then, in microseconds.
    public class CipTimeoutRetyHelper
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        private CipTimeoutRetyHelper(long timeout)
        {
            this.Timeout = timeout;
        }

        // Timeout in microseconds.
        public long Timeout { get; }

        public long Result
        {
            get { return this.stopwatch.ElapsedTicks * 1000000L / Stopwatch.Frequency; }
        }

        public static CipTimeoutRetyHelper CreateAndStart(long timeout)
        {
            var helper = new CipTimeoutRetyHelper(timeout);
            helper.stopwatch.Start();
            return helper;
        }
    }
}
