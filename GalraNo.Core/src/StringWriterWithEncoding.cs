using System.IO;
using System.Text;

namespace GalraNo
{
    /// <summary>
    /// A StringWriter over a StringBuilder that reports UTF-8 (a plain StringWriter reports UTF-16,
    /// which an XmlWriter then names in the XML declaration).
    /// </summary>
    public sealed class StringWriterWithEncoding : StringWriter
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public StringWriterWithEncoding(StringBuilder sb) : base(sb)
        {
        }

        public override Encoding Encoding
        {
            get { return Utf8; }
        }
    }
}
