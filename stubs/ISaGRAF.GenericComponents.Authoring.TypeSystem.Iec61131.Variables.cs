using System;

namespace ISaGRAF.GenericComponents.Authoring.TypeSystem.Iec61131.Variables
{
    public class NsPlaceholder__ { }
}
