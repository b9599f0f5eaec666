/*
 * Exported through MEF as an IControllerNodeStyle, this style sets fixed catalog, category, name
 * and description text and two style Guids in its constructor, and reports the offline Guid as its
 * default.
 */
namespace SELDALOR.Vsx.NodeStyles
{
    using System;
    using System.ComponentModel.Composition;
    using System.Drawing;

    [Export(typeof(IControllerNodeStyle))]
    public class Micro820ControllerNodeStyle : IControllerNodeStyle
    {
        private const string CategoryName = "Micro820";

        private const string DefaultDescription = "Micro820Style";

        /// <summary>
        /// The Guids are public static so other code can compare a node's style against them
        /// without an instance.
        /// </summary>
        public static readonly Guid offlineStyle = new Guid("5427A315-5955-4B3F-8044-F2FDFA086EEA");

        public static readonly Guid onlineStyle = new Guid("125689AD-836F-4A45-B94E-56607F54BDE4");

        public Micro820ControllerNodeStyle()
        {
            // Category and Name both come from CategoryName, so changing that constant changes
            // both.
            this.Catalog = "LC20";
            this.Category = CategoryName;
            this.Name = CategoryName;
            this.Description = DefaultDescription;
            
            this.OfflineStyle = offlineStyle;
            this.OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                // The image is read from the resource class on every get, not stored on the
                // instance.
                return SELDALOR.Micro800.Globalization.ShellAndIFRes.Micro820;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle
        {
            get
            {
                // DefaultStyle follows OfflineStyle, so it can never differ from the offline Guid.
                return this.OfflineStyle;
            }
        }
    }
}
