using System;

namespace ISaGRAF.ISaGRAF5.Control
{
    public interface IAcfRmdStatusQuerier
    {
    }
}
