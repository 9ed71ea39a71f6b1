// Stand-in for Aspose.Pdf's document model (Aspose.PDF is not served): only the members 011 calls.
// Pages are read and written with iTextSharp.LGPLv2.Core. The licence always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;

namespace Aspose.Pdf
{
    /// <summary>
    /// There is no licence here: SetLicense always refuses.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream licenseStream)
        {
            throw new InvalidOperationException("licence refused: this stand-in for Aspose.Pdf takes no licence");
        }
    }

    /// <summary>
    /// A PDF as a list of pages: pages of PDF files read into memory, and new pages that hold
    /// images.
    /// </summary>
    public class Document : IDisposable
    {
        private readonly List<PdfReader> _readers = new List<PdfReader>();

        public Document()
        {
            Pages = new PageCollection();
        }

        public Document(string filename)
            : this(File.ReadAllBytes(filename))
        {
        }

        internal Document(byte[] pdf)
            : this()
        {
            var reader = new PdfReader(pdf);
            _readers.Add(reader);
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                var box = reader.GetCropBox(i);
                Pages.Add(new Page(reader, i, new Rectangle(box.Left, box.Bottom, box.Right, box.Top)));
            }
        }

        public PageCollection Pages { get; private set; }

        public void Save(string outputFileName)
        {
            using (var output = File.Create(outputFileName))
            {
                Save(output);
            }
        }

        /// <summary>
        /// Copies every page in order; a page whose Rect was set gets that box as its media box.
        /// </summary>
        internal void Save(Stream output)
        {
            var document = new iTextSharp.text.Document();
            var copy = new PdfCopy(document, output);
            copy.CloseStream = false;
            document.Open();
            foreach (Page page in Pages)
            {
                PdfReader reader = page.Reader ?? page.Render();
                int number = page.Reader != null ? page.Number : 1;
                var box = new PdfRectangle((float)page.Rect.LLX, (float)page.Rect.LLY, (float)page.Rect.URX, (float)page.Rect.URY);
                reader.GetPageN(number).Put(PdfName.Mediabox, box);
                reader.GetPageN(number).Put(PdfName.Cropbox, box);
                copy.AddPage(copy.GetImportedPage(reader, number));
            }
            document.Close();
        }

        public void Dispose()
        {
            foreach (var reader in _readers)
            {
                reader.Close();
            }
        }
    }

    public class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> _pages = new List<Page>();

        public int Count
        {
            get { return _pages.Count; }
        }

        /// <summary>
        /// Adds an empty US Letter page.
        /// </summary>
        public Page Add()
        {
            var page = new Page(null, 0, new Rectangle(0, 0, 612, 792));
            _pages.Add(page);
            return page;
        }

        public void Add(PageCollection pages)
        {
            _pages.AddRange(pages._pages);
        }

        internal void Add(Page page)
        {
            _pages.Add(page);
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A page of a read PDF (Reader and Number), or a new page whose images are laid out top down
    /// inside its margins, each scaled down to fit.
    /// </summary>
    public class Page
    {
        internal Page(PdfReader reader, int number, Rectangle rect)
        {
            Reader = reader;
            Number = number;
            Rect = rect;
            PageInfo = new PageInfo();
            Paragraphs = new Paragraphs();
        }

        internal PdfReader Reader { get; private set; }
        internal int Number { get; private set; }

        public Rectangle Rect { get; set; }
        public PageInfo PageInfo { get; private set; }
        public Paragraphs Paragraphs { get; private set; }

        internal PdfReader Render()
        {
            var margin = PageInfo.Margin;
            var size = new iTextSharp.text.Rectangle((float)Rect.Width, (float)Rect.Height);
            var document = new iTextSharp.text.Document(size, (float)margin.Left, (float)margin.Right, (float)margin.Top, (float)margin.Bottom);
            using (var output = new MemoryStream())
            {
                var writer = PdfWriter.GetInstance(document, output);
                document.Open();
                writer.PageEmpty = false;
                foreach (Image image in Paragraphs)
                {
                    var picture = iTextSharp.text.Image.GetInstance(ReadAll(image.ImageStream));
                    float width = size.Width - (float)(margin.Left + margin.Right);
                    float height = size.Height - (float)(margin.Top + margin.Bottom);
                    if (picture.ScaledWidth > width || picture.ScaledHeight > height)
                    {
                        picture.ScaleToFit(width, height);
                    }
                    document.Add(picture);
                }
                document.Close();
                return new PdfReader(output.ToArray());
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            stream.Position = 0;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }

    public class PageInfo
    {
        public PageInfo()
        {
            Margin = new MarginInfo();
        }

        public MarginInfo Margin { get; private set; }
    }

    public class MarginInfo
    {
        public double Top { get; set; }
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
    }

    public class Paragraphs : IEnumerable<Image>
    {
        private readonly List<Image> _items = new List<Image>();

        public void Add(Image paragraph)
        {
            _items.Add(paragraph);
        }

        public IEnumerator<Image> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An image paragraph: ImageStream holds a TIFF, PNG, JPEG, GIF or BMP file.
    /// </summary>
    public class Image
    {
        public Stream ImageStream { get; set; }
    }

    /// <summary>
    /// A box in points from its lower left (LLX, LLY) to its upper right corner (URX, URY).
    /// </summary>
    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        internal double LLX { get; private set; }
        internal double LLY { get; private set; }
        internal double URX { get; private set; }
        internal double URY { get; private set; }

        public double Width
        {
            get { return URX - LLX; }
        }

        public double Height
        {
            get { return URY - LLY; }
        }
    }
}
