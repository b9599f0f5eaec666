// Stand-in for the device network model (ISaGRAF.Acf.Control.Network): device nodes and the device (target) descriptions they use.
using System;
using ISaGRAF.Acf.Core.Authoring;

namespace ISaGRAF.Acf.Control.Network
{
    public interface IAcfDeviceInfo : IAcfNamedPart
    {
    }

    public class AcfDeviceInfo : IAcfDeviceInfo
    {
        public string Name { get; set; }
    }

    public interface IAcfDeviceNode : IAcfNamedPart
    {
        // The device description (target) of the node.
        IAcfDeviceInfo Info { get; set; }
    }
}
