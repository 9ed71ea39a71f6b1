using System.IO;
using System.Text;

namespace GartaRix.IM
{
    /// <summary>
    /// A StringWriter that reports UTF-8, so XmlSerializer writes encoding="utf-8" in the
    /// declaration of the files DataSerializer makes.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
