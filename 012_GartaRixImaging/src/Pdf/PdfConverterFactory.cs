/*
 * Chooses a byte-array-to-PDF conversion function for an input, either from a file extension or
 * MIME type string, or by running FileTypeDetector checks over the data itself. The constructor
 * wraps each injected converter in one shared FileToPdfConverter delegate shape, so callers invoke
 * any format the same way. PDF input maps to a pass-through delegate. Both selectors throw
 * UnsupportedFileTypeException when nothing matches. DefaultMarginsBuilder is a ready-made options
 * callback that callers can pass to whichever delegate they get back.
 */
using GartaRix.IO;
using GartaRix.Text;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.ExceptionServices;
using System.Text;

namespace GartaRix.Imaging.Pdf
{
    public class PdfConverterFactory
    {
        /// <summary>
        /// Mirrors the ConvertToPdf(byte[], options callback) shape of the converter interfaces, so
        /// one field type can hold every format's converter.
        /// </summary>
        internal delegate byte[] FileToPdfConverter(byte[] input, Action<IPdfConversionOptions> optionsBuilder = null);

        private FileToPdfConverter _imageConverter;
        private FileToPdfConverter _noopConverter;
        private FileToPdfConverter _excelConverter;
        private FileToPdfConverter _wordConverter;
        private FileToPdfConverter _pptConverter;
        private FileToPdfConverter _textConverter;

        public PdfConverterFactory(IImageToPdfConverter imageToPdfConverter,
            ITextToPdfConverter textToPdfConverter,
            IExcelToPdfConverter excelToPdfConverter,
            IWordToPdfConverter wordToPdfConverter,
            IPowerPointToPdfConverter powerPointToPdfConverter)
        {
            _imageConverter = (data, opts) => imageToPdfConverter.ConvertToPdf(data, opts);
            // Ignores the options and returns the same array reference it was given, so a PDF
            // input is handed back without a copy.
            _noopConverter = (data, opts) => data;
            _excelConverter = (data, opts) => excelToPdfConverter.ConvertToPdf(data, opts);
            _wordConverter = (data, opts) => wordToPdfConverter.ConvertToPdf(data, opts);
            _pptConverter = (data, opts) => powerPointToPdfConverter.ConvertToPdf(data, opts);
            // Decodes the bytes as UTF-8 before passing a string, so input in any other encoding
            // is read as if it were UTF-8.
            _textConverter = (data, opts) => textToPdfConverter.ConvertToPdf(Encoding.UTF8.GetString(data), opts);
        }

        internal FileToPdfConverter GetConverterByFileTypeOrMimeType(string fileOrMimeType, bool convertTiff = true)
        {
            // Empty and whitespace-only values are rejected the same way as null.
            if (string.IsNullOrWhiteSpace(fileOrMimeType))
            {
                throw new ArgumentNullException("File or Mime Type is required");
            }
            // Lowercasing makes the match case-insensitive; for example, "PDF" and "Image/PNG" hit
            // the "pdf" and "image/png" cases.
            fileOrMimeType = fileOrMimeType?.ToLowerInvariant();
            // Matching is exact after lowercasing, with no trimming of a leading dot or MIME
            // parameters. For example, ".pdf" or "text/plain; charset=utf-8" falls through to the
            // default case and throws.
            switch (fileOrMimeType)
            {
                // PDF Noop converter
                case "application/pdf":
                case "pdf":
                    return _noopConverter;

                // TIFF files are passed through unchanged
                // unless TIFF conversion is requested
                case "tif":
                case "image/tiff":
                case "tiff":
                    // convertTiff defaults to true; passing false hands TIFF bytes back unchanged
                    // through the pass-through delegate.
                    if (!convertTiff) return _noopConverter;
                    return _imageConverter;

                // MSOffice Excel Converter
                case "xls":
                case "xlsx":
                case "application/vnd.ms-excel":
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    return _excelConverter;

                // MSOffice Word Converter
                case "doc":
                case "docx":
                case "application/msword":
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    return _wordConverter;

                // MSOffice PowerPoint converter
                case "ppt":
                case "pptx":
                case "application/vnd.ms-powerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                    return _pptConverter;

                // Image to PDF converter
                case "gif":
                case "jpg":
                case "png":
                case "bmp":
                case "image/jpeg":
                case "jpeg":
                case "image/gif":
                case "image/png":
                case "image/bmp":
                case "image/x-ms-bmp":
                    return _imageConverter;

                // Plain text and CSV converion
                case "txt":
                case "csv":
                case "text/plain":
                case "text":
                // HTML goes through the same UTF-8 text path as plain text and CSV, so its markup
                // arrives as a string.
                case "html":
                case "text/html":
                case "text/csv":
                    return _textConverter;
                default:
                    // The message carries the lowercased value, not the caller's original casing.
                    throw new UnsupportedFileTypeException("The file type " + fileOrMimeType + " is unsupported");
            }
        }

        /// <summary>
        /// The checks run in the order written and the first match wins, so a PDF check that
        /// succeeds settles the result before any other format is tried.
        /// </summary>
        internal FileToPdfConverter GetConverterByDataInspection(Span<byte> data, bool convertTiff = true)
        {
            if (FileTypeDetector.IsPdf(data)) return _noopConverter;
            if (FileTypeDetector.IsJpeg(data) || FileTypeDetector.IsPng(data) || FileTypeDetector.IsBmp(data) || FileTypeDetector.IsGif(data)) return _imageConverter;
            // With convertTiff false a TIFF passes through unchanged, as in the file-type selector.
            if (FileTypeDetector.IsTiff(data)) return convertTiff ? _imageConverter : _noopConverter;
            // Word checks come before the Excel and PowerPoint checks, so data that satisfied more
            // than one of them would get the Word converter.
            if (FileTypeDetector.IsDoc(data) || FileTypeDetector.IsDocx(data)) return _wordConverter;
            if (FileTypeDetector.IsXls(data) || FileTypeDetector.IsXlsx(data)) return _excelConverter;
            if (FileTypeDetector.IsPpt(data) || FileTypeDetector.IsPptx(data)) return _pptConverter;

            // No text check exists on this path, so plain text, CSV or HTML data always lands
            // here. Those formats can only be routed through the file-type selector.
            throw new UnsupportedFileTypeException("No converted could be found to handle the provided data");
        }

        /// <summary>
        /// Each call assigns a new Margins of 10 on all four sides, replacing any margins the
        /// options already held.
        /// </summary>
        internal static Action<IPdfConversionOptions> DefaultMarginsBuilder = opts => 
            opts.Margins = new Printing.Margins(10, 10, 10, 10);
    }
}
