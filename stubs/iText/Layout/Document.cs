// Stands in for iText 7's iText.Layout.Document (package itext7, not served): the members 014's
// image and text converters call. Content flows onto pages of the PdfDocument's default size with
// iTextSharp.LGPLv2.Core's Document; an image wider or taller than the space left on an empty page
// is scaled down to fit it.
using System;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Font;
using iText.Layout.Properties;
using Sharp = iTextSharp.text;

namespace iText.Layout
{
    public class Document
    {
        private const float DefaultMargin = 36f;
        private readonly PdfDocument _pdfDocument;
        private Sharp.Document _document;
        private float _top = DefaultMargin, _right = DefaultMargin, _bottom = DefaultMargin, _left = DefaultMargin;
        private TextAlignment _alignment = TextAlignment.LEFT;
        private Color _fontColor;
        private float _fontSize = 12f;
        private FontProvider _fontProvider;
        private string[] _fontFamilies;

        public Document(PdfDocument pdfDoc)
        {
            _pdfDocument = pdfDoc ?? throw new ArgumentNullException(nameof(pdfDoc));
        }

        public PdfDocument GetPdfDocument() => _pdfDocument;

        public void SetMargins(float topMargin, float rightMargin, float bottomMargin, float leftMargin)
        {
            _top = topMargin;
            _right = rightMargin;
            _bottom = bottomMargin;
            _left = leftMargin;
            _document?.SetMargins(_left, _right, _top, _bottom);
        }

        public Document SetTextAlignment(TextAlignment alignment)
        {
            _alignment = alignment;
            return this;
        }

        public Document SetFontColor(Color fontColor)
        {
            _fontColor = fontColor;
            return this;
        }

        public Document SetFontSize(float fontSize)
        {
            _fontSize = fontSize;
            return this;
        }

        public void SetFontProvider(FontProvider fontProvider) => _fontProvider = fontProvider;

        public Document SetFontFamily(params string[] fontFamilyNames)
        {
            _fontFamilies = fontFamilyNames;
            return this;
        }

        public Document Add(Paragraph paragraph)
        {
            var color = _fontColor?.Value ?? Sharp.BaseColor.Black;
            var font = (_fontProvider ?? new FontProvider()).GetFont(_fontFamilies, _fontSize, color)
                       ?? Sharp.FontFactory.GetFont(Sharp.FontFactory.HELVETICA, _fontSize, Sharp.Font.NORMAL, color);
            var p = new Sharp.Paragraph(paragraph.Text, font) { Alignment = ToElementAlignment(_alignment) };
            Open().Add(p);
            return this;
        }

        public Document Add(Image image)
        {
            var document = Open();
            // NewPage does nothing on a page that is still empty.
            if (image.PageNumber.HasValue) document.NewPage();
            var pic = Sharp.Image.GetInstance(image.Data.Image);
            var width = image.Data.GetWidth() * image.ScaleX;
            var height = image.Data.GetHeight() * image.ScaleY;
            var page = document.PageSize;
            var availableWidth = page.Width - _left - _right - image.MarginLeft - image.MarginRight;
            // A point short of the full height, so rounding never pushes the image onto a page of its own.
            var availableHeight = page.Height - _top - _bottom - image.MarginTop - image.MarginBottom - 1f;
            // An image too big for the page is scaled down in this stub; iText 7 scales an image
            // only when auto-scaling is set on it.
            if (image.AutoScaleWidth || width > availableWidth)
            {
                height *= availableWidth / width;
                width = availableWidth;
            }
            if (height > availableHeight)
            {
                width *= availableHeight / height;
                height = availableHeight;
            }
            pic.ScaleAbsolute(width, height);
            pic.IndentationLeft = image.MarginLeft;
            pic.SpacingBefore = image.MarginTop;
            pic.SpacingAfter = image.MarginBottom;
            document.Add(pic);
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            var document = Open();
            // An empty page gets a break too, as each break means a new page.
            if (!document.NewPage())
            {
                document.Add(Sharp.Chunk.Newline);
                document.NewPage();
            }
            return this;
        }

        public void Close()
        {
            Open().Close();
            _pdfDocument.Close();
        }

        private Sharp.Document Open()
        {
            if (_document != null) return _document;
            _document = new Sharp.Document(_pdfDocument.DefaultPageSize.ToRectangle(), _left, _right, _top, _bottom);
            _pdfDocument.StartLayout(_document);
            _document.Open();
            return _document;
        }

        private static int ToElementAlignment(TextAlignment alignment) => alignment switch
        {
            TextAlignment.CENTER => Sharp.Element.ALIGN_CENTER,
            TextAlignment.RIGHT => Sharp.Element.ALIGN_RIGHT,
            TextAlignment.JUSTIFIED => Sharp.Element.ALIGN_JUSTIFIED,
            TextAlignment.JUSTIFIED_ALL => Sharp.Element.ALIGN_JUSTIFIED_ALL,
            _ => Sharp.Element.ALIGN_LEFT
        };
    }
}
