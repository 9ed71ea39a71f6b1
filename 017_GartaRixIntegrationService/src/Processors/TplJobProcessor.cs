/*
 * Writes received faxes using a user-configured template. It does not read jobs: IsValidJobFile is
 * false, ParseJobFile returns null, and it claims no file extensions. CreateReceiveFile loads a
 * template through TemplateParser and copies it character by character. Each placeholder of the
 * form {name} or {name:modifier} is replaced with a value from the FaxReceive. The fax image is
 * written next to the output file, and the filled text is written to the output file. EncodeValue
 * escapes string values for JSON or XML according to the template's extension, so substituted text
 * does not break the surrounding format.
 */
using GartaRix.Client;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using System.Text;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for Configurable Incoming Templates
/// </summary>
public class TplJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;
    private readonly Settings _settings;

    public string Name => "User Template";
    public string Type => "Tpl";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    /// <summary>
    /// No file extensions are associated with this processor.
    /// </summary>
    public string[] FileExtensions => null;

    public TplJobProcessor(ILogger logger, Settings settings)
    {
        _logger = logger;
        _settings = settings;
    }

    public bool IsValidJobFile(string text)
    {
        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        return null;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        return false;
    }

    public Task<bool> CreateStatusAsync(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        return Task.FromResult(false);
    }

    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        try
        {
            // The template is loaded again from the settings for every received fax.
            var parser = new TemplateParser(_logger, _settings);
            var template = parser.Parse();
            if (template == null)
            {
                _logger.LogError("error loading template");
                return false;
            }
            // As in the JSON processor, TIFF content gives ".tif" and anything else ".pdf". Every
            // attachment placeholder refers to this path.
            var faxFile = Path.ChangeExtension(outputFile, Imaging.DocumentTools.IsTiff(receive.FaxImage) ? ".tif" : ".pdf");
            using var sr = new StreamReader(template.Stream!);
            var tok = new StringBuilder();
            var str = new StringBuilder();
            // state 0 copies literal template text. state 1 collects a placeholder name up to its
            // closing brace.
            int state = 0;
            // EndsWith accepts both "json" and ".json". A template of any other type gets no
            // escaping.
            bool isjson = template.Extension.EndsWith("json");
            bool isxml = template.Extension.EndsWith("xml");
            while (!sr.EndOfStream)
            {
                char ch = (char)sr.Read();
                if (state == 0)
                {
                    // A brace opens a placeholder only when a letter or digit follows it. So
                    // "{jobid}" starts a token, while JSON braces such as "{ " or "{\"" are copied
                    // through unchanged.
                    if (ch == '{' && char.IsLetterOrDigit((char)sr.Peek()))
                        state = 1;
                    else
                        str.Append(ch);
                    continue;
                }
                if (ch == '}')
                {
                    // The token is split at the first colon only, so later colons stay in the
                    // modifier. For example, "receivedon:HH:mm" gives the name "receivedon" and
                    // the format "HH:mm".
                    var token = tok.ToString().Split(':', 2);
                    // A name that matches no case adds nothing, so an unknown placeholder simply
                    // disappears from the output.
                    switch (token[0].ToLower())
                    {
                        case "jobid":
                            // Numeric values such as the job id, times, speeds and counts are
                            // appended without escaping.
                            str.Append(receive.JobId.ToString());
                            break;
                        case "callingnumber":
                            str.Append(EncodeValue(receive.CallingNumber, isjson, isxml));
                            break;
                        case "callednumber":
                            str.Append(EncodeValue(receive.CalledNumber, isjson, isxml));
                            break;
                        case "remoteid":
                        case "csid":
                            str.Append(EncodeValue(receive.RemoteId, isjson, isxml));
                            break;
                        case "connecttime":
                        case "duration":
                            str.Append(receive.ConnectTime.ToString());
                            break;
                        case "connectspeed":
                        case "speed":
                            str.Append(receive.ConnectSpeed.ToString());
                            break;
                        case "pagesreceived":
                        case "pages":
                            str.Append(receive.PagesReceived.ToString());
                            break;
                        case "transactiontype":
                            // The ":name" modifier outputs the enum name, and no modifier outputs
                            // its numeric value. Any other modifier outputs nothing.
                            if (token.Length > 1)
                            {
                                switch (token[1].ToLower())
                                {
                                    case "name":
                                        str.Append(receive.TransactionType);
                                        break;
                                }
                            }
                            else
                                str.Append((int)receive.TransactionType);
                            break;
                        case "number":
                        case "did":
                            // "number" and "did" both use CalledNumber.Right(10), while "route"
                            // uses the same call with the configured RoutingDigits count.
                            str.Append(EncodeValue(receive.CalledNumber.Right(10), isjson, isxml));
                            break;
                        case "route":
                            str.Append(EncodeValue(receive.CalledNumber.Right(_settings.RoutingDigits), isjson, isxml));
                            break;
                        case "contenttype":
                            str.Append(EncodeValue(receive.DocumentParams!.Type, isjson, isxml));
                            break;
                        case "resolution":
                            // Resolution is always written as the constant 1.
                            str.Append("1");
                            break;
                        case "faxresult":
                            if (token.Length > 1)
                            {
                                switch (token[1].ToLower())
                                {
                                    case "name":
                                        str.Append(receive.FaxResult);
                                        break;
                                }
                            }
                            else
                                str.Append((int)receive.FaxResult);
                            break;
                        // The time zone is that of the local machine, not one taken from the
                        // received fax. "offset" uses BaseUtcOffset, which leaves out any
                        // daylight-saving adjustment.
                        case "timezone":
                            if (token.Length > 1)
                            {
                                switch (token[1].ToLower())
                                {
                                    case "name":
                                        str.Append(TimeZoneInfo.Local.DisplayName);
                                        break;
                                    case "offset":
                                        str.Append(TimeZoneInfo.Local.BaseUtcOffset.ToString());
                                        break;
                                }
                            }
                            else
                                str.Append(TimeZoneInfo.Local.DisplayName);
                            break;
                        case "receivedon":
                        {
                            // Without a modifier, the "s" sortable format is used. Otherwise, the
                            // text after the colon is the .NET format string. The template's
                            // LocalTime flag decides whether ReceivedOn is converted to local time
                            // first.
                            var format = token.Length > 1 ? token[1] : "s";
                            if (template.LocalTime)
                                str.Append(receive.ReceivedOn.ToLocalTime().ToString(format));
                            else
                                str.Append(receive.ReceivedOn.ToString(format));
                            break;
                        }
                        case "attachment":
                            // Count is always 1 because exactly one image file is written. In JSON
                            // templates, backslashes in the path are doubled so it stays a valid
                            // string literal. Other templates get the path as written.
                            if (token.Length > 1)
                            {
                                switch (token[1].ToLower())
                                {
                                    case "count":
                                        str.Append("1");
                                        break;
                                    case "name":
                                        str.Append(Path.GetFileName(faxFile));
                                        break;
                                    case "fullpath":
                                        if (isjson)
                                            str.Append(faxFile.Replace("\\", @"\\"));
                                        else
                                            str.Append(faxFile);
                                        break;
                                    case "length":
                                        str.Append(receive.FaxImage.Length);
                                        break;
                                }
                            }
                            else
                            {
                                if (isjson)
                                    str.Append(faxFile.Replace("\\", @"\\"));
                                else
                                    str.Append(faxFile);
                            }
                            break;
                        case "document":
                        case "documentparams":
                            // A document placeholder without a modifier outputs nothing.
                            if (token.Length > 1)
                            {
                                switch (token[1].ToLower())
                                {
                                    case "name":
                                        str.Append(EncodeValue(receive.DocumentParams!.Name, isjson, isxml));
                                        break;
                                    case "hash":
                                        str.Append(EncodeValue(receive.DocumentParams!.Hash, isjson, isxml));
                                        break;
                                    case "type":
                                        str.Append(EncodeValue(receive.DocumentParams!.Type, isjson, isxml));
                                        break;
                                    case "length":
                                        str.Append(receive.DocumentParams!.Length);
                                        break;
                                }
                            }
                            break;
                    }
                    // The token buffer is cleared after each placeholder so the next one starts
                    // empty.
                    tok.Clear();
                    state = 0;
                    continue;
                }
                // If the template ends before a closing brace, the partial token is dropped and
                // nothing is written for it.
                tok.Append(ch);
            }
            // The image is written before the filled template, and the text is saved as UTF-8.
            File.WriteAllBytes(faxFile, receive.FaxImage);
            File.WriteAllText(outputFile, str.ToString(), Encoding.UTF8);
        }
        catch (Exception ex)
        {
            _logger.LogError("receive file error: " + ex.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// A null or empty value gives an empty string. For JSON, JsonConvert.ToString produces a
    /// quoted JSON string and the range removes the outer quotes, so a"b becomes a\"b. For XML,
    /// SecurityElement.Escape replaces the markup characters with entities. Other templates get the
    /// text unchanged.
    /// </summary>
    private static string EncodeValue(object? value, bool isjson, bool isxml)
    {
        var text = value?.ToString();
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        if (isjson)
            return JsonConvert.ToString(text)[1..^1];
        if (isxml)
            return System.Security.SecurityElement.Escape(text) ?? string.Empty;
        return text;
    }
}
