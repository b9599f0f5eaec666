// Stand-in for ControlFlash firmware update (SELDALOR.ControlFlash): the firmware service contract and the flashable-device interfaces.
using System;

namespace SELDALOR.ControlFlash
{
    // Service type under which IFirmwareUpdateService is registered.
    public class SFirmwareUpdateService
    {
    }

    public interface IFirmwareUpdateService
    {
        IControlFlashWrapper ControlFlashWrapper { get; set; }
        void OpenFirmwareUpdateWindow(string connectionPath, IFlashableDevice flashableDevice, bool isModal);
        void OpenFirmwareResetWindow(string connectionPath, IFactoryResettableDevice factoryResettableDevice, bool isModal);
    }

    public interface IFlashableDevice
    {
    }

    public interface IFactoryResettableDevice
    {
    }

    public interface IControlFlashWrapper
    {
    }
}
