// Stand-in for the workbench's device catalog service (SELDALOR.CatalogService): catalog, catalog item and help-about contracts the package implements.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SELDALOR.ControlInfoCollector;

namespace SELDALOR.CatalogService
{
    // Registers a catalog type with the workbench; Order sorts the registered catalogs.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CcwCatalogServiceAttribute : Attribute
    {
        public CcwCatalogServiceAttribute(Type catalogType, int order)
        {
            this.CatalogType = catalogType;
            this.Order = order;
        }

        public Type CatalogType { get; }

        public int Order { get; }
    }

    public interface IDeviceCatalog
    {
        Type CamType { get; }

        bool CanCreateFromCommResponse(RA.UDC.Comm.CommConnection comm);

        void CreateFromCatalogItem(IDeviceCatalogItem catalogItem);

        void CreateFromCommResponse(RA.UDC.Comm.CommConnection comm);

        void CreateFromObject(object o, Type type);

        List<IDeviceCatalogItem> GetCatalogItems();

        void SetAdditionalParameters(List<KeyValuePair<object, object>> additionalParams);

        bool CanUseClipboardData(IDataObject clipboardData);

        void SetClipboardData(IDataObject clipboardData);

        event EventHandler<EventArgs> CatalogUpdated;
    }

    public interface IDeviceCatalogDragEvents
    {
        void BeginDragEventRaised(ItemDragEventArgs e);

        void EndDragEventRaised(ItemDragEventArgs e);

        void ItemAfterSelectEventRaised(TreeViewEventArgs e);
    }

    public interface IDeviceCatalog3 : IDeviceCatalog, IDeviceCatalogDragEvents
    {
        void CreateFromCatalogItem(IDeviceCatalogItem catalogItem, Version selectedVersion, string connectionPath);
    }

    public interface IDeviceCatalogItem
    {
        Type CamType { get; }

        object CatalogItemData { get; }

        string Category { get; }

        Image Image { get; }

        string Name { get; }

        string FullPath { get; }

        BrowserItemDependency BrowserItemDependency { get; }

        string GetAdditionalDescription(CultureInfo cultureInfo);

        string GetDescription(CultureInfo cultureInfo);

        string GetKeywords(CultureInfo cultureInfo);

        Image[] DeviceImage { get; }

        Version MinimumCcwVersion { get; }

        Version[] SupportedProjectVersion { get; }

        List<KeyValuePair<object, object>> AdditionalParameterList { get; }
    }

    public interface IDeviceCatalogItem2 : IDeviceCatalogItem
    {
        string CatalogName { get; }
    }

    public interface IDeviceCatalogDependencyItem
    {
        string ItemDependencyKey { get; }
    }

    public interface IDeviceCatalogCompatibility
    {
        string CCWSoftwareVersion { get; }

        bool ValidateProject(string ccwProductVersion, out string messageOnInvalid, out int validityFlag);
    }

    public interface IExpandableNode
    {
        bool Expanded { get; set; }
    }

    public interface IHelpAbout
    {
        IEnumerable<IHelpAboutInformation> GetHelpAboutInformation();
    }

    public interface IHelpAboutInformation
    {
        string ProductName { get; }

        string Copyright { get; }

        Version Version { get; }

        Image Logo { get; }
    }

    public class HelpAboutInformation : IHelpAboutInformation
    {
        public HelpAboutInformation(string productName, string copyright, Version version, Image logo)
        {
            this.ProductName = productName;
            this.Copyright = copyright;
            this.Version = version;
            this.Logo = logo;
        }

        public string ProductName { get; }

        public string Copyright { get; }

        public Version Version { get; }

        public Image Logo { get; }
    }

    // What a catalog item needs from the connection browser before it can be created.
    public class BrowserItemDependency
    {
    }

    public class CCWBrowserItemDependency : BrowserItemDependency
    {
    }

    // Catalog images by device name; a name nobody registered has no image (null).
    public static class ImageProvider
    {
        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        public static void RegisterImage(string name, Image image)
        {
            lock (images)
            {
                images[name] = image;
            }
        }

        public static Image GetImage(string name)
        {
            lock (images)
            {
                Image image;
                return name != null && images.TryGetValue(name, out image) ? image : null;
            }
        }
    }

    // Device details come from the merge behaviour (the installed controller information);
    // without one, or for an unknown device, descriptions are null and no versions are supported.
    public class CatalogDetailsProvider
    {
        private MergeDetail mergeDetail;

        public void SetMergeBehaver(MergeDetail mergeDetail)
        {
            this.mergeDetail = mergeDetail;
        }

        public string GetDeviceDescriptionById(string name, CultureInfo cultureInfo)
        {
            return this.Find(name)?.Description;
        }

        public string GetDeviceAdditionalDescriptionById(string name, CultureInfo cultureInfo)
        {
            return this.Find(name)?.AdditionalDescription;
        }

        public string GetDeviceKeywordById(string name, CultureInfo cultureInfo)
        {
            return this.Find(name)?.Keywords;
        }

        public Version[] GetSupportedProjectVersionById(string name)
        {
            ControllerInfo info = this.Find(name);
            return info == null ? new Version[0] : info.SupportedProjectVersions.ToArray();
        }

        private ControllerInfo Find(string name)
        {
            return this.mergeDetail?.GetDetail(name);
        }
    }

    public class MergeDetail
    {
        private readonly ControllerInfoProvider controllerInfoProvider;

        public MergeDetail(ControllerInfoProvider controllerInfoProvider)
        {
            this.controllerInfoProvider = controllerInfoProvider;
        }

        public ControllerInfo GetDetail(string name)
        {
            return this.controllerInfoProvider?.FindControllerInfo(name);
        }
    }
}
