namespace SELDALOR.Vsx
{
    using System.Drawing;

    /// <summary>
    /// The resources of the VSPackage: the pictures of the connection toolbar and the captions
    /// of the project tree. The pictures are blank placeholders.
    /// </summary>
    internal static class VSPackage
    {
        internal static Bitmap Connected
        {
            get { return Blank(); }
        }

        internal static Bitmap Disconnected
        {
            get { return Blank(); }
        }

        internal static Bitmap DiagnoseFault
        {
            get { return Blank(); }
        }

        internal static Bitmap Faulted
        {
            get { return Blank(); }
        }

        internal static string ProjectOrganizerNodeCaptionFunctions
        {
            get { return "Functions"; }
        }

        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
