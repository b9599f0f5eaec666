using System;

namespace ISaGRAF.Acf.Editing
{
    public class NsPlaceholder__ { }
}
