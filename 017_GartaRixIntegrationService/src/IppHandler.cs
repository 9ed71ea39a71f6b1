/*
 * Implements a fax-out endpoint that speaks IPP. Each HTTP body is parsed into an IPP request, and
 * each operation handler starts from CreateResponse, adds its own sections, and is serialized back
 * through GetResponseAsStream. A print job saves the document to a temp file and inserts a pending
 * outbox row holding the dial number and JSON service properties, then tells the scheduler to
 * update. Job queries read the outbox first and fall back to sent items, mapping each record onto
 * the requested job attributes. GetIppRequestAsync must run first, because it fills the static
 * printer and host URIs that later responses embed.
 */
using System.Diagnostics;
using GartaRix.Data;
using GartaRix.Client;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Models.DmlQueries;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharpIpp.Model;
using SharpIpp.Protocol;

namespace GartaRix.Integration.Service;

public class IppHandler
{
	private readonly Microsoft.Extensions.Logging.ILogger _logger;
	private readonly Settings _settings;
	/// <summary>
	/// A single parser and writer, used both to read requests and to write responses.
	/// </summary>
	private readonly IppProtocol _ipp = new();
	private readonly IAsyncRepository<Outbox> _outbox;
	private readonly IAsyncRepository<SentItem> _sentItem;
	private readonly ISchedulerService _scheduler;
	private const string Printer_Name = "GARTARIX ERIS";
	/// <summary>
	/// Static, so all instances share these two values. They are set once, from the first request
	/// that reaches GetIppRequestAsync, and stay null until then. A null here concatenates as an
	/// empty string, so a printer URI would become just "/print".
	/// </summary>
	private static string? _defaultHostUri;
	private static string? _defaultPrinterUri;
	/// <summary>
	/// A fixed printer description that GetPrinterAttributesAsync copies verbatim into every
	/// response. Several entries share a name, such as operations-supported, and each carries one
	/// value. The firmware version is computed once, when the type is initialized.
	/// </summary>
	private static readonly List<IppAttribute> _printerAttributes =
	[
		new IppAttribute(Tag.Keyword, "compression-supported", "none"),
		new IppAttribute(Tag.Charset, "charset-configured", "utf-8"),
		new IppAttribute(Tag.Charset, "charset-supported", "utf-8"),
		new IppAttribute(Tag.Enum, "operations-supported", (int) Operation.PrintJob),
		new IppAttribute(Tag.Enum, "operations-supported", (int) Operation.CancelJob),
		new IppAttribute(Tag.Enum, "operations-supported", (int) Operation.GetJobAttributes),
		new IppAttribute(Tag.Enum, "operations-supported", (int) Operation.GetJobs),
		new IppAttribute(Tag.Enum, "operations-supported", (int) Operation.GetPrinterAttributes),
		new IppAttribute(Tag.TextWithoutLanguage, "printer-info", Printer_Name),
		new IppAttribute(Tag.TextWithoutLanguage, "printer-make-and-model", Printer_Name),
		new IppAttribute(Tag.TextWithoutLanguage, "printer-location", string.Empty),
		new IppAttribute(Tag.NameWithoutLanguage, "printer-dns-sd-name", Printer_Name),
		new IppAttribute(Tag.NameWithoutLanguage, "printer-name", Printer_Name),
		new IppAttribute(Tag.Keyword, "printer-firmware-name", "ERIS"),
		new IppAttribute(Tag.Keyword, "printer-firmware-string-version", Tools.GetVersion()),
		new IppAttribute(Tag.Keyword, "pdl-override-supported", "attempted"),
		new IppAttribute(Tag.Integer, "copies-default", 1),
		new IppAttribute(Tag.RangeOfInteger, "copies-supported", new SharpIpp.Model.Range(1, 1)),
		new IppAttribute(Tag.Keyword, "sides-default", "one-sided"),
		new IppAttribute(Tag.Keyword, "sides-supported", "one-sided"),
		new IppAttribute(Tag.Keyword, "print-color-mode-default", "monochrome"),
		new IppAttribute(Tag.Keyword, "print-color-mode-supported", "monochrome"),
		new IppAttribute(Tag.Keyword, "print-color-mode-supported", "color"),
		new IppAttribute(Tag.Keyword, "print-scaling-default", "auto"),
		new IppAttribute(Tag.Keyword, "print-scaling-supported", "auto"),
		new IppAttribute(Tag.Keyword, "print-scaling-supported", "fit"),
		new IppAttribute(Tag.Keyword, "print-scaling-supported", "auto-fit"),
		new IppAttribute(Tag.Keyword, "cover-sheet-info-supported", "from-name"),
		new IppAttribute(Tag.Keyword, "cover-sheet-info-supported", "to-name"),
		new IppAttribute(Tag.Keyword, "cover-sheet-info-supported", "subject"),
		new IppAttribute(Tag.Keyword, "cover-sheet-info-supported", "message"),
		new IppAttribute(Tag.UriScheme, "destination-uri-schemes-supported", "tel"),
		new IppAttribute(Tag.Keyword, "destination-uris-supported", "destination-uri"),
		new IppAttribute(Tag.MimeMediaType, "document-format-default", "application/octet-stream"),
		new IppAttribute(Tag.MimeMediaType, "document-format-supported", "application/octet-stream"),
		new IppAttribute(Tag.MimeMediaType, "document-format-supported", "application/pdf"),
		new IppAttribute(Tag.MimeMediaType, "document-format-preferred", "application/pdf"),
		new IppAttribute(Tag.BegCollection, "media-col-default", string.Empty),
		new IppAttribute(Tag.EndCollection, "media-col-default", string.Empty),
		new IppAttribute(Tag.Keyword, "uri-security-supported", "none"),
		new IppAttribute(Tag.Keyword, "uri-security-supported", "tls"),
		new IppAttribute(Tag.Keyword, "uri-authentication-supported", "none"),
		new IppAttribute(Tag.Keyword, "uri-authentication-supported", "none"),
		new IppAttribute(Tag.NaturalLanguage, "natural-language-configured", "en-us"),
		new IppAttribute(Tag.NaturalLanguage, "generated-natural-language-configured", "en-us"),
		new IppAttribute(Tag.NaturalLanguage, "generated-natural-language-supported", "en-us"),
		new IppAttribute(Tag.Boolean, "job-ids-supported", true),
		new IppAttribute(Tag.Boolean, "multiple-document-jobs-supported", false),
		new IppAttribute(Tag.Boolean, "printer-is-accepting-jobs", true),
		new IppAttribute(Tag.Integer, "multiple-operation-time-out", 120),
		new IppAttribute(Tag.Keyword, "ipp-features-supported", "faxout"),
		new IppAttribute(Tag.Integer, "number-of-retries-default", 1),
		new IppAttribute(Tag.RangeOfInteger, "number-of-retries-supported", new SharpIpp.Model.Range(1, 1)),
		new IppAttribute(Tag.Keyword, "ipp-versions-supported", "1.0"),
		new IppAttribute(Tag.Keyword, "ipp-versions-supported", "1.1"),
		new IppAttribute(Tag.Keyword, "ipp-versions-supported", "2.0"),
		new IppAttribute(Tag.Keyword, "media-ready", "na_letter_8.5x11in"),
		new IppAttribute(Tag.Keyword, "media-default", "na_letter_8.5x11in"),
		new IppAttribute(Tag.Keyword, "media-supported", "na_letter_8.5x11in"),
		new IppAttribute(Tag.Keyword, "media-supported", "na_legal_8.5x14in"),
		new IppAttribute(Tag.Keyword, "media-supported", "iso_a4_210x297mm"),
		new IppAttribute(Tag.Keyword, "media-source-supported", "auto"),
		new IppAttribute(Tag.Keyword, "media-source-supported", "tray-1"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "from-name"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "subject"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "messasge"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "to-name"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "tag"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "destination-uris"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-id"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-impressions"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-impressions-completed"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-name"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-originating-user-name"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-pages"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-pages-completed"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-state"),
		new IppAttribute(Tag.Keyword, "job-creation-attributes-supported", "job-uri")
	];
	/// <summary>
	/// Used by GetJobAttributesAsync when the request names no attributes. These entries are shaped
	/// like incoming requested-attributes, so the mapping methods can switch on their Value the
	/// same way.
	/// </summary>
	private static readonly List<IppAttribute> _defaultJobAttributes =
	[
		new IppAttribute(Tag.Keyword, "requested-attributes", "job-id"),
		new IppAttribute(Tag.Keyword, "requested-attributes", "job-state"),
		new IppAttribute(Tag.Keyword, "requested-attributes", "job-uri"),
		new IppAttribute(Tag.Keyword, "requested-attributes", "job-originating-user-name")
	];

