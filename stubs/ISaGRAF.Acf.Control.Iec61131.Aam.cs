using System;

namespace ISaGRAF.Acf.Control.Iec61131.Aam
{
    public enum SymbolTableClasses
    {
        Function,
    }
}
