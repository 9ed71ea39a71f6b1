/*
 * Translates the library's own nullable page-size choice and landscape flag into an iText page
 * size and stores it as the PdfDocument's default, so pages created afterwards take that size. The
 * alias below binds the bare name PageSize to iText's geometry type, which is why the library's
 * enum is written as Pdf.PageSize throughout. A null size in portrait leaves the document's
 * existing default untouched. A null size in landscape is rejected, since there is nothing to
 * rotate.
 */
using System;
using GartaRix.Imaging.Pdf;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using PageSize = iText.Kernel.Geom.PageSize;

namespace GartaRix.Imaging.iText
{
    internal static class PdfDocumentExtensions
    {
        /// <summary>
        /// The text converter calls this before adding any content; the size only affects pages
        /// created after this call.
        /// </summary>
        internal static void SetDefaultPageSize(this PdfDocument pdf, Pdf.PageSize? pageSize, bool isLandscape)
        {
            // Landscape without a size throws before anything on the document is changed.
            if(isLandscape && !pageSize.HasValue)
                throw new ArgumentNullException("You must specify a pageSize when isLandscape is true");

            if(!pageSize.HasValue)
                return;

            // Start value for the switch: an enum member not matched below keeps iText's default
            // size.
            var iTextPageSize = PageSize.DEFAULT;

            if(pageSize.HasValue)
                switch (pageSize.Value)
                {
                    // Each case maps one library enum member to the iText constant of the same
                    // name, one to one.
                    case Pdf.PageSize.A0:
                        iTextPageSize = PageSize.A0;
                        break;
                    case Pdf.PageSize.A1:
                        iTextPageSize = PageSize.A1;
                        break;
                    case Pdf.PageSize.A10:
                        iTextPageSize = PageSize.A10;
                        break;
                    case Pdf.PageSize.A2:
                        iTextPageSize = PageSize.A2;
                        break;
                    case Pdf.PageSize.A3:
                        iTextPageSize = PageSize.A3;
                        break;
                    case Pdf.PageSize.A4:
                        iTextPageSize = PageSize.A4;
                        break;
                    case Pdf.PageSize.A5:
                        iTextPageSize = PageSize.A5;
                        break;
                    case Pdf.PageSize.A6:
                        iTextPageSize = PageSize.A6;
                        break;
                    case Pdf.PageSize.A7:
                        iTextPageSize = PageSize.A7;
                        break;
                    case Pdf.PageSize.A8:
                        iTextPageSize = PageSize.A8;
                        break;
                    case Pdf.PageSize.A9:
                        iTextPageSize = PageSize.A9;
                        break;
                    case Pdf.PageSize.B0:
                        iTextPageSize = PageSize.B0;
                        break;
                    case Pdf.PageSize.B1:
                        iTextPageSize = PageSize.B1;
                        break;
                    case Pdf.PageSize.B2:
                        iTextPageSize = PageSize.B2;
                        break;
                    case Pdf.PageSize.B3:
                        iTextPageSize = PageSize.B3;
                        break;
                    case Pdf.PageSize.B4:
                        iTextPageSize = PageSize.B4;
                        break;
                    case Pdf.PageSize.B5:
                        iTextPageSize = PageSize.B5;
                        break;
                    case Pdf.PageSize.B6:
                        iTextPageSize = PageSize.B6;
                        break;
                    case Pdf.PageSize.B7:
                        iTextPageSize = PageSize.B7;
                        break;
                    case Pdf.PageSize.B8:
                        iTextPageSize = PageSize.B8;
                        break;
                    case Pdf.PageSize.B9:
                        iTextPageSize = PageSize.B9;
                        break;
                    case Pdf.PageSize.Default:
                        iTextPageSize = PageSize.DEFAULT;
                        break;
                    case Pdf.PageSize.Executive:
                        iTextPageSize = PageSize.EXECUTIVE;
                        break;
                    case Pdf.PageSize.Ledger:
                        iTextPageSize = PageSize.LEDGER;
                        break;
                    case Pdf.PageSize.Tabloid:
                        iTextPageSize = PageSize.TABLOID;
                        break;
                    case Pdf.PageSize.Legal:
                        iTextPageSize = PageSize.LEGAL;
                        break;
                    case Pdf.PageSize.Letter:
                        iTextPageSize = PageSize.LETTER;
                        break;
                }

            // Rotate returns the size with width and height swapped, e.g. A4 at 595 by 842 points
            // becomes 842 by 595.
            if(isLandscape)
                iTextPageSize = iTextPageSize.Rotate();

            // This resolves to PdfDocument's own SetDefaultPageSize(PageSize) instance method, not
            // back to this extension, because C# prefers instance methods and the argument is
            // iText's type.
            pdf.SetDefaultPageSize(iTextPageSize);
        }
    }
}
