namespace GartaRix.Domain.Services;

/// <summary>
/// Settings for a service: its name, free-form parameters and the web endpoints to call.
/// </summary>
public class ServiceProperties
{
    /// <summary>
    /// The name of the service
    /// </summary>
    public string? Service { get; set; }

    /// <summary>
    /// ServiceProperties parameters
    /// </summary>
    public IDictionary<string, object?> Parameters { get; set; } = new Dictionary<string, object?>();

    /// <summary>
    /// The web endpoints to notify
    /// </summary>
    public Endpoint[]? Endpoints { get; set; }

    /// <summary>
    /// Definition of an endpoint
    /// </summary>
    public class Endpoint
    {
        /// <summary>
        /// The http method
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// The url to request
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// The content type of the request (if the method accepts body content)
        /// </summary>
        public string? ContentType { get; set; }

        /// <summary>
        /// List of headers
        /// </summary>
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// List of parameters
        /// </summary>
        public IDictionary<string, object?> Parameters { get; set; } = new Dictionary<string, object?>();
    }
}
