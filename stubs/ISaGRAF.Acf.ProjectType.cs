using System;

namespace ISaGRAF.Acf.ProjectType
{
}
