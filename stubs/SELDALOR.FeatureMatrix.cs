// Stand-in for the CCW feature matrix service (SELDALOR.FeatureMatrix): features registered and removed by name.
using System;
using ISaGRAF.Acf.Core.Rights;

namespace SELDALOR.FeatureMatrix
{
    // Base of the features handed to ICcwFeatureMatrixService; Name is the key Unregister uses.
    public abstract class CcwFeature
    {
        protected CcwFeature(IAcfFeatureMatrix featureMatrix)
            : this(null, featureMatrix)
        {
        }

        protected CcwFeature(string name, IAcfFeatureMatrix featureMatrix)
        {
            this.Name = name ?? this.GetType().Name;
            this.FeatureMatrix = featureMatrix;
        }

        public string Name { get; }
        public IAcfFeatureMatrix FeatureMatrix { get; }
    }

    public interface ICcwFeatureMatrixService
    {
        void Register(CcwFeature feature);
        void Unregister(string featureName);
    }
}
