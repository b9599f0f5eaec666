using System;

namespace SELDALOR.CatalogService
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CcwCatalogServiceAttribute : Attribute
    {
        public CcwCatalogServiceAttribute(System.Type arg0, int arg1) { }
    }

    public class BrowserItemDependency
    {
    }

    public class CatalogDetailsProvider
    {
        public string GetDeviceAdditionalDescriptionById(string name, System.Globalization.CultureInfo cultureInfo) { return default; }
        public string GetDeviceDescriptionById(string name, System.Globalization.CultureInfo cultureInfo) { return default; }
        public string GetDeviceKeywordById(string name, System.Globalization.CultureInfo cultureInfo) { return default; }
        public System.Version[] GetSupportedProjectVersionById(string name) { return default; }
        public void SetMergeBehaver(SELDALOR.CatalogService.MergeDetail arg0) { }
    }

    public interface IDeviceCatalog3
    {
    }

    public interface IDeviceCatalogItem
    {
        System.Type CamType { get; set; }
        object/*?*/ Name { get; set; } // CcwDeviceCatalog.cs:507
    }

    public interface IDeviceCatalogItem2
    {
    }

    public interface IDeviceCatalogDependencyItem
    {
    }

    public interface IHelpAbout
    {
    }

    public interface IHelpAboutInformation
    {
    }

    public interface IDeviceCatalogCompatibility
    {
    }

    public interface IExpandableNode
    {
    }
    public class CCWBrowserItemDependency
    {
    }

    public class HelpAboutInformation
    {
        public HelpAboutInformation(string productName, string copyRight, System.Version appVer, object/*?*/ arg3) { } // CcwDeviceCatalog.cs:966
    }

    public class ImageProvider
    {
        public static object/*?*/ GetImage(string name) { return default; } // CcwDeviceCatalog.cs:242
    }

    public class MergeDetail
    {
        public MergeDetail(SELDALOR.ControlInfoCollector.ControllerInfoProvider controllerInfoProvider) { }
    }
}
