namespace SELDALOR.Vsx
{
    using System;
    using System.Collections.Generic;
    using ISaGRAF.Acf.Core.Rights;

    /// <summary>
    /// Internal class for local feature matrix.
    /// </summary>
    internal class FeatureMatrix
    {
        /// <summary>
        ///  Application object used to look up services.
        /// </summary>
        private EnvDTE80.DTE2 applicationObject;

        /// <summary>
        /// Acf local feature matrix.
        /// </summary>
        private IAcfLocalFeatureMatrix localFeatureMatrix;

        /// <summary>
        /// The matrix guid that is associated to the local matrix.
        /// </summary>
        private Guid localModuleGuid = Guid.Empty;

        /// <summary>
        /// The dictionary keeps the mapping between matrix enum and string.
        /// </summary>
        private readonly Dictionary<FeatureType, string> featureNames = new Dictionary<FeatureType, string>()
        {
            { FeatureType.FeatureDebug, "Debug" },
            { FeatureType.FeatureBuild, "Build" }
        };

        /// <summary> 
        /// Gets Local feature matrix object.
        /// </summary>
        private IAcfLocalFeatureMatrix LocalFeatureMatrix
        {
            // The local matrix is created once, on first use, and cached; it needs Init to have
            // set the application object and module guid first.
            get
            {
                if (this.localFeatureMatrix != null)
                {
                    return this.localFeatureMatrix;
                }

                // The DTE object is cast to the OLE service provider so the shell ServiceProvider
                // can resolve package services through it.
                Microsoft.VisualStudio.Shell.ServiceProvider serviceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(this.applicationObject as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);

                if (serviceProvider == null)
                {
                    throw new ArgumentNullException("New ServiceProvider failed.");
                }
                
                // The feature matrix service is registered under SAcfFeatureMatrix but used
                // through IAcfFeatureMatrix, so a missing or mismatched service ends up null here.
                IAcfFeatureMatrix acfFeatureMatrix = serviceProvider.GetService(typeof(ISaGRAF.Acf.Core.Rights.SAcfFeatureMatrix)) as IAcfFeatureMatrix;
                if (acfFeatureMatrix == null)
                {
                    throw new ArgumentNullException("Get acf feature matrix failed.");
                }
            
                IAcfGlobalFeatureMatrix globalFeatureMatrix = acfFeatureMatrix.GetGlobalFeatureMatrix();
                if (globalFeatureMatrix == null)
                {
                    throw new ArgumentNullException("Get global feature matrix failed.");
                }
            
                // A new local matrix is created for this module guid in the global matrix, so each
                // guid gets its own matrix and permission state.
                this.localFeatureMatrix = globalFeatureMatrix.GetLocalFeatureMatrix(globalFeatureMatrix.New(this.localModuleGuid));
                return this.localFeatureMatrix;
            }
        }

        /// <summary>
        /// This method return local feature matrix 
        /// </summary>
        /// <param name="appObject">application object</param>
        /// <param name="featureTypes">feature types</param>
        /// <param name="guid">local matrix's guid</param>
        public void Init(EnvDTE80.DTE2 appObject, List<FeatureType> featureTypes, Guid guid)
        {
            // An empty list would leave a matrix with no features to switch, so it is rejected
            // before any state is stored.
            if (featureTypes.Count == 0)
            {
                throw new System.ApplicationException("At least add one feature matrix type");
            }

            // These must be set before AddFeatures, because AddFeatures is the first caller of the
            // LocalFeatureMatrix getter that reads them.
            this.applicationObject = appObject;
            this.localModuleGuid = guid;

            this.AddFeatures(featureTypes);  
        }

        /// <summary>
        /// Disables Access for a Local Feature Matrix Object 
        /// </summary>
        public void DisableAccess()
        {
            // Setting access to None disables every feature added to this matrix at once.
            LocalFeatureMatrix.FeaturePermissionAccess = AcfFeaturePermissionAccess.None;
        }

        /// <summary>
        /// Enables (Removes Constrained Access) for a Local Feature Matrix Object
        /// </summary>
        public void RemoveAccessConstraints()
        {
            LocalFeatureMatrix.FeaturePermissionAccess = AcfFeaturePermissionAccess.ReadWrite;
        }

        /// <summary>
        /// Add Local feature defination to the cache
        /// </summary>
        /// <param name="types">matrix type</param>
        private void AddFeatures(IEnumerable<FeatureType> types)
        {
            // Each type must appear in featureNames; only Debug and Build are mapped, and any
            // other type throws KeyNotFoundException.
            foreach (FeatureType featureType in types)
            {
                // The inner New builds a feature definition from the package guid and the feature
                // name, for example "Debug"; the outer New adds it to the local matrix.
                LocalFeatureMatrix.New(LocalFeatureMatrix.New(
                    ISaGRAF.Acf.Core.Rights.FeatureDefinitionAcfVsx.guidAcfVsxPkg, 
                    featureNames[featureType]));
            }
        }
    }
}
