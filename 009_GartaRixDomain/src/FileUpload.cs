/*
 * Pairs an optional file id with file content held as a string.
 */
using System;

namespace GartaRix.Domain
{
    public class FileUpload
    {
        public Guid? FileId { get; set; }
        public string Content { get; set; }
    }
}
