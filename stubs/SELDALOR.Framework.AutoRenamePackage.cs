// Stand-in for the workbench's auto-rename service (SELDALOR.Framework.AutoRenamePackage): a flag telling it an expansion module move is in progress.
using System;

namespace SELDALOR.Framework.AutoRenamePackage
{
    public interface IAutoRenameService
    {
        bool IsExpansionMoveInserting { get; set; }
    }
}
