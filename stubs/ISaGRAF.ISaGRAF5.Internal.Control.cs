using System;

namespace ISaGRAF.ISaGRAF5.Internal.Control
{
    public interface IIsa5ResourceImageInfo
    {
    }
}
