// Stand-in for ControlFlash firmware update (SELDALOR.ControlFlash): the firmware service contract and the flashable-device interfaces.
using System;

namespace SELDALOR.ControlFlash
{
    // Service type under which IFirmwareUpdateService is registered.
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("791BC26B-0407-5A4B-B5E5-33F897DDF58F")]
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
