// Stand-in for the workbench framework's shared types (SELDALOR.Framework.Types): navigation contexts and ISaGRAF result codes.
using System;

namespace SELDALOR.Framework.Types
{
    // Marker for anything a navigation handler can be asked to navigate to.
    public interface INavigationContext
    {
    }

    public enum ISaGRAF_RESULT
    {
        ok = 0,
        error = 1,
    }
}
