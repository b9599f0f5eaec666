/*
 * Supplies the display style for a controller node by matching a product name against catalog
 * substrings. The node style classes are exported through MEF. ControllerNodeStyleProvider
 * composes itself against an assembly catalog on the first GetNodeStyle or GetNodeStyles call,
 * which fills its imported style list. Each exported style carries a catalog substring, display
 * strings, an image and offline and online style GUIDs. NodeStyleProviders hands out one shared
 * provider, created on first access under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Drawing;
using System.Reflection;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.InfoModelBase;

namespace SELDALOR.Vsx
{
    public class ControllerNodeStyleProvider : IControllerNodeStyleProvider
    {
        /// <summary>
        /// Set once Compose has filled nodeStyles, so the catalog and container are built at most
        /// once per provider instance.
        /// </summary>
        private bool isComposed;
        /// <summary>
        /// Filled by MEF in Compose with the IControllerNodeStyle exports found in the catalog
        /// assembly; it is null until then, so read it only after Compose.
        /// </summary>
        [ImportMany(typeof(IControllerNodeStyle))]
        private IEnumerable<IControllerNodeStyle> nodeStyles;

        /// <summary>
        /// Returns the first style whose Catalog occurs in productName and stops there. Failing
        /// that, it returns the last style whose Catalog is a substring of "LC00", which among the
        /// exports here is only the Micro800 style. Example: "2080-LC30-24QWB" contains "LC30" and
        /// yields the Micro830 style, while "2080-XYZ" matches nothing and falls back to the
        /// Micro800 style. Returns null when neither case is met, and a null productName throws.
        /// </summary>
        public IControllerNodeStyle GetNodeStyle(string productName)
        {
            Compose();
            IControllerNodeStyle firstMatch = null;
            IControllerNodeStyle bestMatch = null;
            foreach (var style in nodeStyles)
            {
                string catalog = style.Catalog;
                if (productName.Contains(catalog))
                {
                    bestMatch = style;
                    break;
                }
                // Fallback candidate: a style whose Catalog is contained in "LC00". It is used
                // only if no style matches productName directly.
                if ("LC00".Contains(catalog))
                {
                    firstMatch = style;
                }
            }
            return bestMatch ?? firstMatch;
        }

        /// <summary>
        /// Composes on first use and returns the imported collection itself rather than a copy of
        /// it.
        /// </summary>
        public IEnumerable<IControllerNodeStyle> GetNodeStyles()
        {
            Compose();
            return nodeStyles;
        }

        /// <summary>
        /// Chooses the assembly scanned for style exports, so a subclass can compose from a
        /// different assembly. It is read only during the first composition.
        /// </summary>
        protected virtual Assembly GetCatalogAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        private void Compose()
        {
            if (isComposed)
            {
                return;
            }
            // Builds a catalog over that single assembly and a thread-safe container (second
            // argument true), then satisfies this instance's imports, which assigns nodeStyles.
            AggregateCatalog catalog = new AggregateCatalog();
            Assembly catalogAssembly = GetCatalogAssembly();
            catalog.Catalogs.Add(new AssemblyCatalog(catalogAssembly));
            CompositionContainer container = new CompositionContainer(catalog, true);
            container.ComposeParts(this);
            // Set only after ComposeParts returns, so a composition failure leaves the flag false
            // and the next call tries again.
            isComposed = true;
        }
    }

    #region Node style export classes

    /// <summary>
    /// Exported so the provider's ImportMany picks it up. Its Catalog "LC00" also makes it the
    /// fallback in GetNodeStyle, and unlike the other styles its Category is empty.
    /// </summary>
    [Export(typeof(IControllerNodeStyle))]
    public class Micro800ControllerNodeStyle : IControllerNodeStyle
    {
        /// <summary>
        /// Shared identifiers returned through OfflineStyle and OnlineStyle; DefaultStyle returns
        /// the offline one.
        /// </summary>
        public static readonly Guid offlineStyle = new Guid("5333623A-2E0B-44f7-8212-D89311736E5D");
        public static readonly Guid onlineStyle = new Guid("A33A47BA-C7A3-422A-90B3-894A35DD127A");

        private const string CategoryName = "Micro800";
        private const string DefaultDescription = "Micro800Style";

        public Micro800ControllerNodeStyle()
        {
            Catalog = "LC00";
            Category = String.Empty;
            Name = CategoryName;
            Description = DefaultDescription;
            OfflineStyle = offlineStyle;
            OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                return Micro800.Globalization.ShellAndIFRes.Micro800;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle { get { return OfflineStyle; } }
    }

    /// <summary>
    /// Chosen when the product name contains "LC10". Category and Name both carry the model name.
    /// </summary>
    [Export(typeof(IControllerNodeStyle))]
    public class Micro810ControllerNodeStyle : IControllerNodeStyle
    {
        public static readonly Guid offlineStyle = new Guid("9DA769AE-DE1F-4EFA-9C79-55A8938EC5B2");
        public static readonly Guid onlineStyle = new Guid("CDC0587F-75B5-413F-8753-C468F2E8974A");

        private const string CategoryName = "Micro810";
        private const string DefaultDescription = "Micro810Style";

        public Micro810ControllerNodeStyle()
        {
            Catalog = "LC10";
            Category = CategoryName;
            Name = CategoryName;
            Description = DefaultDescription;
            OfflineStyle = offlineStyle;
            OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                return Micro800.Globalization.ShellAndIFRes.Micro810;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle { get { return OfflineStyle; } }
    }

    /// <summary>
    /// Matched by "LC30" and otherwise built the same way as the other exports.
    /// </summary>
    [Export(typeof(IControllerNodeStyle))]
    public class Micro830ControllerNodeStyle : IControllerNodeStyle
    {
        public static readonly Guid offlineStyle = new Guid("076A3483-F80C-4879-9245-EF97C7EA07F2");
        public static readonly Guid onlineStyle = new Guid("19EED097-A89F-437B-98B1-135C8018C3CB");

        private const string CategoryName = "Micro830";
        private const string DefaultDescription = "Micro830Style";

        public Micro830ControllerNodeStyle()
        {
            Catalog = "LC30";
            Category = CategoryName;
            Name = CategoryName;
            Description = DefaultDescription;
            OfflineStyle = offlineStyle;
            OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                return Micro800.Globalization.ShellAndIFRes.Micro830_10_16pt;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle { get { return OfflineStyle; } }
    }

    /// <summary>
    /// Matched by "LC50".
    /// </summary>
    [Export(typeof(IControllerNodeStyle))]
    public class Micro850ControllerNodeStyle : IControllerNodeStyle
    {
        public static readonly Guid offlineStyle = new Guid("12226835-A05C-4A0F-8C99-6B7FB342E87E");
        public static readonly Guid onlineStyle = new Guid("63AD4D96-F2E9-42D2-9661-8CDA501A760A");

        private const string CategoryName = "Micro850";
        private const string DefaultDescription = "Micro850Style";

        public Micro850ControllerNodeStyle()
        {
            Catalog = "LC50";
            Category = CategoryName;
            Name = CategoryName;
            Description = DefaultDescription;
            OfflineStyle = offlineStyle;
            OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                return Micro800.Globalization.ShellAndIFRes.Micro850_24pt;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle { get { return OfflineStyle; } }
    }

    /// <summary>
    /// Matched by "LC70".
    /// </summary>
    [Export(typeof(IControllerNodeStyle))]
    public class Micro870ControllerNodeStyle : IControllerNodeStyle
    {
        public static readonly Guid offlineStyle = new Guid("40AA5E39-212A-4981-AB3C-8BE29A0AC8A0");
        public static readonly Guid onlineStyle = new Guid("00694BCE-52A2-4334-8377-735A251F7F72");

        private const string CategoryName = "Micro870";
        private const string DefaultDescription = "Micro870Style";

        public Micro870ControllerNodeStyle()
        {
            Catalog = "LC70";
            Category = CategoryName;
            Name = CategoryName;
            Description = DefaultDescription;
            OfflineStyle = offlineStyle;
            OnlineStyle = onlineStyle;
        }

        public string Catalog { get; private set; }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Image
        {
            get
            {
                return Micro800.Globalization.ShellAndIFRes.Micro870_24pt;
            }
        }

        public Guid OfflineStyle { get; private set; }

        public Guid OnlineStyle { get; private set; }

        public Guid DefaultStyle { get { return OfflineStyle; } }
    }
    #endregion Node style export classes

    /// <summary>
    /// Holds the process-wide provider. The lock ensures that concurrent first reads create just
    /// one instance.
    /// </summary>
    public static class NodeStyleProviders
    {
        private static IControllerNodeStyleProvider controllerNodeStyleProviderInstance;
        private static readonly object LockObj = new object();

        public static IControllerNodeStyleProvider ControllerNodeStyleProviderInstance
        {
            get
            {
                lock (LockObj)
                {
                    // Creates the provider on first access. Its MEF composition is still deferred
                    // until the first style lookup.
                    return controllerNodeStyleProviderInstance ?? (controllerNodeStyleProviderInstance = new ControllerNodeStyleProvider());
                }
            }
        }
    }
}
