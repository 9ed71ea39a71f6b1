/*
 * Builds the list of job processors named in settings, turning each configured name into an
 * instance with the dependencies that processor takes. Several aliases map to one processor type,
 * and an unknown name is logged as an error and skipped, so one bad entry does not stop the load.
 * The result keeps the order of settings.JobProcessors, and a name listed twice gives two
 * instances.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Processors;
using GartaRix.Integration.Service.Models;
using System.Linq;
using GartaRix.Integration.Service.Extensions;
namespace GartaRix.Integration.Service;

public static class JobProcessor
{
    /// <summary>
    /// Names kept when lean is true; Contains compares exactly and case-sensitively, so "JSON" or
    /// "Email" would be dropped.
    /// </summary>
    private static readonly string[] _leanList =
    [
        "json",
        "xml",
        "tpl",
        "eml", "email"
    ];
    
    public static IList<IJobProcessor> Load(
        Settings settings,
        
        
        ILogger logger, 
        IDataProtector protector, 
        ServiceAlertNotifier alertNotifier,
        ITextToPdfConverter? pdfConverter = null, 
        bool lean = false)
    {
        var jobProcessors = new List<IJobProcessor>();
        foreach (var jobProcessor in settings.JobProcessors)
        {
            // The lean filter runs before the switch, so in lean mode a name such as "pdf" is
            // dropped silently, without the unrecognized-name error.
            if (lean&& !_leanList.Contains(jobProcessor))
            {
                continue;
            }
            switch (jobProcessor)
            {
                case "rightfax":
                case "fcl":
                    // pdfConverter is passed on as given and is null when the caller leaves out
                    // that argument.
                    jobProcessors.Add(new FclJobProcessor(logger, settings, pdfConverter, protector));
                    break;
                case "xml":
                    jobProcessors.Add(new XmlJobProcessor(logger, settings));
                    break;
                case "json":
                    jobProcessors.Add(new JsonJobProcessor(logger, settings));
                    break;
                case "tpl":
                case "user":
                    jobProcessors.Add(new TplJobProcessor(logger, settings));
                    break;
                case "ctl":
                case "lexis":
                    jobProcessors.Add(new CtrlJobProcessor(logger));
                    break;
                case "faxmaker":
                case "gfi":
                    jobProcessors.Add(new GfiJobProcessor(logger, settings));
                    break;
                case "nextgen":
                    jobProcessors.Add(new NextGenJobProcessor(logger));
                    break;
                case "eml":
                case "email":
                    jobProcessors.Add(new EmlJobProcessor(logger, settings, protector));
                    break;
                case "nxm":
                case "fujitsu":
                    jobProcessors.Add(new NxmJobProcessor(logger));
                    break;
                case "eps":
                case "epic":
                    jobProcessors.Add(new EpicJobProcessor(logger, settings, protector));
                    break;
                case "pdf":
                    jobProcessors.Add(new PdfJobProcessor(logger));
                    break;
                default:
                    logger.LogError("unrecognized job processor: " + jobProcessor);
                    break;
            }
        }
        return jobProcessors;
    }
}
