// Stand-in for the ISaGRAF 5 internal control contracts (ISaGRAF.ISaGRAF5.Internal.Control): the compiled resource image description.
using System;

namespace ISaGRAF.ISaGRAF5.Internal.Control
{
    // Describes a compiled resource image; callers only hold and compare instances.
    public interface IIsa5ResourceImageInfo
    {
    }

    // One compiled image: each build that compiles makes a new one, so two images are equal only
    // when they are the same instance.
    public class Isa5ResourceImageInfo : IIsa5ResourceImageInfo
    {
    }
}
