/*
 * Node type for the functions folder: it creates OptimusFunctionsNode instances and swaps in a
 * package-specific expanded style while keeping the base functions group style as default.
 */
namespace SELDALOR.Vsx.Nodes
{
    using System;
    using ISaGRAF.Acf.Core.Authoring;
    using ISaGRAF.ISaGRAF5.Nodes;

    #region Used by the Visx.cs file
    /// <summary>
    /// The fixed Guid is this type's identity; changing it changes how anything looking it up by
    /// Guid finds it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5c893c7c-4151-435f-b2d7-5046243572aa")]
    public class OptimusFunctionsNodeType : FunctionsNodeType
    {
        public override AcfTreeNode CreateAcfTreeNode()
        {
            return new OptimusFunctionsNode();
        }

        public override Guid StyleExpanded
        {
            get { return GuidList.GuidOptimusFunctionsFolderOpenStyle; }
        }

        public override Guid StyleDefault
        {
            get { return ISaGRAF.ISaGRAF5.StylesIsa5.FunctionsGroup; }
        }
    }
    #endregion
}
