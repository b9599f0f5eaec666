using System;

namespace SELDALOR.Micro800Feature
{
    public class LaptopFromMarsFeature
    {
        public LaptopFromMarsFeature(ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix localFeatureMatrix) { }
    }

    public class IoLockFeature
    {
        public IoLockFeature(ISaGRAF.Acf.Core.Rights.IAcfFeatureMatrix matrix, object/*?*/ camProject, object/*?*/ info) { } // SolutionListener.cs:119
    }
}
