/*
 * Write builds a multi-page CCITT G4 TIFF with LibTiff, 1728 by 200 pixels a page, with a black
 * band that moves down 20 rows on each page.
 */
using BitMiracle.LibTiff.Classic;

namespace Connector.Tests
{
    static class Tiffs
    {
        /// <summary>
        /// Writes a bilevel CCITT G4 fax TIFF of the given pages, each with a black bar, at 204 by
        /// yResolution dpi.
        /// </summary>
        public static void Write(string path, int pages, float yResolution)
        {
            const int width = 1728, height = 200;
            using (Tiff tiff = Tiff.Open(path, "w"))
            {
                for (int page = 0; page < pages; page++)
                {
                    tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    tiff.SetField(TiffTag.IMAGEWIDTH, width);
                    tiff.SetField(TiffTag.IMAGELENGTH, height);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, height);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.XRESOLUTION, 204f);
                    tiff.SetField(TiffTag.YRESOLUTION, yResolution);
                    // 1728 one-bit pixels pack into 216 bytes a row.
                    byte[] row = new byte[width / 8];
                    for (int y = 0; y < height; y++)
                    {
                        // Under MINISWHITE a set bit is black: page 0 fills rows 50 to 69, page 1
                        // rows 70 to 89; from page 8 on the band starts at row 210, past the 200
                        // rows, and the page is blank.
                        for (int x = 0; x < row.Length; x++) row[x] = (byte)(y >= 50 + page * 20 && y < 70 + page * 20 ? 0xFF : 0);
                        tiff.WriteScanline(row, y);
                    }
                    tiff.WriteDirectory();
                }
            }
        }
    }
}
