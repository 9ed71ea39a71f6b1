using BitMiracle.LibTiff.Classic;
using GartaRix.Imaging.Tiff;
using System;
using System.IO;

namespace GartaRix.Imaging.CrossPlatform
{
    using Tiff = BitMiracle.LibTiff.Classic.Tiff;

    /// <summary>
    /// Counts the pages (directories) of a TIFF with LibTiff.
    /// </summary>
    public class TiffPageCountProvider : ITiffPageCountProvider
    {
        public int GetPageCount(ReadOnlySpan<byte> data)
        {
            using (var stream = new MemoryStream(data.ToArray()))
            {
                return GetPageCount(stream);
            }
        }

        /// <summary>
        /// Reads from the start of the stream; the stream stays open.
        /// </summary>
        public int GetPageCount(Stream stream)
        {
            stream.Position = 0;
            Tiff tiff = Tiff.ClientOpen("memory", "r", stream, new TiffStream());
            if (tiff == null)
                throw new InvalidOperationException("Could not open TIFF stream.");
            return tiff.NumberOfDirectories();
        }
    }
}
