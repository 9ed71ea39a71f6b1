using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service;

/// <summary>
/// A loaded receive template: its text, its file extension (which decides JSON or XML escaping of
/// the values filled in) and whether dates are written in local time.
/// </summary>
public class UserTemplate
{
    public Stream? Stream { get; set; }
    public string Extension { get; set; } = string.Empty;
    public bool LocalTime { get; set; }
}

/// <summary>
/// Loads the user template for received faxes: the first file named "receive_template.*" in
/// Settings.TemplatePath, e.g. receive_template.xml. A "{localtime}" token anywhere in it asks for
/// local dates (the token itself fills in as nothing).
/// </summary>
public class TemplateParser
{
    public const string TemplateName = "receive_template";
    private const string LocalTimeToken = "{localtime}";
    private readonly ILogger _logger;
    private readonly Settings _settings;

    public TemplateParser(ILogger logger, Settings settings)
    {
        _logger = logger;
        _settings = settings;
    }

    /// <summary>
    /// The template, or null when none is found or it cannot be read.
    /// </summary>
    public UserTemplate? Parse()
    {
        try
        {
            if (string.IsNullOrEmpty(_settings.TemplatePath) || !Directory.Exists(_settings.TemplatePath))
                return null;
            var file = Directory.GetFiles(_settings.TemplatePath, TemplateName + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null)
                return null;
            var text = File.ReadAllText(file);
            return new UserTemplate
            {
                Stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)),
                Extension = Path.GetExtension(file).ToLowerInvariant(),
                LocalTime = text.Contains(LocalTimeToken, StringComparison.OrdinalIgnoreCase)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError("template: " + ex.Message);
            return null;
        }
    }
}
