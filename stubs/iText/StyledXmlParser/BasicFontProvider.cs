// Stands in for iText 7's iText.StyledXmlParser.Resolver.Font.BasicFontProvider (package itext7,
// not served): constructed by 014's text converter with (registerStandardPdfFonts, registerShippedFonts).
// The 14 standard PDF fonts are known to iTextSharp.LGPLv2.Core's FontFactory; the second flag
// also registers the fonts installed on the system.
using iText.Layout.Font;
using Sharp = iTextSharp.text;

namespace iText.StyledXmlParser.Resolver.Font
{
    public class BasicFontProvider : FontProvider
    {
        private static readonly object Lock = new object();
        private static bool _systemFontsRegistered;

        public BasicFontProvider(bool registerStandardPdfFonts, bool registerShippedFonts)
        {
            if (!registerShippedFonts) return;
            lock (Lock)
            {
                if (_systemFontsRegistered) return;
                Sharp.FontFactory.RegisterDirectories();
                _systemFontsRegistered = true;
            }
        }
    }
}
