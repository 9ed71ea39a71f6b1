/*
 * An email message in EML form that can be read as a stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Net.Mail
{
    public interface IEmlMessage : IDisposable
    {
        ValueTask<Stream> GetStreamAsync(CancellationToken cancellationToken = default);
    }
}
