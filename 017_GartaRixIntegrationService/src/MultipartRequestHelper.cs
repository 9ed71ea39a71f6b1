/*
 * Helpers for reading multipart HTTP requests: pull and check the boundary from a Content-Type
 * value, test the media type, and tell plain form fields from file parts.
 */
using System.IO;
using Microsoft.Net.Http.Headers;

namespace GartaRix.Integration.Service;

public static class MultipartRequestHelper
{
    // boundary=----WebKitFormBoundarymx2fSWqWSd0OxQqq

    public static string? GetBoundary(string? contentType, int lengthLimit = 0)
    {
        string? retVal = null;

        // The null-forgiving operator only silences the warning, so a null contentType throws
        // here.
        var i = contentType!.IndexOf("boundary=");
        if (i > 0)
        {
            // Skips the nine characters of "boundary=" and strips quotes, so a value ending in
            // boundary="abc" yields abc; anything after the boundary is kept too.
            retVal = contentType.Substring(i + 9).Replace("\"", "");
        }

        if (string.IsNullOrWhiteSpace(retVal))
        {
            throw new InvalidDataException("Missing content-type boundary.");
        }

        // A lengthLimit of zero or less turns the check off; with a limit of 70, a 71-character
        // boundary throws.
        if (retVal.Length > lengthLimit && lengthLimit > 0)
        {
            throw new InvalidDataException($"Multipart boundary length limit {lengthLimit} exceeded.");
        }

        return retVal;
    }

    public static bool IsMultipartContentType(string? contentType)
    {
        // StartsWith here is case-sensitive, so "Multipart/..." returns false.
        return !string.IsNullOrEmpty(contentType)
               && contentType.StartsWith("multipart/");
    }

    /// <summary>
    /// A plain field needs both filename and filename* to be empty.
    /// </summary>
    public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue? contentDisposition)
    {
        // Content-Disposition: form-data; name="key";
        return contentDisposition != null
               && contentDisposition.DispositionType.Equals("form-data")
               && string.IsNullOrEmpty(contentDisposition.FileName.Value)
               && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value);
    }

    /// <summary>
    /// Either filename or filename* being set is enough to count as a file part.
    /// </summary>
    public static bool HasFileContentDisposition(ContentDispositionHeaderValue? contentDisposition)
    {
        // Content-Disposition: form-data; name="myfile1"; filename="Misc 002.jpg"
        return contentDisposition != null
               && contentDisposition.DispositionType.Equals("form-data")
               && (!string.IsNullOrEmpty(contentDisposition.FileName.Value)
                   || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
    }
}
