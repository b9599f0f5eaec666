using System;

namespace ISaGRAF.Acf.DataImport
{
    public class NsPlaceholder__ { }
}
