// Stand-in for the ISaGRAF 5 control namespace (ISaGRAF.ISaGRAF5.Control): only its sub-namespaces are used; the RMD status querier lives in ISaGRAF.Acf.Control.
using System;

namespace ISaGRAF.ISaGRAF5.Control
{
}
