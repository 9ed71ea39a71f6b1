using BitMiracle.LibTiff.Classic;
using GartaRix.Extensions;
using GartaRix.Imaging.Tiff;
using System;
using System.Collections.Generic;
using System.IO;

namespace GartaRix.Imaging.CrossPlatform
{
    using Tiff = BitMiracle.LibTiff.Classic.Tiff;

    /// <summary>
    /// Rotates pages in a tiff image.
    /// </summary>
    public class TiffPageRotator : ITiffPageRotator, IDocumentPageRotator
    {
        /// <summary>
        /// Values are the TIFF Orientation tag codes; any other code read from a page is reported
        /// as 0 degrees.
        /// </summary>
        enum TiffOrientation
        {
            Normal = 1,
            Rotated180 = 3,
            Rotated270 = 6,
            Rotated90 = 8
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TiffPageRotator(ITiffPageCountProvider pageCountProvider)
        {
            _pageCountProvider = pageCountProvider;
        }

        /// <summary>
        /// Rotates a single page
        /// </summary>
        /// <param name="document">A TIFF document</param>
        /// <param name="pageNumber">The page number to rotate</param>
        /// <param name="degrees">The direction to rotate in. Must be 0 or divisble by 90.</param>
        /// <returns>The ammended TIFF document</returns>
        public ReadOnlyMemory<byte> RotatePage(ReadOnlyMemory<byte> document, int pageNumber, int degrees)
        {
            using (MemoryStream docStream = new MemoryStream(document.ToArrayFast()))
            {
                return RotatePage(docStream, pageNumber, degrees);
            }
        }

        /// <summary>
        /// Rotates a single page
        /// </summary>
        /// <param name="stream">A stream containing a TIFF document</param>
        /// <param name="pageNumber">The page number to rotate</param>
        /// <param name="degrees">The direction to rotate in. Must be 0 or divisble by 90.</param>
        /// <returns>The ammended TIFF document</returns>
        public ReadOnlyMemory<byte> RotatePage(Stream stream, int pageNumber, int degrees)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            TiffOrientation orientation = TiffOrientation.Normal;
            // Mode "a" opens the in-memory copy for update so the rewritten directory lands in ms,
            // which is what gets returned; the caller's stream is never modified.
            Tiff old = Tiff.ClientOpen("input", "a", ms, new TiffStream());
            // pageNumber is 1-based here; this private overload takes a 0-based directory index.
            int rotation = GetPageRotation(old, pageNumber - 1);
            // The turn is taken as its 0-359 equivalent, so -90 (a turn the other way) gives 270
            // and 810 gives 90.
            int total = ((rotation + degrees) % 360 + 360) % 360;

            // Order matters: 360 is checked before 180 and 180 before 270, so 540 maps to
            // Rotated180 rather than Normal. Example: current 90 plus 90 gives 180, Rotated180; 90
            // plus 180 gives 270, Rotated270. A sum not divisible by 90, such as 45, leaves
            // Normal.
            if (total == 0 || total % 360 == 0)
                orientation = TiffOrientation.Normal;
            else if (total % 180 == 0)
                orientation = TiffOrientation.Rotated180;
            else if (total % 270 == 0)
                orientation = TiffOrientation.Rotated270;
            else if (total % 90 == 0)
                orientation = TiffOrientation.Rotated90;

            // GetPageRotation already selected this directory, but it is set again so the tag is
            // written to the intended page.
            old.SetDirectory((short)(pageNumber - 1));
            old.SetField(TiffTag.ORIENTATION, orientation);
            // Rewrites the directory in place so the other pages' data and order are left as they
            // were.
            old.RewriteDirectory();

            return ms.ToArray();
        }

        /// <summary>
        /// Gets the rotation of a single page
        /// </summary>
        /// <param name="document">The ReadOnlyMemory containing a TIFF file</param>
        /// <param name="pageNumber">The page number</param>
        /// <returns>Page rotation in degrees</returns>
        public int GetPageRotation(ReadOnlyMemory<byte> document, int pageNumber)
        {
            return GetPageRotation(new MemoryStream(document.ToArrayFast()), pageNumber);
        }

