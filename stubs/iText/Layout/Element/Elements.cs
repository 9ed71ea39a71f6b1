// Stands in for iText 7's iText.Layout.Element types (package itext7, not served): Image (Scale,
// SetAutoScaleWidth, SetPageNumber, SetMargins), AreaBreak and Paragraph, as 014 builds them and
// hands them to Layout.Document.Add; Document lays them out with iTextSharp.LGPLv2.Core.
using iText.IO.Image;

namespace iText.Layout.Element
{
    public class Image
    {
        public Image(ImageData imageData)
        {
            Data = imageData;
        }

        internal ImageData Data { get; }
        internal float ScaleX { get; private set; } = 1f;
        internal float ScaleY { get; private set; } = 1f;
        internal bool AutoScaleWidth { get; private set; }
        internal int? PageNumber { get; private set; }
        internal float MarginTop { get; private set; }
        internal float MarginRight { get; private set; }
        internal float MarginBottom { get; private set; }
        internal float MarginLeft { get; private set; }

        /// <summary>Multiplies the image's size (its pixels as points) horizontally and vertically.</summary>
        public Image Scale(float horizontalScaling, float verticalScaling)
        {
            ScaleX = horizontalScaling;
            ScaleY = verticalScaling;
            return this;
        }

        /// <summary>Scales the image to the width available, keeping its proportions.</summary>
        public Image SetAutoScaleWidth(bool autoScale)
        {
            AutoScaleWidth = autoScale;
            return this;
        }

        /// <summary>The page of its own that the image goes on: it starts a new page unless the current one is empty.</summary>
        public Image SetPageNumber(int pageNumber)
        {
            PageNumber = pageNumber;
            return this;
        }

        public Image SetMargins(float marginTop, float marginRight, float marginBottom, float marginLeft)
        {
            MarginTop = marginTop;
            MarginRight = marginRight;
            MarginBottom = marginBottom;
            MarginLeft = marginLeft;
            return this;
        }
    }

    /// <summary>Starts a new page.</summary>
    public class AreaBreak
    {
    }

    public class Paragraph
    {
        public Paragraph(string text)
        {
            Text = text ?? "";
        }

        internal string Text { get; }
    }
}
