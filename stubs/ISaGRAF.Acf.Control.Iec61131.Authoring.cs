using System;

namespace ISaGRAF.Acf.Control.Iec61131.Authoring
{
    public class NsPlaceholder__ { }
}