        /// <summary>
        /// Gets the rotation of a single page
        /// </summary>
        /// <param name="stream">The stream containing a TIFF file</param>
        /// <param name="pageNumber">The page number</param>
        /// <returns>Page rotation in degrees</returns>
        public int GetPageRotation(Stream stream, int pageNumber)
        {
            // Callers pass 1-based page numbers; libtiff directories are 0-based.
            pageNumber--;
            if (pageNumber < 0)
                throw new ArgumentOutOfRangeException(nameof(pageNumber), "Invalid page number");

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (!stream.CanSeek)
            {
                throw new ArgumentException("Stream must support seeking.", nameof(stream));
            }

            // Reads always start at the beginning, whatever the caller's current position.
            stream.Position = 0;

            Tiff old = Tiff.ClientOpen("memory", "r", stream, new TiffStream());
            return GetPageRotation(old, pageNumber);
        }

        /// <summary>
        /// Finds all pages with a rotation of 90, 180, or 270 degrees
        /// </summary>
        /// <param name="document">The ReadOnlyMemory containing a TIFF file</param>
        /// <returns>A PageRotation instance describing the rotated pages</returns>
        public PageRotation[] GetAllRotatedPages(ReadOnlyMemory<byte> document)
        {
            using (MemoryStream ms = new MemoryStream(document.ToArrayFast()))
            {
                return GetAllRotatedPages(ms);
            }
        }

        /// <summary>
        /// Finds all pages with a rotation of 90, 180, or 270 degrees
        /// </summary>
        /// <param name="document">The stream containing a TIFF file</param>
        /// <returns>A PageRotation instance describing the rotated pages</returns>
        public PageRotation[] GetAllRotatedPages(Stream document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (!document.CanSeek)
            {
                throw new ArgumentException("Stream must support seeking.", nameof(document));
            }

            // The page count provider reads the stream, so the position is reset before and after
            // it so that libtiff opens from offset 0.
            document.Position = 0;
            int numPages = _pageCountProvider.GetPageCount(document);
            document.Position = 0;

            Tiff old = Tiff.ClientOpen("memory", "r", document, new TiffStream());
            List<PageRotation> rotatedPages = new List<PageRotation>();
            for (int i = 0; i < numPages; i++)
            {
                int rotation = GetPageRotation(old, i);
                if (rotation != 0)
                {
                    // Reported page numbers are 1-based again, matching the public RotatePage and
                    // GetPageRotation inputs.
                    rotatedPages.Add(new PageRotation(i + 1, rotation));
                }
            }

            return rotatedPages.ToArray();
        }

        /// <summary>
        /// Gets the rotation of a single page
        /// </summary>
        /// <param name="tiff">A BitMiracle Tiff file</param>
        /// <param name="pageNumber">The page number</param>
        /// <returns>Page rotation in degrees</returns>
        private int GetPageRotation(Tiff tiff, int pageNumber)
        {
            if (tiff == null)
            {
                throw new InvalidOperationException("Could not open TIFF stream.");
            }

            // The cast to short limits page indexes to 32767; SetDirectory returns false for an
            // index past the last page.
            if (!tiff.SetDirectory((short)pageNumber))
            {
                // The message shows the 0-based index, one less than the page number the caller
                // passed.
                throw new ArgumentException($"Could not access page {pageNumber} in the TIFF file.");
            }

            FieldValue[] orientationField = tiff.GetField(TiffTag.ORIENTATION);
            // A page without an Orientation tag counts as Normal, as the TIFF default.
            int orientation = orientationField == null ? (int)TiffOrientation.Normal : orientationField[0].ToInt();
            switch ((TiffOrientation)orientation)
            {
                case TiffOrientation.Normal:
                    return 0;
                case TiffOrientation.Rotated90:
                    return 90;
                case TiffOrientation.Rotated180:
                    return 180;
                case TiffOrientation.Rotated270:
                    return 270;
            }

            return 0;
        }

        readonly ITiffPageCountProvider _pageCountProvider;
    }
}
