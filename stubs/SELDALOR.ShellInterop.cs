// Stand-in for the workbench shell interop (SELDALOR.ShellInterop): user preferences and the current user's write permission.
using System;

namespace SELDALOR.ShellInterop
{
    public static class CCWPreferencesDataAccess
    {
        // "Always use the latest firmware revision" preference.
        public static bool LatestFirmwareRevision { get; set; }
    }

    public static class Permission
    {
        // Whether the current user may write (change projects or controllers); code sets it.
        public static bool WritePermissions { get; set; }

        public static bool HasWritePermissions()
        {
            return WritePermissions;
        }
    }
}
