using System.Xml;
using BitMiracle.LibTiff.Classic;

namespace WelsaRix.FaxServer.Imaging
{
    /// <summary>
    /// Scans a received fax image and writes what it found (pages, their size and resolution) as
    /// XML.
    /// </summary>
    public class FaxImageScan
    {
        /// <summary>
        /// Returns 0, a successful scan as the drivers report it, once resultsFile is written.
        /// </summary>
        public int Analyze(string imageFile, string resultsFile)
        {
            int pages = 0;
            using (Tiff tiff = Tiff.Open(imageFile, "r"))
            using (XmlWriter xml = XmlWriter.Create(resultsFile, new XmlWriterSettings { Indent = true }))
            {
                xml.WriteStartElement("scan");
                xml.WriteAttributeString("file", imageFile);
                do
                {
                    xml.WriteStartElement("page");
                    xml.WriteAttributeString("number", (++pages).ToString());
                    xml.WriteAttributeString("width", tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToString());
                    xml.WriteAttributeString("height", tiff.GetField(TiffTag.IMAGELENGTH)[0].ToString());
                    FieldValue[] yres = tiff.GetField(TiffTag.YRESOLUTION);
                    if (yres != null)
                    {
                        xml.WriteAttributeString("yresolution", yres[0].ToString());
                    }
                    xml.WriteEndElement();
                }
                while (tiff.ReadDirectory());
                xml.WriteEndElement();
            }
            return 0;
        }
    }
}
