using System;

namespace ISaGRAF.Acf.Core.Rights
{
    public interface IAcfLocalFeatureMatrix
    {
        void New(object/*?*/ arg0); // FeatureMatrix.cs:132
        object/*?*/ New(object/*?*/ guidAcfVsxPkg, string arg1); // FeatureMatrix.cs:132
        ISaGRAF.Acf.Core.Rights.AcfFeaturePermissionAccess FeaturePermissionAccess { get; set; }
    }
    public enum AcfFeaturePermissionAccess
    {
        None,
        ReadWrite,
    }

    public interface IAcfFeatureMatrix
    {
        ISaGRAF.Acf.Core.Rights.IAcfGlobalFeatureMatrix GetGlobalFeatureMatrix();
    }

    public interface IAcfGlobalFeatureMatrix
    {
        ISaGRAF.Acf.Core.Rights.IAcfLocalFeatureMatrix GetLocalFeatureMatrix(object/*?*/ arg0); // FeatureMatrix.cs:75
        object/*?*/ New(System.Guid localModuleGuid); // FeatureMatrix.cs:75
    }

    public class SAcfFeatureMatrix
    {
    }

    public class FeatureDefinitionAcfVsx
    {
        public static object/*?*/ guidAcfVsxPkg { get; set; } // FeatureMatrix.cs:133
    }
}
