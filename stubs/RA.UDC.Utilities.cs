using System;

namespace RA.UDC.Utilities
{
    public class IdentityObject
    {
    }
}
