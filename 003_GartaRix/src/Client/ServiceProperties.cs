/*
 * Describes a service by name, free-form parameters and a list of HTTP endpoints, each with
 * method, URL, content type, headers and parameters. The dictionaries start empty rather than
 * null, though their setters accept null.
 */
using System.Collections.Generic;

namespace GartaRix.Client
{
    public class ServiceProperties
    {
        public string Service { get; set; }

        public IDictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        public Endpoint[] Endpoints { get; set; }

        /// <summary>
        /// Definition of an endpoint
        /// </summary>
        public class Endpoint
        {
            public string Method { get; set; }

            public string Url { get; set; }

            public string ContentType { get; set; }

            public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

            public IDictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
        }
    }
}
