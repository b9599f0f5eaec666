// Stand-in for the IEC 61131 symbol-table definitions (ISaGRAF.Acf.Control.Iec61131.Aam): the classes of symbol-table entries.
using System;

namespace ISaGRAF.Acf.Control.Iec61131.Aam
{
    public enum SymbolTableClasses
    {
        Function,
    }
}
