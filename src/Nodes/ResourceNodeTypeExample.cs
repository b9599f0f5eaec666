/*
 * Resource node type that adds nothing to its base type except a fixed Guid identity and an empty
 * public constructor.
 */
namespace SELDALOR.Vsx.Nodes
{
    using System;
    using ISaGRAF.Acf.Core.Authoring;
    using ISaGRAF.ISaGRAF5.Nodes;

    #region Used by the Visx.cs file
    [System.Runtime.InteropServices.Guid("0a95b4ae-76a3-4e57-a0c7-3f86bc767509")]
    public class ResourceNodeTypeExample : ResourceNodeType
    {
        public ResourceNodeTypeExample()
        {
        }
    }
    #endregion
}
