using System.IO;

namespace Rebar.Util
{
    /// <summary>
    /// A read ran past the end of a segment of an ExtendedDataInputStream, or a segment was ended before all of it was read.
    /// </summary>
    public class SegmentException : IOException
    {
        public SegmentException(string message) : base(message)
        {
        }
    }
}
