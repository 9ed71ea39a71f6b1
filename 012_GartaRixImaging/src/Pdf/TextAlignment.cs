/*
 * Text alignment choices for conversion options; Left is zero and so is the enum's default value.
 */
namespace GartaRix.Imaging.Pdf
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Justified,
        JustifiedAll
    }
}
