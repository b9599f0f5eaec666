using System;

namespace SELDALOR.Framework.Types
{
    public interface INavigationContext
    {
    }
    public enum ISaGRAF_RESULT
    {
        ok,
    }
}
