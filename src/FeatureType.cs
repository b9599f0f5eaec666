namespace SELDALOR.Vsx
{
    /// <summary>
    /// Internal PackagePoint feature type.
    /// </summary>
    internal enum FeatureType
    {
        /// <summary>
        /// None is zero, so a default value means no feature.
        /// </summary>
        None = 0,
        FeatureDebug = 1,
        FeatureBuild = 2,
    }
}
