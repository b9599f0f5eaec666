using System;

namespace SELDALOR.Framework.AutoRenamePackage
{
    public interface IAutoRenameService
    {
        bool IsExpansionMoveInserting { get; set; }
    }
}
