/*
 * Sets the contract each job processor fulfils: naming itself and its file extensions, checking
 * and parsing job files, and writing receive and status output.
 */
using System.IO;
using System.Threading.Tasks;
using GartaRix.Client;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.JobProcessors
{
    /// <summary>
    /// Abstraction for processing jobs
    /// </summary>
    public interface IJobProcessor
    {
        string Name { get; }
        string Type { get; }
        bool ServiceOnly { get; }
        bool EmailNotify { get; }
        string[] FileExtensions{ get; }

        bool IsValidJobFile(string text);

        JobInfo ParseJobFile(Stream stream, string jobFile = null);

        bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile);

        /// <summary>
        /// The synchronous and asynchronous status methods take the same arguments, and outputFile
        /// defaults to null in both.
        /// </summary>
        bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile = null);

        Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile = null);
    }
}
