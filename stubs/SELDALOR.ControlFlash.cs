using System;

namespace SELDALOR.ControlFlash
{
    public class SFirmwareUpdateService
    {
    }

    public interface IFirmwareUpdateService
    {
        SELDALOR.ControlFlash.IControlFlashWrapper ControlFlashWrapper { get; set; }
        void OpenFirmwareResetWindow(object/*?*/ micro800ConnectionPath, SELDALOR.ControlFlash.IFactoryResettableDevice factoryResettableController, bool arg2); // Micro800MenuCommandService.cs:1410
        void OpenFirmwareUpdateWindow(object/*?*/ micro800ConnectionPath, SELDALOR.ControlFlash.IFlashableDevice flashableController, bool arg2); // Micro800MenuCommandService.cs:1378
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
