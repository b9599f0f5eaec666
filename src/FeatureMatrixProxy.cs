namespace SELDALOR.Vsx
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Feature matrix proxy to export and be used by other plugins   
    /// </summary>
    public class FeatureMatrixProxy
    {
        /// <summary>
        /// Compile/Verify feature matrix.
        /// </summary>
        private static FeatureMatrix localFeatureMatrixForDebug;

        /// <summary>
        /// Build feature matrix.
        /// </summary>
        private static FeatureMatrix localFeatureMatrixForBuild;

        /// <summary>
        /// The guid for the compile/Verify feture
        /// </summary>
        private static readonly Guid GuidFeatureMatrixForDebug = new Guid("A4555B1C-AA82-4212-B207-34A39EDB0598");

        /// <summary>
        /// The guid for the build feture
        /// </summary>
        private static readonly Guid GuidFeatureMatrixForBuild = new Guid("78BB0BB1-28C3-43D5-AEA1-9C15C1C9CB91");

        /// <summary>
        /// Gets LocalFeatureMatrixForDebug
        /// </summary>
        internal static FeatureMatrix LocalFeatureMatrixForDebug
        {
            get
            {
                // If the debug matrix has not been initialized, a fresh FeatureMatrix without Init
                // is returned and nothing is cached, so calling access methods on it fails when
                // the getter tries to resolve services.
                if (localFeatureMatrixForDebug != null)
                {
                    return localFeatureMatrixForDebug;
                }

                return new FeatureMatrix();
            }
        }

        /// <summary>
        /// Refresh menu based on isEnable.
        /// </summary>
        /// <param name="featureMatrixObject">Local feature matrix</param>
        /// <param name="isEnable">If it is enabled</param>
        private static void RefreshMenu(FeatureMatrix featureMatrixObject, bool isEnable)
        {
            if (isEnable)
            {
                featureMatrixObject.RemoveAccessConstraints();
            }
            else
            {
                featureMatrixObject.DisableAccess();
            }
        }

        /// <summary>
        /// This method refreshes the build menu when the controller gets online or offline
        /// </summary>
        /// <param name="isEnable">If the state is online.</param>
        public static void RefreshBuildMenu(bool isEnable)
        {   
            // This needs InitializeLocalBuildFeatureMatrix to have run first; before that the
            // field is null.
            RefreshMenu(localFeatureMatrixForBuild, isEnable);
        }

        /// <summary>
        /// This method refreshes the Debug menu when the controller gets online or offline
        /// </summary>
        /// <param name="isEnable">If the state is online.</param>
        public static void RefreshDebugMenu(bool isEnable)
        {
            // This needs InitializeLocalDebugFeatureMatrix to have run first; before that the
            // field is null.
            RefreshMenu(localFeatureMatrixForDebug, isEnable);
        }

        /// <summary>
        /// This method initializes the local debug feature matrix
        /// </summary>
        /// <param name="applicationObject">Service provider.</param>
        public static void InitializeLocalDebugFeatureMatrix(EnvDTE80.DTE2 applicationObject)
        {
            // Each call replaces the previous matrix and creates a new local matrix under the same
            // guid.
            localFeatureMatrixForDebug = new FeatureMatrix();
            localFeatureMatrixForDebug.Init(applicationObject, new List<FeatureType> { FeatureType.FeatureDebug }, GuidFeatureMatrixForDebug);
            // Debug starts disabled until the controller reports online through
            // RefreshDebugMenu(true).
            localFeatureMatrixForDebug.DisableAccess();  
        }

        /// <summary>
        /// This method initializes the local build feature matrix
        /// </summary>
        /// <param name="applicationObject">Service provider.</param>
        public static void InitializeLocalBuildFeatureMatrix(EnvDTE80.DTE2 applicationObject)
        {
            localFeatureMatrixForBuild = new FeatureMatrix();
            localFeatureMatrixForBuild.Init(applicationObject, new List<FeatureType> { FeatureType.FeatureBuild }, GuidFeatureMatrixForBuild);
            // Build starts disabled until RefreshBuildMenu(true) is called.
            localFeatureMatrixForBuild.DisableAccess(); 
        }
    }
}
