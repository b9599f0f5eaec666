using System;

namespace SELDALOR.FeatureMatrix
{
    public interface ICcwFeatureMatrixService
    {
        void Register(SELDALOR.Micro800Feature.LaptopFromMarsFeature arg0);
        void Unregister(string arg0);
    }
}
