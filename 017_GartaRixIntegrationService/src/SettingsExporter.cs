/*
 * Copies a fixed list of top-level sections between the JSON settings file and an XML file with an
 * ErisSettings root. Export writes the listed sections out as XML. Import turns such XML back into
 * JSON and overwrites only the listed sections it finds, leaving the rest of the settings file
 * unchanged. Both methods log any error and return false rather than throw.
 */
using System.Text;
using System.Xml;
using GartaRix.Integration.Service.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GartaRix.Integration.Service;

public class ExportFile
{
    public Dictionary<string, object> ErisSettings { get; set; }
}

public class SettingsExporter
{
    private readonly ILogger _logger;

    private readonly string[] _sections =
        ["Settings", "Localization", "ConnectionStrings", "Serilog", "Kestrel", "AllowedHosts"];

    public SettingsExporter(ILogger logger)
    {
        _logger = logger;
    }

    public bool Export(string exportFile)
    {
        try
        {
            var json = File.ReadAllText(Constants.SettingsFile);

            dynamic settings = JsonConvert.DeserializeObject<JObject>(json);

            var exportObject = new ExportFile { ErisSettings = [] };

            foreach (var section in _sections) exportObject.ErisSettings.Add(section, settings[section]);

            // The single dictionary property becomes the XML root element ErisSettings, and the
            // last argument writes json:Array attributes so that one-element arrays can be read
            // back as arrays.
            var doc = JsonConvert.DeserializeXmlNode(JsonConvert.SerializeObject(exportObject), null, true);

            doc.Save(exportFile);
        }
        catch (Exception ex)
        {
            _logger.LogError("settings export: " + ex.Message);
            return false;
        }

        return true;
    }

    public bool Import(string importFile)
    {
        try
        {
            var json = File.ReadAllText(Constants.SettingsFile);

            dynamic settings = JsonConvert.DeserializeObject<JObject>(json);

            var xdoc = new XmlDocument();

            xdoc.Load(importFile);

            if (xdoc.DocumentElement.Name != "ErisSettings")
                throw new Exception("Settings import file does not contain ErisSettings root element.");

            var sb = new StringBuilder();

            sb.Append('{');

            foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
            {
                // A length above 1 means at least one entry already follows the opening brace, so
                // commas go only between entries.
                if (sb.Length > 1) sb.Append(',');

                var rawJson = JsonConvert.SerializeXmlNode(node);

                // Each child serializes to an object such as {"Kestrel":{...}}. Cutting off its
                // first and last characters leaves "Kestrel":{...}, which is then joined into one
                // object.
                sb.Append(rawJson.Substring(1, rawJson.Length - 1 - 1));
            }

            sb.Append('}');

            dynamic sectionObject = JsonConvert.DeserializeObject<JObject>(sb.ToString());

            // Sections outside the list are ignored, and a listed section missing from the import
            // keeps its current value.
            foreach (var section in _sections)
                if (sectionObject[section] != null)
                    settings[section] = sectionObject[section];

            string newJson = SerializationExtensions.SerializeObject(settings);

            File.WriteAllText(Constants.SettingsFile, newJson);
        }
        catch (Exception ex)
        {
            _logger.LogError("settings import: " + ex.Message);
            return false;
        }

        return true;
    }
}
