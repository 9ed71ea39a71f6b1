/*
 * One shared iText source factory, reused by the rotator's calls.
 */
using iText.IO.Source;

namespace GartaRix.Imaging.iText
{
    public static class StaticRandomAccessSourceFactory
    {
        public static readonly RandomAccessSourceFactory Factory = new RandomAccessSourceFactory();
    }
}
