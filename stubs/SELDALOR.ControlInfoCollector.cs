// Stand-in for the installed-controller information collector (SELDALOR.ControlInfoCollector): descriptions and supported versions per controller.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDALOR.ControlInfoCollector
{
    // Catalog details of one controller, keyed by its catalog name.
    public class ControllerInfo
    {
        public ControllerInfo(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public string Description { get; set; }

        public string AdditionalDescription { get; set; }

        public string Keywords { get; set; }

        public List<Version> SupportedProjectVersions { get; } = new List<Version>();
    }

    // Collects the controller information registered in InstalledControllers.
    public class Micro800ControllerInfoCollector
    {
        public static List<ControllerInfo> InstalledControllers { get; } = new List<ControllerInfo>();

        public List<ControllerInfo> GetControllerInfo()
        {
            lock (InstalledControllers)
            {
                return InstalledControllers.ToList();
            }
        }
    }

    public class ControllerInfoProvider
    {
        private readonly List<ControllerInfo> controllerInfos;

        public ControllerInfoProvider(IEnumerable<ControllerInfo> controllerInfos)
        {
            this.controllerInfos = controllerInfos == null ? new List<ControllerInfo>() : controllerInfos.ToList();
        }

        // Names compare case-insensitively; an unknown name gives null.
        public ControllerInfo FindControllerInfo(string name)
        {
            return this.controllerInfos.FirstOrDefault(info => string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
