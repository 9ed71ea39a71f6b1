/*
 * Conversion settings that a caller fills in through the Action<IPdfConversionOptions> callbacks;
 * nullable members can stay unset, and Landscape starts false.
 */
using GartaRix.Imaging.Printing;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfConversionOptions
    {
        Margins? Margins { get; set; }
        float? FontSize { get; set; }
        string[]? FontFamilies { get; set; }
        Color? FontColor { get; set; }
        PageSize? PageSize { get; set; }
        bool Landscape { get; set; }
        TextAlignment? TextAlignment { get; set; }
    }
}
