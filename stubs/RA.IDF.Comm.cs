using System;

namespace RA.IDF.Comm
{
    public class NsPlaceholder__ { }
}
