/*
 * Holds a file name, a delete-when-done flag and an optional stream.
 */
namespace GartaRix.Integration.Service.Models;

public class Attachment
{
    public string FileName { get; set; }

    public bool DeleteWhenDone { get; set; }

    public Stream? Stream { get; set; }
}
