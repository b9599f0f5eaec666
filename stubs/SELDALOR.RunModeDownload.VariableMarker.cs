using System;

namespace SELDALOR.RunModeDownload.VariableMarker
{
    public interface IVariableConsumer
    {
    }

    public delegate void VarRefChangedEventHandler(object sender, EventArgs e);
    public static class VarRefMonitor
    {
        public static SELDALOR.RunModeDownload.VariableMarker.VarRefMonitor Instance { get; set; }
        public void Register(SELDALOR.RunModeDownload.VariableMarker.IVariableConsumer arg0) { }
    }
}
