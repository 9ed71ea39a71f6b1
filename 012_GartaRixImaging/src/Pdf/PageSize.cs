/*
 * Page sizes selectable in IPdfConversionOptions. Values are numbered by declaration order from
 * zero, so A0 is 0 and is the default(PageSize), while Default is 1; reordering entries changes
 * every stored number.
 */
namespace GartaRix.Imaging.Pdf
{
    public enum PageSize
    {
        A0,
        Default,
        Executive,
        Ledger,
        Tabloid,
        Legal,
        Letter,
        B10,
        B9,
        B8,
        B7,
        B6,
        B5,
        B3,
        B4,
        A5,
        B1,
        B0,
        A10,
        A9,
        A8,
        A7,
        A6,
        B2,
        A4,
        A3,
        A2,
        A1,
    }
}
