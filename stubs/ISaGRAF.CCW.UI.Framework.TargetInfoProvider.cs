using System;

namespace ISaGRAF.CCW.UI.Framework.TargetInfoProvider
{
    public class NsPlaceholder__ { }
}
