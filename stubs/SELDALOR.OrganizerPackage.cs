// Stand-in for the workbench project organizer (SELDALOR.OrganizerPackage): what organizer tree nodes report about themselves.
using System;

namespace SELDALOR.OrganizerPackage
{
    public interface INodeStatusQuerier
    {
        bool CanNodeRename();

        bool CanNodeDelete();
    }

    public interface IVisibleNode
    {
        bool IsVisible { get; }
    }
}
