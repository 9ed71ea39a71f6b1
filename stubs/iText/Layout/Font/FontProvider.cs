// Stands in for iText 7's iText.Layout.Font.FontProvider (package itext7, not served): the font
// source that 014's text converter sets on a Document; names resolve through iTextSharp.LGPLv2.Core's
// FontFactory.
using System;
using Sharp = iTextSharp.text;

namespace iText.Layout.Font
{
    public class FontProvider
    {
        /// <summary>The first of the families that resolves to a known font, or null.</summary>
        internal virtual Sharp.Font GetFont(string[] families, float size, Sharp.BaseColor color)
        {
            foreach (var family in families ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(family) || !Sharp.FontFactory.Contains(family)) continue;
                var font = Sharp.FontFactory.GetFont(family, size, Sharp.Font.UNDEFINED, color);
                if (font?.BaseFont != null) return font;
            }
            return null;
        }
    }
}
