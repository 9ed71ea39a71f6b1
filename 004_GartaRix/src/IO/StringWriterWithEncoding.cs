using System.IO;
using System.Text;

namespace GartaRix.IO
{
    /// <summary>
    /// A StringWriter that reports the given encoding instead of UTF-16.
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        public StringWriterWithEncoding(Encoding encoding)
        {
            Encoding = encoding;
        }

        public override Encoding Encoding { get; }
    }
}
