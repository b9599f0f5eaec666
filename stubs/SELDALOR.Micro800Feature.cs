// Stand-in for the Micro800 features (SELDALOR.Micro800Feature): feature objects that hold what they were created with.
using System;
using ISaGRAF.Acf.Control.Network;
using ISaGRAF.Acf.Core.Authoring;
using ISaGRAF.Acf.Core.Rights;
using SELDALOR.FeatureMatrix;

namespace SELDALOR.Micro800Feature
{
    public class LaptopFromMarsFeature : CcwFeature
    {
        public LaptopFromMarsFeature(IAcfFeatureMatrix localFeatureMatrix)
            : base(localFeatureMatrix)
        {
        }
    }

    public class IoLockFeature : CcwFeature
    {
        // The key SolutionListener unregisters the feature with.
        public const string FeatureName = "IO_Lock";

        public IoLockFeature(IAcfFeatureMatrix matrix, IAcfCamProject camProject, IAcfDeviceInfo deviceInfo)
            : base(FeatureName, matrix)
        {
            this.CamProject = camProject;
            this.DeviceInfo = deviceInfo;
        }

        public IAcfCamProject CamProject { get; }
        public IAcfDeviceInfo DeviceInfo { get; }
    }
}
