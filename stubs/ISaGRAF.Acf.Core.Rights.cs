// Stand-in for the feature-rights matrix (ISaGRAF.Acf.Core.Rights): global and per-module feature matrices with their features and access level, in memory.
using System;
using System.Collections.Generic;

namespace ISaGRAF.Acf.Core.Rights
{
    public enum AcfFeaturePermissionAccess
    {
        None,
        ReadWrite,
    }

    // Service key of the feature matrix service.
    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("F13AC6E4-1018-5DE0-984F-AADFA888F2CF")]
    public class SAcfFeatureMatrix
    {
    }

    public static class FeatureDefinitionAcfVsx
    {
        public static readonly Guid guidAcfVsxPkg = new Guid("dad947bb-db63-4333-98bc-331d133e0243");
    }

    // A feature: the package that defines it and its name.
    public class AcfFeatureDefinition
    {
        public AcfFeatureDefinition(Guid packageGuid, string name)
        {
            PackageGuid = packageGuid;
            Name = name;
        }

        public Guid PackageGuid { get; }

        public string Name { get; }
    }

    public interface IAcfLocalFeatureMatrix
    {
        AcfFeaturePermissionAccess FeaturePermissionAccess { get; set; }

        // Creates a feature definition.
        AcfFeatureDefinition New(Guid packageGuid, string featureName);

        // Adds a feature to this matrix.
        void New(AcfFeatureDefinition feature);
    }

    public class AcfLocalFeatureMatrix : IAcfLocalFeatureMatrix
    {
        public AcfLocalFeatureMatrix(Guid moduleGuid)
        {
            ModuleGuid = moduleGuid;
        }

        public Guid ModuleGuid { get; }

        public AcfFeaturePermissionAccess FeaturePermissionAccess { get; set; } = AcfFeaturePermissionAccess.ReadWrite;

        public List<AcfFeatureDefinition> Features { get; } = new List<AcfFeatureDefinition>();

        public AcfFeatureDefinition New(Guid packageGuid, string featureName)
        {
            return new AcfFeatureDefinition(packageGuid, featureName);
        }

        public void New(AcfFeatureDefinition feature)
        {
            Features.Add(feature);
        }
    }

    public interface IAcfGlobalFeatureMatrix
    {
        // Creates the local matrix of a module and returns its key.
        Guid New(Guid localModuleGuid);

        IAcfLocalFeatureMatrix GetLocalFeatureMatrix(Guid localModuleGuid);
    }

    public class AcfGlobalFeatureMatrix : IAcfGlobalFeatureMatrix
    {
        private readonly Dictionary<Guid, AcfLocalFeatureMatrix> localMatrices = new Dictionary<Guid, AcfLocalFeatureMatrix>();

        public Guid New(Guid localModuleGuid)
        {
            localMatrices[localModuleGuid] = new AcfLocalFeatureMatrix(localModuleGuid);
            return localModuleGuid;
        }

        public IAcfLocalFeatureMatrix GetLocalFeatureMatrix(Guid localModuleGuid)
        {
            AcfLocalFeatureMatrix matrix;
            localMatrices.TryGetValue(localModuleGuid, out matrix);
            return matrix;
        }
    }

    public interface IAcfFeatureMatrix
    {
        IAcfGlobalFeatureMatrix GetGlobalFeatureMatrix();
    }

    public class AcfFeatureMatrix : IAcfFeatureMatrix
    {
        private readonly AcfGlobalFeatureMatrix globalMatrix = new AcfGlobalFeatureMatrix();

        public IAcfGlobalFeatureMatrix GetGlobalFeatureMatrix()
        {
            return globalMatrix;
        }
    }
}
