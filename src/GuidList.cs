namespace SELDALOR.Vsx
{
    using System;

    /// <summary>
    /// Helper class that stores all GUIDs used across VSIP Managed Package.
    /// GUIDs are defined as static fields of a static class;
    /// "Guid" should always be the suffix, as in MyGuid.
    /// </summary>
    public static class GuidList
    {
        /// <summary>
        /// This is ROWZ: Main guid
        /// </summary>
        public const string GuidCcwVsxPackageString = "0620fc9e-3fd3-45a2-9d47-c1174b0ade2b";

        /// <summary>
        /// This is the guild for programs when visible in the project organizer
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public const string GuidOptimusProgramsFolderOpenStyleString = "FD800C19-8ACA-4322-8F37-5839C6194712";

        /// <summary>
        /// This is the guild for function blocks when visible in the project organizer
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public const string GuidOptimusFunctionBlocksFolderOpenStyleString = "03AAEC30-AD46-49D0-8652-F398DC6905E6";

        /// <summary>
        /// This is the guild for functions when visible in the project organizer
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public const string GuidOptimusFunctionsFolderOpenStyleString = "03AAEC30-AD46-49D0-8652-F398DC6905E7";

        /// <summary>
        /// This is guid for Micro800 tool window
        /// </summary>
        public const string GuidMicro800WindowString = "{78188AE3-316D-4A6B-8AD1-D985B7B8D0ED}";

        /// <summary>
        /// This is the guild for Project Organizer window
        /// </summary>
        public const string GuidProjectOrganizerWindowString = "{e8c766a4-a108-45ba-9eef-d893af7d438f}";

        /// <summary>
        /// This is guid for Device Toolbox tool window
        /// </summary>
        public const string GuidDeviceToolboxWindowString = "{fab60ffe-85d2-458a-a6f1-4ae737557552}";

        /// <summary>
        /// This is the G
        /// </summary>
        public const string GuidControllerDeviceMenuCmdSetString = "39D28AF3-E975-4B34-BBE0-7F6FB0E9149A";

        /// <summary>
        /// This is the G for download in run mode menu cmd set
        /// </summary>
        public const string GuidTargetExecutionCmdSetString = "827ABD9B-ACBC-4D4F-935F-8CAF96EB6B9C";

        /// <summary>
        /// This is the guild for programs when visible in the project organizer
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public static readonly Guid GuidOptimusProgramsFolderOpenStyle = new Guid(GuidOptimusProgramsFolderOpenStyleString);

        /// <summary>
        /// This is the guild for function blocks when visible in the project organizer
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public static readonly Guid GuidOptimusFunctionBlocksFolderOpenStyle = new Guid(GuidOptimusFunctionBlocksFolderOpenStyleString);

        /// <summary>
        /// This is the guild for functions when visible in the project organizer.
        /// DO NOT CHANGE Guild due to persisted on HDD!!!
        /// </summary>
        public static readonly Guid GuidOptimusFunctionsFolderOpenStyle = new Guid(GuidOptimusFunctionsFolderOpenStyleString);

        /// <summary>
        /// This is the guild id declared in the vsct file.
        /// </summary>
        public static readonly Guid GuidMicro800Window = new Guid(GuidMicro800WindowString);

        /// <summary>
        /// This is the guild for Project Organizer window
        /// </summary>
        public static readonly Guid GuidProjectOrganizerWindow = new Guid(GuidProjectOrganizerWindowString);

        /// <summary>
        /// This is the guild id declared in the vsct file.
        /// </summary>
        public static readonly Guid GuidDeviceToolboxWindow = new Guid(GuidDeviceToolboxWindowString);

        /// <summary>
        /// This is the G
        /// </summary>
        public static readonly Guid GuidControllerDeviceMenuCmdSet = new Guid(GuidControllerDeviceMenuCmdSetString);

        /// <summary>
        /// This is the G for download in run mode menu cmd set
        /// </summary>
        public static readonly Guid GuidTargetExecutionCmdSet = new Guid(GuidTargetExecutionCmdSetString);
    }
}
