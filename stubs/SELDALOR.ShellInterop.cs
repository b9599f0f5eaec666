using System;

namespace SELDALOR.ShellInterop
{
    public class CCWPreferencesDataAccess
    {
        public static bool LatestFirmwareRevision { get; set; }
    }

    public class Permission
    {
        public static bool HasWritePermissions() { return default; }
    }
}
