// Stands in for iText 7's iText.Kernel.Geom.PageSize (package itext7, not served): the named sizes
// 014 maps onto and Rotate(); sizes are taken from iTextSharp.LGPLv2.Core's PageSize.
using Sizes = iTextSharp.text.PageSize;

namespace iText.Kernel.Geom
{
    public class PageSize
    {
        public static readonly PageSize A0 = From(Sizes.A0);
        public static readonly PageSize A1 = From(Sizes.A1);
        public static readonly PageSize A2 = From(Sizes.A2);
        public static readonly PageSize A3 = From(Sizes.A3);
        public static readonly PageSize A4 = From(Sizes.A4);
        public static readonly PageSize A5 = From(Sizes.A5);
        public static readonly PageSize A6 = From(Sizes.A6);
        public static readonly PageSize A7 = From(Sizes.A7);
        public static readonly PageSize A8 = From(Sizes.A8);
        public static readonly PageSize A9 = From(Sizes.A9);
        public static readonly PageSize A10 = From(Sizes.A10);
        public static readonly PageSize B0 = From(Sizes.B0);
        public static readonly PageSize B1 = From(Sizes.B1);
        public static readonly PageSize B2 = From(Sizes.B2);
        public static readonly PageSize B3 = From(Sizes.B3);
        public static readonly PageSize B4 = From(Sizes.B4);
        public static readonly PageSize B5 = From(Sizes.B5);
        public static readonly PageSize B6 = From(Sizes.B6);
        public static readonly PageSize B7 = From(Sizes.B7);
        public static readonly PageSize B8 = From(Sizes.B8);
        /// <summary>
        /// This stub stops at B9, unlike iText 7, which also has B10.
        /// </summary>
        public static readonly PageSize B9 = From(Sizes.B9);
        public static readonly PageSize EXECUTIVE = From(Sizes.Executive);
        public static readonly PageSize LEDGER = From(Sizes.Ledger);
        public static readonly PageSize TABLOID = From(Sizes.Tabloid);
        public static readonly PageSize LEGAL = From(Sizes.Legal);
        public static readonly PageSize LETTER = From(Sizes.Letter);
        public static readonly PageSize DEFAULT = A4;

        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Width and height are internal here, unlike iText 7, whose PageSize is a Rectangle with
        /// public GetWidth and GetHeight.
        /// </summary>
        internal float Width { get; }

        internal float Height { get; }

        /// <summary>The same size turned a quarter: width and height swapped.</summary>
        public PageSize Rotate() => new PageSize(Height, Width);

        internal iTextSharp.text.Rectangle ToRectangle() => new iTextSharp.text.Rectangle(Width, Height);

        private static PageSize From(iTextSharp.text.Rectangle r) => new PageSize(r.Width, r.Height);
    }
}
