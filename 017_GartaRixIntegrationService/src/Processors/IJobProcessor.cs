using GartaRix.Client;
using GartaRix.Integration.Service.Models;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// Interface for job file processor
/// </summary>
public interface IJobProcessor
{
    /// <summary>
    /// Name of processor
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Job processor type
    /// </summary>
    string Type { get; }
    /// <summary>
    /// Service only processor, no settings UI
    /// </summary>
    bool ServiceOnly { get; }

    /// <summary>
    /// show email notify 
    /// </summary>
    bool EmailNotify { get; }

    /// <summary>
    /// list of valid file extensions
    /// </summary>
    string[] FileExtensions { get; }

    /// <summary>
    /// test if file matches fileformat
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    bool IsValidJobFile(string text);


    /// <summary>
    /// parse file
    /// </summary>
    /// <param name="stream">file stream</param>
    /// <param name="jobFile">filename with path</param>
    /// <returns></returns>
    JobInfo ParseJobFile(Stream stream, string jobFile = null);

    /// <summary>
    /// create incoming fax file
    /// </summary>
    /// <param name="receive"></param>
    /// <param name="outputFile">output file path</param>
    /// <param name="dataFile">output xml meta file</param>
    /// <returns></returns>
    bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile);


    /// <summary>
    /// create status file
    /// </summary>
    /// <param name="status">FaxStatus</param>
    /// <param name="item">Outbox</param>
    /// <param name="serviceProps">service properties</param>
    /// <param name="outputFile">output file path</param>
    /// <returns></returns>
    bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile = null);

    /// <summary>
    /// create status serializations/API posts
    /// </summary>
    /// <param name="status">FaxStatus</param>
    /// <param name="item">Outbox</param>
    /// <param name="serviceProps">service properties</param>
    /// <param name="outputFile">output file path</param>
    /// <returns></returns>
    Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile = null);
}
