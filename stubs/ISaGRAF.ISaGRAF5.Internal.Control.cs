// Stand-in for the ISaGRAF 5 internal control contracts (ISaGRAF.ISaGRAF5.Internal.Control): the compiled resource image description.
using System.Collections.Generic;
using System.Linq;
using ISaGRAF.Acf.Control;

namespace ISaGRAF.ISaGRAF5.Internal.Control
{
    // Describes a compiled resource image; callers only hold and compare instances.
    public interface IIsa5ResourceImageInfo
    {
    }

    // The image compiled from a resource: the programs it was built from. Two images are equal
    // when they hold the same programs, so rebuilding an unchanged resource gives an equal image.
    public class Isa5ResourceImageInfo : IIsa5ResourceImageInfo
    {
        public Isa5ResourceImageInfo(IAcfResource resource)
        {
            Programs = ((resource as IAcfPouCollectionProvider)?.Pous ?? Enumerable.Empty<IAcfPou>()).Select(pou => pou.Name).ToList();
        }

        public IList<string> Programs { get; }

        // Puts the image's programs into the resource in place of the ones it holds.
        public void CopyProgramsTo(IAcfResource resource)
        {
            IAcfPouCollectionProvider pous = resource as IAcfPouCollectionProvider;
            if (pous == null)
            {
                return;
            }

            pous.Pous.Clear();
            foreach (string program in Programs)
            {
                pous.Pous.Add(new AcfPou { Name = program, Parent = resource });
            }
        }

        public override bool Equals(object obj)
        {
            Isa5ResourceImageInfo other = obj as Isa5ResourceImageInfo;
            return other != null && Programs.SequenceEqual(other.Programs);
        }

        public override int GetHashCode()
        {
            return string.Join("\n", Programs).GetHashCode();
        }
    }
}
