/*
 * Wraps each ProjectConfiguration in a CCWBuildableProjectConfiguration, and exposes a private
 * lock object through SyncRoot.
 */
using ISaGRAF.Acf;
using ISaGRAF.Acf.VsxBase.Project;
using ISaGRAF.CCW.RMD.Vsx;

namespace SELDALOR.Vsx
{
  internal class Micro800Factory : IAcfFactory<ProjectConfiguration, BuildableProjectConfiguration>, IAcfPart
  {
    private readonly object _syncRoot = new object();

    public BuildableProjectConfiguration CreatePart(ProjectConfiguration param)
    {
      // Each call builds a new instance; nothing is cached.
      return new CCWBuildableProjectConfiguration(param);
    }

    public object SyncRoot => _syncRoot;
  }
}
