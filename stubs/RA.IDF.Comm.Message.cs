using System;

namespace RA.IDF.Comm.Message
{
    public class NsPlaceholder__ { }
}
