using System;

namespace GartaRix.IO
{
    /// <summary>
    /// Thrown when no converter handles a file type.
    /// </summary>
    public class UnsupportedFileTypeException : Exception
    {
        public UnsupportedFileTypeException(string message) : base(message)
        {
        }
    }
}
