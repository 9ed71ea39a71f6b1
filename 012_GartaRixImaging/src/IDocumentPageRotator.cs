/*
 * Declares page rotation operations: rotate one page by a degree value, read one page's rotation,
 * and list every rotated page. Each operation has an in-memory overload and a stream overload.
 */
using System;
using System.IO;

namespace GartaRix.Imaging
{
    public interface IDocumentPageRotator
    {
        ReadOnlyMemory<byte> RotatePage(ReadOnlyMemory<byte> document, int pageNumber, int degrees);

        ReadOnlyMemory<byte> RotatePage(Stream stream, int pageNumber, int degrees);

        int GetPageRotation(ReadOnlyMemory<byte> document, int pageNumber);

        int GetPageRotation(Stream stream, int pageNumber);

        PageRotation[] GetAllRotatedPages(ReadOnlyMemory<byte> document);
        
        PageRotation[] GetAllRotatedPages(Stream stream);
    }
}
