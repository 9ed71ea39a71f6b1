// Stands in for iText 7's iText.Layout.Properties.TextAlignment (package itext7, not served): the
// alignments 014's text converter and 017's settings use, in the order of GartaRix.Imaging.Pdf.TextAlignment.
namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT,
        CENTER,
        RIGHT,
        JUSTIFIED,
        JUSTIFIED_ALL
    }
}
