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

    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("8B16292E-4DCF-542D-865B-881401013CED")]
    public interface ICcwFeatureMatrixService
    {
        void Register(CcwFeature feature);
        void Unregister(string featureName);
    }

    // The service keeps the registered features by name; registering a name again replaces it.
    public class CcwFeatureMatrixService : ICcwFeatureMatrixService
    {
        public System.Collections.Generic.Dictionary<string, CcwFeature> Features { get; } = new System.Collections.Generic.Dictionary<string, CcwFeature>();

        public void Register(CcwFeature feature)
        {
            Features[feature.Name] = feature;
        }

        public void Unregister(string featureName)
        {
            Features.Remove(featureName);
        }
    }
}
