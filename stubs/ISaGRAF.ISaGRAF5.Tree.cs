using System;

namespace ISaGRAF.ISaGRAF5.Tree
{
    public class NsPlaceholder__ { }
}
