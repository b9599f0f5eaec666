using System;

namespace ISaGRAF.Acf.Control.Network
{
    public interface IAcfDeviceNode
    {
        object/*?*/ Info { get; set; } // ExpansionIODevice.cs:493
        object/*?*/ Name { get; set; } // OptimusControllerNodeType.cs:123
    }

    public interface IAcfDeviceInfo
    {
        object/*?*/ Name { get; set; } // Isa5DocumentManagerExpress.cs:211
    }
}
