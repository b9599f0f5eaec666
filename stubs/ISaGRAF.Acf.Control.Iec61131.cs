using System;

namespace ISaGRAF.Acf.Control.Iec61131
{
    public class NsPlaceholder__ { }
}
