// Stands in for iText 7's iText.Kernel.Colors (package itext7, not served): the DeviceRgb(int, int, int)
// that 014's text converter passes to Document.SetFontColor.
namespace iText.Kernel.Colors
{
    public class Color
    {
        internal Color(int r, int g, int b) => Value = new iTextSharp.text.BaseColor(r, g, b);

        internal iTextSharp.text.BaseColor Value { get; }
    }

    public class DeviceRgb : Color
    {
        public DeviceRgb(int r, int g, int b) : base(r, g, b) { }
    }
}
