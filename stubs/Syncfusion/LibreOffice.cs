// Part of the stand-in for Syncfusion (not to be used): hands documents to Debian's LibreOffice in
// headless mode (soffice, from libreoffice-writer-nogui, -calc-nogui and -impress-nogui), which does
// the converting for the Word, Excel and PowerPoint stand-ins.
using System;
using System.Diagnostics;
using System.IO;

namespace Syncfusion
{
    internal static class LibreOffice
    {
        /// <summary>The stream from its position to its end; an empty stream holds no document and is refused.</summary>
        public static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                if (copy.Length == 0) throw new InvalidDataException("The stream holds no document.");
                return copy.ToArray();
            }
        }

        /// <summary>True for a zip package (docx, xlsx, pptx); the binary formats (doc, xls, ppt) are not.</summary>
        public static bool IsPackage(byte[] document) => document.AsSpan().StartsWith("PK\x03\x04"u8);

        /// <summary>
        /// Converts the document to the format given ("pdf", "docx"), read only with the import filter
        /// named, so that a file of another kind fails to load instead of being guessed at. Each call
        /// has a folder and a LibreOffice profile of its own, so calls may run at once.
        /// </summary>
        public static byte[] Convert(byte[] document, string importFilter, string format)
        {
            var folder = Directory.CreateTempSubdirectory("syncfusion-stub-");
            try
            {
                var input = Path.Combine(folder.FullName, "document");
                File.WriteAllBytes(input, document);
                var startInfo = new ProcessStartInfo("soffice") { RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var argument in new[] { "-env:UserInstallation=" + new Uri(Path.Combine(folder.FullName, "profile")).AbsoluteUri,
                             "--headless", "--norestore", "--infilter=" + importFilter, "--convert-to", format, "--outdir", folder.FullName, input })
                    startInfo.ArgumentList.Add(argument);

                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    var result = Path.Combine(folder.FullName, "document." + format);
                    if (!File.Exists(result))
                        throw new InvalidDataException($"LibreOffice could not read the document as {importFilter}: {output}{error.Result}".Trim());
                    return File.ReadAllBytes(result);
                }
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }
}
