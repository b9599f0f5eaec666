using System;

namespace RA.IDF.BasicObjects
{
    public class NsPlaceholder__ { }
}
