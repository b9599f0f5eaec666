using System;

namespace SELDALOR.OrganizerPackage
{
    public interface INodeStatusQuerier
    {
    }

    public interface IVisibleNode
    {
    }
}
