/*
 * Holds mutable state for one exchange over a network stream: the current LprState, identifying
 * strings, a MemoryStream buffer and a count of bytes still expected.
 */
using System.IO;
using System.Net.Sockets;

namespace GartaRix.Integration.Service;

public class LprStateObject
{
    public LprState State { get; set; }
    public NetworkStream? Stream { get; set; }
    public string? Queue { get; set; }
    public string? Host { get; set; }
    public string? User { get; set; }
    public string? CName { get; set; }
    public string? DName { get; set; }
    public string? FName { get; set; }
    public int BytesRemaining { get; set; }
    public MemoryStream? Writer { get; set; }
}
