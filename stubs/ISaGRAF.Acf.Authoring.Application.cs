using System;

namespace ISaGRAF.Acf.Authoring.Application
{
    public class NsPlaceholder__ { }
}