	/// <summary>
	/// Stores the repositories and the scheduler that every operation uses. The printer URIs are
	/// not set here; they are set by the first parsed request.
	/// </summary>
	public IppHandler(Microsoft.Extensions.Logging.ILogger logger, Settings settings,
		IAsyncRepository<Outbox> outbox, IAsyncRepository<SentItem> sentItem,
		ISchedulerService scheduler)
	{
		_logger = logger;
		_settings = settings;
		_outbox = outbox;
		_sentItem = sentItem;
		_scheduler = scheduler;
	}

	/// <summary>
	/// Returns null if copying or parsing throws, since every exception is swallowed. Callers must
	/// treat null as an unreadable request.
	/// </summary>
	public async Task<IppRequestMessage?> GetIppRequestAsync(HttpRequest request)
	{
		try
		{
			// Only the first call fills the static URIs, so the host taken from that request is
			// reused for every later response.
			if (_defaultPrinterUri == null)
			{
				PrintServiceSettings? ipp = _settings.PrintServices.FirstOrDefault(p => p.Type == PrinterType.Ipp);
				int port = ipp?.Port ?? 631;
				// user will connect using service's host and ipp port
				string scheme = request.Scheme == "https" ? "ipps" : "ipp";
				_defaultHostUri = $"{request.Scheme}://{request.Host.Host}:8000";
				_defaultPrinterUri = $"{scheme}://{request.Host.Host}:{port}/ipp";
			}
			using MemoryStream ms = new MemoryStream();
			// Buffers the body into a memory stream so the parser gets a complete stream it can
			// read from the start.
			await request.Body.CopyToAsync(ms);
			// Rewinds after the copy; without this the parser would start reading at the end of
			// the data.
			ms.Position = 0;
			return _ipp.ReadIppRequest(ms);
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Returns 0 when there is no document or when page counting throws. The document is cast to
	/// MemoryStream, so any other stream type throws and also yields 0. PrintJobAsync rejects a
	/// count of 0.
	/// </summary>
	public int GetDocumentPageCount(IppRequestMessage requestMessage)
	{
		try
		{
			if (requestMessage.Document != null)
			{
				// try to count the pages
				byte[] data = ((MemoryStream)requestMessage.Document).ToArray();
				return ImageHelper.GetPageCount(data);
			}
		}
		catch
		{
		}
		return 0;
	}

	/// <summary>
	/// Builds the skeleton that every operation extends. It echoes the request's version and
	/// request id, and copies charset, natural language and, when present, printer-uri into the
	/// first section. Handlers later add a status-message to this section as Sections[0].
	/// </summary>
	public IppResponseMessage CreateResponse(IppRequestMessage requestMessage, IppStatusCode statusCode = IppStatusCode.Ok)
	{
		IppResponseMessage response = new IppResponseMessage()
		{
			Version = requestMessage.Version,
			StatusCode = statusCode,
			RequestId = requestMessage.RequestId
		};
		IppAttribute charset = requestMessage.GetOperationAttribute("attributes-charset");
		IppAttribute language = requestMessage.GetOperationAttribute("attributes-natural-language");
		IppAttribute? printerUri = requestMessage.GetOperationAttribute("printer-uri");
		IppSection section = new IppSection {Tag = SectionTag.OperationAttributes};
		response.Sections.Add(section);
		List<IppAttribute> attributes = new List<IppAttribute> { charset, language };
		if (printerUri != null) attributes.Add(printerUri);
		section.Attributes.AddRange(attributes);
		return response;
	}

	/// <summary>
	/// Writes into a new memory stream and rewinds it so the caller reads from the start. The
	/// caller owns the returned stream and must dispose it.
	/// </summary>
	public Stream GetResponseAsStream(IppResponseMessage response)
	{
		MemoryStream output = new MemoryStream();
		_ipp.Write(response, output);
		output.Position = 0;
		return output;
	}

	/// <summary>
	/// Checks the destination first, then the document, then saves the file, queues the outbox row
	/// and nudges the scheduler. Only after that does it answer with job attributes. job-id and
	/// job-uri read item.Id after the insert.
	/// </summary>
	public async Task<IppResponseMessage> PrintJobAsync(IppRequestMessage request)
	{
		IppResponseMessage response = CreateResponse(request);
		// A request with no requesting-user-name is stored as user "none".
		string user = (string?) request.GetOperationAttributeValue("requesting-user-name") ?? "none";
		string? destination = GetDestinationUri(request);
		// A missing destination ends the operation with a bad-request status and a status-message,
		// and nothing is saved.
		if (string.IsNullOrEmpty(destination))
		{
			response.StatusCode = IppStatusCode.ClientErrorBadRequest;
			_logger.LogWarning($"bad request: destination-uri is missing");
			response.Sections[0].Attributes.Add(
				new IppAttribute(Tag.Keyword, "status-message", "destination-uri is missing"));
			return response;
		}
		//  calculate number of pages
		int pageCount = GetDocumentPageCount(request);
		// A page count of 0 covers an unreadable or unsupported document as well as a missing one.
		if (request.Document == null || pageCount == 0)
		{
			response.StatusCode = IppStatusCode.ClientErrorDocumentFormatNotSupported;
			_logger.LogWarning($"bad request: document missing or invalid format");
			response.Sections[0].Attributes.Add(
				new IppAttribute(Tag.Keyword, "status-message", "document missing or invalid format"));
			return response;
		}
		// create temp file
		string fileName = ContentPath.GetTempFileName();
		// save document to temp file
		GartaRix.Integration.Service.Extensions.Extensions.CopyToFile(request.Document, fileName);
		// When the client sends no format, application/pdf is recorded.
		string format = (string?) request.GetOperationAttributeValue("document-format") ?? "application/pdf";
		_logger.LogInformation($"adding attachment: {fileName}, type: {format}, pages: {pageCount}");
		// create fax outbox item
		ServiceProperties props = new ServiceProperties
		{
			Service = "Ipp", 
			Parameters = new Dictionary<string, object>
			{
				{ "user-name", user },
				{ "format", format! },
				{ "uri", (string?) request.GetOperationAttributeValue("printer-uri")}
			}
		};
		// job-name is stored only when it is non-empty; otherwise MapAttributesAsync later reports
		// "job{Id}".
		string? jobName = (string?) request.GetOperationAttributeValue("job-name");
		if (!string.IsNullOrEmpty(jobName))
			props.Parameters.Add("job-name", jobName);
		// Null values are dropped from the JSON. If the request had no printer-uri, the stored
		// parameters lack "uri", and MapAttributesAsync then builds a job-uri such as "/42" for
		// job 42.
		JsonSerializerSettings serializerSettings = new JsonSerializerSettings
			{ NullValueHandling = NullValueHandling.Ignore};
		// The row is created as not in use and scheduled at the current UTC time, so job queries
		// report it as pending.
		Outbox item = new Outbox
		{
			ScheduledOn = DateTime.UtcNow,
			FileName = fileName,
			JobFile = null,
			DeleteWhenDone = true,
			DialNumber = destination!,
			Tag = (string?) request.GetOperationAttributeValue("tag"),
			TotalPages = pageCount,
			InUse = false,
			ServiceId = _settings.ServiceId,
			ServiceProperties = JsonConvert.SerializeObject(props, serializerSettings),
			Processor = "Ipp"
		};
		
		_logger.LogInformation($"adding recipient {destination} to scheduler");
		// add it to the outbox
		await _outbox.InsertAsync(item);
		// Called only after the insert, so the new row already exists when the scheduler updates.
		_scheduler.Update();
		
		IppAttribute? printerUri = request.GetOperationAttribute("printer-uri");
		IppSection section = new IppSection { Tag = SectionTag.JobAttributes };
		response.Sections.Add(section);
		// Counts this service's pending outbox rows after the insert, and reports the result as
		// number-of-intervening-jobs.
		int queuedCount = await _outbox.CountAsync(new OutboxPendingCountQuery {ServiceId = _settings.ServiceId});
		List<IppAttribute> attributes =
		[
			new IppAttribute(Tag.Integer, "job-id", item.Id),
			new IppAttribute(Tag.Uri, "job-uri", $"{printerUri?.Value}/{item.Id}"),
			new IppAttribute(Tag.Enum, "job-state", (int) JobState.Pending),
			new IppAttribute(Tag.Keyword, "job-state-reasons", "job-queued"),
			new IppAttribute(Tag.Integer, "number-of-intervening-jobs", queuedCount)
		];
		section.Attributes.AddRange(attributes);
		return response;
	}

	/// <summary>
	/// Lists the outbox rows that match the requesting user, adding one job-attributes section per
	/// row. Unlike GetJobAttributesAsync, no default attribute list is applied, so a request with
	/// no requested-attributes gets empty sections. Sent items are not listed.
	/// </summary>
	public async Task<IppResponseMessage> GetJobs(IppRequestMessage request)
	{
		IppResponseMessage response = CreateResponse(request);
		List<IppAttribute> requestedAttributes = request.OperationAttributes.Where(o =>
				o.Name == "requested-attributes")
			.ToList();
		var items = await _outbox.QueryAsync(new IppGetJobsQuery {User = (string?) request.GetOperationAttributeValue("requesting-user-name")});
		foreach (Outbox outbox in items)
		{
			await MapAttributesAsync(outbox, response, requestedAttributes);
		}
		return response;
	}

	/// <summary>
	/// Looks up the job in the outbox first and then in the sent items. If neither holds it, the
	/// response carries a not-found status and a status-message.
	/// </summary>
	public async Task<IppResponseMessage> GetJobAttributesAsync(IppRequestMessage request)
	{
		IppResponseMessage response = CreateResponse(request);
		int? jobId = (int?)request.GetOperationAttributeValue("job-id");
		if (!jobId.HasValue)
		{
			response.StatusCode = IppStatusCode.ClientErrorBadRequest;
			_logger.LogWarning($"bad request: job-id is missing");
			response.Sections[0].Attributes.Add(
				new IppAttribute(Tag.Keyword, "status-message", "job-id is missing"));
			return response;
		}
		List<IppAttribute> requestedAttributes = request.OperationAttributes.Where(o =>
			o.Name == "requested-attributes")
			.ToList();
		// Falls back to job-id, job-state, job-uri and job-originating-user-name when the client
		// names no attributes.
		if (!requestedAttributes.Any())
			requestedAttributes = _defaultJobAttributes;
		Outbox? outbox = await _outbox.QueryOneAsync(new IppGetJobQuery {Id = jobId.Value});
		if (outbox != null)
		{
			await MapAttributesAsync(outbox, response, requestedAttributes);
		}
		else
		{
			SentItem? sentItem = await _sentItem.QueryOneAsync(new IppGetJobSentQuery {Id = jobId.Value});
			if (sentItem != null)
			{
				MapAttributes(sentItem, response, requestedAttributes);
			}
			else
			{
				response.StatusCode = IppStatusCode.ClientErrorNotFound;
				_logger.LogWarning($"bad request: job-id not found");
				response.Sections[0].Attributes.Add(
					new IppAttribute(Tag.Keyword, "status-message", "job-id not found"));
			}
		}
		return response;
	}

	/// <summary>
	/// Removes a queued job from the outbox unless the scheduler has it in use.
	/// </summary>
	public async Task<IppResponseMessage> CancelJobAsync(IppRequestMessage request)
	{
		IppResponseMessage response = CreateResponse(request);
		int? jobId = (int?)request.GetOperationAttributeValue("job-id");
		if (!jobId.HasValue)
		{
			response.StatusCode = IppStatusCode.ClientErrorBadRequest;
			_logger.LogWarning($"bad request: job-id is missing");
			response.Sections[0].Attributes.Add(
				new IppAttribute(Tag.Keyword, "status-message", "job-id is missing"));
			return response;
		}
		// check its in use, can't remove an in use job, must use scheduler
		Outbox? outbox = await _outbox.QueryOneAsync(new IppGetJobQuery { Id = jobId.Value });
		// Only a row marked in use blocks the delete. An id that is not in the outbox still
		// reaches DeleteAsync and the response stays Ok.
		if (outbox?.InUse == true)
		{
			response.StatusCode = IppStatusCode.ClientErrorBadRequest;
			string message = $"job-id {jobId} in use";
			_logger.LogWarning($"bad request: {message}");
			response.Sections[0].Attributes.Add(
				new IppAttribute(Tag.Keyword, "status-message", message));
			return response;
		}
		_logger.LogInformation($"job-id {jobId} deleted from outbox");
		await _outbox.DeleteAsync(jobId);
		return response;
	}

	/// <summary>
	/// Reports an outbox row as Processing when it is in use and Pending otherwise. Requested names
	/// not listed in the switch are skipped silently.
	/// </summary>
	private async Task MapAttributesAsync(Outbox? item, IppResponseMessage response, List<IppAttribute> requestedAttributes)
	{
		if (item == null || response?.Sections == null) return;
		JobState jobState = item.InUse == true ? JobState.Processing : JobState.Pending;
		if (_logger.IsEnabled(LogLevel.Debug))
			_logger.LogDebug($"job: {item.Id} [{jobState}] => {item.ServiceProperties}");
		// The stored JSON is expected to deserialize; the branches below use props! without a null
		// check.
		ServiceProperties? props = JsonConvert.DeserializeObject<ServiceProperties>(item.ServiceProperties);
		IppSection section = new IppSection { Tag = SectionTag.JobAttributes };
		response.Sections.Add(section);
		// Set only by the job-state-reasons branch, so the page counts depend on request order. If
		// job-impressions-completed comes before job-state-reasons, it reports 0.
		int pagesDelivered = 0;
		foreach (IppAttribute attribute in requestedAttributes)
		{
			switch (attribute.Value)
			{
				case "job-id":
					section.Attributes.Add(
						new IppAttribute(Tag.Integer, "job-id", item.Id));
					break;
				case "job-uri":
					props!.Parameters.TryGetValue("uri", out object? baseUriObj);
					section.Attributes.Add(
						new IppAttribute(Tag.Uri, "job-uri", $"{baseUriObj}/{item.Id}"));
					break;
				case "job-state":
					section.Attributes.Add(
						new IppAttribute(Tag.Enum, "job-state", (int)jobState));
					break;
				case "job-state-reasons":
					string? reason = null;
					// Fax status is fetched only for rows in processing that have a scheduler
					// JobId. Otherwise the reason stays null.
					if (jobState == JobState.Processing && item.JobId.HasValue)
					{
						FaxStatus? status = await _scheduler.GetFaxStatusAsync(item.JobId.Value);
						if (status != null)
						{
							pagesDelivered = status.PagesDelivered;
							reason = GetFaxResultReason(status.FaxResult, status.State);
						}
					}
					section.Attributes.Add(
						new IppAttribute(Tag.Keyword, "job-state-reasons", reason ?? "none"));
					break;
				case "job-name":
					props!.Parameters.TryGetValue("job-name", out object? jobName);
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "job-name", (string?) jobName ?? $"job{item.Id}"));
					break;
				case "job-originating-user-name":
					props!.Parameters.TryGetValue("user-name", out object? user);
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "job-originating-user-name", (string?) user ?? "uknown"));
					break;
				case "document-format":
					props!.Parameters.TryGetValue("format", out object? format);
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "document-format", (string?) format ?? "uknown"));
					break;
				case "job-impressions":
				case "job-media-sheets":
					section.Attributes.Add(
						new IppAttribute(Tag.NoValue, (string)attribute.Value, pagesDelivered));
					break;
				case "job-impressions-completed":
				case "job-media-sheets-completed":
					section.Attributes.Add(
						new IppAttribute(Tag.Integer, (string)attribute.Value, pagesDelivered));
					break;
			}
		}
	}
	private void MapAttributes(SentItem item, IppResponseMessage response, List<IppAttribute> requestedAttributes)
	{
		if (item == null || response?.Sections == null) return;
		IppSection section = new IppSection { Tag = SectionTag.JobAttributes };
		response.Sections.Add(section);
		foreach (IppAttribute attribute in requestedAttributes)
		{
			switch (attribute.Value)
			{
				case "job-id":
					section.Attributes.Add(
						new IppAttribute(Tag.Integer, "job-id", item.Id));
					break;
				case "job-uri":
					section.Attributes.Add(
						new IppAttribute(Tag.Uri, "job-uri", $"{_defaultPrinterUri}/faxout/{item.Id}"));
					break;
				case "job-state":
					section.Attributes.Add(
						new IppAttribute(Tag.Enum, "job-state", (int)JobState.Completed));
					break;
				case "job-state-reasons":
					section.Attributes.Add(
						new IppAttribute(Tag.Keyword, "job-state-reasons", GetFaxResultReason(item.FaxResult, FaxState.None)));
					break;
				case "job-name":
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "job-name", item.User2 ?? $"job{item.Id}"));
					break;
				case "job-originating-user-name":
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "job-originating-user-name", item.User1 ?? "uknown"));
					break;
				case "document-format":
					section.Attributes.Add(
						new IppAttribute(Tag.NameWithoutLanguage, "document-format", "application/pdf"));
					break;
				case "job-impressions":
				case "job-media-sheets":
					section.Attributes.Add(
						new IppAttribute(Tag.NoValue, (string)attribute.Value, item.PagesDelivered));
					break;
				case "job-impressions-completed":
				case "job-media-sheets-completed":
					section.Attributes.Add(
						new IppAttribute(Tag.Integer, (string)attribute.Value, item.PagesDelivered));
					break;
			}
		}
	}

	/// <summary>
	/// Combines the static printer description with live values: the URIs, uptime, queue count and
	/// state.
	/// </summary>
	public async Task<IppResponseMessage> GetPrinterAttributesAsync(IppRequestMessage request)
	{
		IppResponseMessage response = CreateResponse(request);
		IppSection section = new IppSection { Tag = SectionTag.PrinterAttributes };
		response.Sections.Add(section);
		// Both times are in UTC. The result becomes the uptime in whole seconds since the process
		// started.
		TimeSpan upTime = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();
		int queued = await _outbox.CountAsync(new OutboxActiveCountQuery(){ServiceId = _settings.ServiceId});
		// Any active outbox row for this service puts the printer in Processing; otherwise it is
		// Idle.
		PrinterState printerState = queued > 0 ? PrinterState.Processing : PrinterState.Idle;
		section.Attributes.AddRange(_printerAttributes);
		var pendingCountTask = _outbox.CountAsync();
		section.Attributes.AddRange(new List<IppAttribute>
		{
			new IppAttribute(Tag.Uri, "printer-uri-supported", _defaultPrinterUri + "/print"),
			new IppAttribute(Tag.Uri, "printer-uri-supported", _defaultPrinterUri + "/faxout"),
			new IppAttribute(Tag.Uri, "printer-more-info", _defaultHostUri + "/dashboard"),
			new IppAttribute(Tag.Integer, "printer-up-time", (int)upTime.TotalSeconds),
			new IppAttribute(Tag.Integer, "queued-job-count", queued),
			new IppAttribute(Tag.Enum, "printer-state", (int)printerState),
			new IppAttribute(Tag.Keyword, "printer-state-reasons", "none"),
			new IppAttribute(Tag.TextWithoutLanguage, "printer-state-message", $"Printer is {printerState}.")
		});
		
		return response;
	}

	/// <summary>
	/// For a Connected result, the current fax state picks the reason; for example, TransmitPage
	/// gives "job-transferring". Other results map directly; for example, Busy gives
	/// "fax-modem-line-busy". Any result not listed falls to "fax-modem-inactivity-timeout".
	/// </summary>
	private string GetFaxResultReason(FaxResult result, FaxState state)
	{
		if (result == FaxResult.Connected)
		{
			return state switch
			{
				FaxState.Dialing or FaxState.Connect => "connecting-to-destination",
				FaxState.TransmitPage => "job-transferring",
				FaxState.Convert => "job-transforming",
				_ => "connected-to-destination"
			};
		}
		return result switch
		{
			FaxResult.Success => "completed",
			FaxResult.Busy => "fax-modem-line-busy",
			FaxResult.NoAnswer => "fax-modem-no-answer",
			FaxResult.NoDialTone => "fax-modem-no-dial-tone",
			FaxResult.Voice => "fax-modem-voice-detected",
			FaxResult.TrainingFailed => "fax-modem-training-failure",
			FaxResult.ProtocolError => "fax-modem-protocol-error",
			FaxResult.FileFormatError or FaxResult.MissingFile => "fax-modem-equipment-failure",
			FaxResult.LineDead or FaxResult.LineFailure => "fax-modem-equipment-failure",
			FaxResult.BlacklistedNumber or FaxResult.MissingNumber or FaxResult.InvalidNumber => "destination-uri-failed",
			FaxResult.CarrierLost or FaxResult.NoCarrier => "fax-modem-carrier-lost",
			_ => "fax-modem-inactivity-timeout"
		};
	}

	/// <summary>
	/// Takes the destination-uri operation attribute first, then the job attributes phone and
	/// faxTo, in that order. A leading "tel:" is stripped, so "tel:12345" becomes "12345". The
	/// check is case-sensitive, so a "TEL:" prefix is kept.
	/// </summary>
	private string? GetDestinationUri(IppRequestMessage request)
	{
		string? destUri = (string?)request.GetOperationAttributeValue("destination-uri");
		// maybe its one of these (output from a printer webserver html job form)
		destUri ??= (string?)request.GetJobAttributeValue("phone");
		destUri ??= (string?)request.GetJobAttributeValue("faxTo");
		if (destUri != null && destUri.StartsWith("tel:"))
			destUri = destUri[4..];
		return destUri;
	}
}
