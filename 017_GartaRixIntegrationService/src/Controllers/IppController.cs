/*
 * Serves the IPP endpoints at ipp/faxout and ipp/print. POST bodies are parsed into IPP requests
 * by an IppHandler and dispatched by operation to the matching handler method. The handler's
 * response is written back as an application/ipp stream. The handler is built in the constructor
 * from the outbox and sent-item repositories, the scheduler and a settings snapshot, so all
 * actions of one controller instance share it. The action without an HttpPost attribute answers
 * with a fixed bad-request IPP message. An exception while parsing or handling a POST ends in a
 * bare HTTP 500 instead of an IPP error response.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using SharpIpp.Model;
using GartaRix.Data;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.Extensions.Options;

namespace GartaRix.Integration.Service.Controllers;

/// <summary>
///     ipp controller
/// </summary>
[Produces("application/ipp")]
public class IppController : Controller
{
    private readonly ILogger<IppController> _logger;
    private readonly IppHandler _ipp;
    private readonly Settings _settings;

    /// <summary>
    ///     constructor
    /// </summary>
    /// <param name="logger">ilogger</param>
    /// <param name="outbox">outbox repository</param>
    /// <param name="sentItem">sent items repository</param>
    /// <param name="scheduler">scheduler service</param>
    /// <param name="settings">settings</param>
    public IppController(ILogger<IppController> logger, IAsyncRepository<Outbox> outbox, IAsyncRepository<SentItem> sentItem, ISchedulerService scheduler, IOptionsMonitor<Settings> settings)
    {
        _logger = logger;
        // CurrentValue is read once here, and ASP.NET Core creates a controller per request, so a
        // settings change reaches the next request rather than one already running.
        _settings = settings.CurrentValue;
        _ipp = new IppHandler(logger, _settings, outbox, sentItem, scheduler);
    }
    
    /// <summary>
    ///     get job attributes
    /// </summary>
    /// <param name="jobId">job id of fax</param>
    /// <returns>job attributes</returns>
    [Route("ipp/faxout")]
    [Route("ipp/print")]
    public IActionResult GetPrintJob(string? jobId)
    {
        // The IPP status ClientErrorBadRequest travels in the body while Ok still sends HTTP 200.
        // jobId is never read, so every call gets this same reply.
        var message = new IppResponseMessage
        {
            Version = 257,
            StatusCode = IppStatusCode.ClientErrorBadRequest,
            RequestId = 1
        };
        
        // The attributes go into an operation-attributes section, with charset and natural
        // language placed first, as IPP responses require.
        var section = new IppSection { Tag = SectionTag.OperationAttributes };
        message.Sections.Add(section);
        var attributes = new List<IppAttribute>
        {
            new(Tag.Charset, "attributes-charset", "utf-8"),
            new(Tag.NaturalLanguage, "attributes-natural-language", "en"),
            new(Tag.TextWithoutLanguage, "status-message", "bad-request")
        };
        section.Attributes.AddRange(attributes);
    
        return Ok(_ipp.GetResponseAsStream(message));
    }

    /// <summary>
    ///     ipp request
    /// </summary>
    [HttpPost]
    [Route("ipp/faxout")]
    [Route("ipp/print")]
    public async Task<IActionResult> PrintOperation()
    {
        try
        {
            var request = await _ipp.GetIppRequestAsync(Request);
            
            // Print and cancel requests are always logged at Information level, other operations
            // only when Debug logging is on. This keeps polling calls such as
            // get-printer-attributes out of normal logs.
            if (request.IppOperation == IppOperation.PrintJob || request.IppOperation == IppOperation.CancelJob || _logger.IsEnabled(LogLevel.Debug))
            {
                // A missing requesting-user-name attribute is logged as none.
                var requestUser = (string?) request.GetOperationAttributeValue("requesting-user-name") ?? "none";
                _logger.LogInformation($"ipp request: {request.IppOperation}, request-id: {request.RequestId}, request-user: {requestUser}");
            }
            
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                foreach (var attribute in request.OperationAttributes)
                    _logger.LogDebug($"operation-attribute: {attribute.Tag}: {attribute.Name} => {attribute.Value}");
                
                foreach (var attribute in request.JobAttributes)
                    _logger.LogDebug($"job-attribute: {attribute.Tag}: {attribute.Name} => {attribute.Value}");
            }
            
            // Each supported operation is delegated to its IppHandler method, and the handler's
            // response is written back with HTTP 200.
            switch (request.IppOperation)
            {
                case IppOperation.PrintJob:
                {
                    var response = await _ipp.PrintJobAsync(request);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
                case IppOperation.GetPrinterAttributes:
                {
                    var response = await _ipp.GetPrinterAttributesAsync(request);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
                case IppOperation.GetJobs:
                {
                    var response = await _ipp.GetJobs(request);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
                case IppOperation.GetJobAttributes:
                {
                    var response = await _ipp.GetJobAttributesAsync(request);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
                case IppOperation.CancelJob:
                {
                    var response = await _ipp.CancelJobAsync(request);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
                default:
                {
                    // Operations outside the five handled ones still get a well-formed IPP reply,
                    // carrying ServerErrorOperationNotSupported.
                    var response = _ipp.CreateResponse(request, SharpIpp.Model.IppStatusCode.ServerErrorOperationNotSupported);
                    return Ok(_ipp.GetResponseAsStream(response));
                }
            }
        }
        catch (Exception e)
        {
            // Only the exception message is logged. Control then falls through to the 500 below,
            // which carries no IPP body.
            _logger.LogError("ipp: " + e.Message);
        }
        
        return StatusCode((int) HttpStatusCode.InternalServerError);
    }
}
