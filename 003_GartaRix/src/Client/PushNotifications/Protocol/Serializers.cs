using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GartaRix.Client.PushNotifications.Protocol
{
    /// <summary>
    /// Client messages are written in camel case; server messages are read as they come.
    /// </summary>
    internal static class Serializers
    {
        public static readonly JsonSerializer Client = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        });

        public static readonly JsonSerializer Server = JsonSerializer.Create(new JsonSerializerSettings());
    }
}
