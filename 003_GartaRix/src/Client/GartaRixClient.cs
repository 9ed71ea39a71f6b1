using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Client.PushNotifications;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace GartaRix.Client
{
    /// <summary>
    /// Client of the hosted fax service: REST calls under ServiceAddress (JSON, enums as numbers,
    /// images as base64) and a TLS push channel for status and receive events.
    /// </summary>
    /// <remarks>
    /// REST paths, relative to ServiceAddress:
    /// GET accounts; POST outbox (FaxSend); POST status (form ids=a,b); GET inbox?a=unread[&amp;wait=N];
    /// GET inbox?a=list&amp;count=N; GET inbox?a=next[&amp;download=true]; GET inbox?a=get&amp;id=;
    /// GET inbox?a=received&amp;id=[&amp;delete=true]; GET push (the push port).
    /// An API key is sent as "Authorization: Bearer key", a user and password as Basic.
    /// </remarks>
    public class GartaRixClient : IDisposable
    {
        private const string DefaultServiceAddress = "https://connect.gartarix.net/rest/3.0/api";

        private readonly HttpClient _http;
        private AuthenticationHeaderValue _authorization;
        private PushListener _push;

        public GartaRixClient()
            : this((HttpClientHandler)null)
        {
        }

        /// <summary>
        /// Uses the given handler (proxy, certificate checks) for REST calls; null takes the defaults.
        /// </summary>
        public GartaRixClient(HttpClientHandler handler)
        {
            _http = handler != null ? new HttpClient(handler) : new HttpClient();
            // Each request is bounded by Timeout instead, which may change after the first call.
            _http.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            ServiceAddress = DefaultServiceAddress;
            Timeout = TimeSpan.FromSeconds(100);
            StatusCode = HttpStatusCode.ServiceUnavailable;
            Logger = NullLogger.Instance;
        }

        public GartaRixClient(string apiKey)
            : this()
        {
            SetCredentials(apiKey);
        }

        /// <summary>
        /// Base address of the REST API, e.g. https://host/rest/3.0/api.
        /// </summary>
        public string ServiceAddress { get; set; }

        /// <summary>
        /// Time allowed for each REST request.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// HTTP status of the last REST request; ServiceUnavailable when no answer came.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        public ILogger Logger { get; set; }

        public event FaxStatusEvent FaxStatusEvent;
        public event FaxReceiveEvent FaxReceiveEvent;
        public event FaxErrorEvent FaxErrorEvent;

        internal string ApiKey { get; private set; }
        internal string User { get; private set; }
        internal string Password { get; private set; }

        public void SetCredentials(string apiKey)
        {
            ApiKey = apiKey;
            User = null;
            Password = null;
            _authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        public void SetCredentials(string user, string password)
        {
            ApiKey = null;
            User = user;
            Password = password;
            _authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        }

        /// <summary>
        /// Gets the account of the credentials, or null if the request failed.
        /// </summary>
        public FaxAccount GetFaxAccount()
        {
            return Wait(GetFaxAccountAsync());
        }

        public async Task<FaxAccount> GetFaxAccountAsync()
        {
            return Deserialize<FaxAccount>(await RequestAsync(HttpMethod.Get, "accounts", null).ConfigureAwait(false));
        }

        /// <summary>
        /// Submits a fax; the status says InProgress when accepted. Null if the request failed.
        /// </summary>
        public FaxStatus SendFax(FaxSend fax)
        {
            return Wait(SendFaxAsync(fax));
        }

        public async Task<FaxStatus> SendFaxAsync(FaxSend fax)
        {
            var content = new StringContent(JsonConvert.SerializeObject(fax), Encoding.UTF8, "application/json");
            return Deserialize<FaxStatus>(await RequestAsync(HttpMethod.Post, "outbox", content).ConfigureAwait(false));
        }

        /// <summary>
        /// Gets the status of a sent fax, or null if the request failed or the job is unknown.
        /// </summary>
        public FaxStatus GetFaxStatus(Guid id)
        {
            return Wait(GetFaxStatusAsync(id));
        }

        public async Task<FaxStatus> GetFaxStatusAsync(Guid id)
        {
            var content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("ids", id.ToString()) });
            var list = Deserialize<List<FaxStatus>>(await RequestAsync(HttpMethod.Post, "status", content).ConfigureAwait(false));
            return list != null && list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Gets a received fax with its image, or null. deviceId picks a device's inbox; null the account's.
        /// </summary>
        public FaxReceive GetFax(Guid id, int? deviceId)
        {
            return Deserialize<FaxReceive>(Wait(RequestAsync(HttpMethod.Get, "inbox?a=get&id=" + id + Device(deviceId), null)));
        }

        /// <summary>
        /// Gets the oldest unread fax (with its image when download is set), or null when there is none.
        /// It stays unread until SetFaxReceived.
        /// </summary>
        public FaxReceive GetNextUnreadFax(bool download)
        {
            return Deserialize<FaxReceive>(Wait(RequestAsync(HttpMethod.Get, "inbox?a=next" + (download ? "&download=true" : string.Empty), null)));
        }

        /// <summary>
        /// Gets up to maxCount unread faxes (0 = all), without their images; empty on failure.
        /// </summary>
        public List<FaxReceive> GetUnreadFaxList(int maxCount)
        {
            return Deserialize<List<FaxReceive>>(Wait(RequestAsync(HttpMethod.Get, "inbox?a=list&count=" + maxCount, null)))
                ?? new List<FaxReceive>();
        }

        /// <summary>
        /// Gets the number of unread faxes; with wait above 0 the server holds the request up to
        /// wait seconds until one arrives. 0 on failure.
        /// </summary>
        public int GetUnreadFaxCount(int wait)
        {
            var result = Deserialize<UnreadFaxResult>(Wait(RequestAsync(HttpMethod.Get, "inbox?a=unread" + (wait > 0 ? "&wait=" + wait : string.Empty), null)));
            return result != null ? result.UnreadFaxes : 0;
        }

        /// <summary>
        /// Marks a fax as received so it leaves the unread list; delete also removes it from the inbox.
        /// </summary>
        public bool SetFaxReceived(Guid id, int? deviceId, bool delete)
        {
            Wait(RequestAsync(HttpMethod.Get, "inbox?a=received&id=" + id + Device(deviceId) + (delete ? "&delete=true" : string.Empty), null));
            return StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Opens the push channel in the background; FaxStatusEvent and FaxReceiveEvent are raised
        /// as events arrive, FaxErrorEvent when the channel fails. With reconnect the channel is
        /// opened again after a failure until StopPushListener. certificateValidation replaces the
        /// system's check of the server certificate.
        /// </summary>
        public void StartPushListener(bool reconnect = false, RemoteCertificateValidationCallback certificateValidation = null)
        {
            lock (this)
            {
                if (_push != null)
                    return;
                _push = new PushListener(this, reconnect, certificateValidation);
                _push.Start();
            }
        }

        public void StopPushListener()
        {
            PushListener push;
            lock (this)
            {
                push = _push;
                _push = null;
            }
            if (push != null)
                push.Stop();
        }

        public void Dispose()
        {
            StopPushListener();
            _http.Dispose();
        }

        internal async Task<int> GetPushPortAsync()
        {
            var endpoint = Deserialize<PushEndpoint>(await RequestAsync(HttpMethod.Get, "push", null).ConfigureAwait(false));
            if (endpoint == null)
                throw new PushClientException("Push endpoint unavailable, HTTP status " + (int)StatusCode);
            return endpoint.Port;
        }

        internal void OnFaxStatus(FaxStatus status)
        {
            var handler = FaxStatusEvent;
            if (handler != null)
                handler(this, new FaxStatusEventArgs { Status = status });
        }

        internal void OnFaxReceive(FaxReceive receive)
        {
            var handler = FaxReceiveEvent;
            if (handler != null)
                handler(this, new FaxReceiveEventArgs { Receive = receive });
        }

        internal void OnFaxError(string message, Exception exception)
        {
            var handler = FaxErrorEvent;
            if (handler != null)
                handler(this, new FaxErrorEventArgs { Message = message, Exception = exception });
        }

        private async Task<string> RequestAsync(HttpMethod method, string path, HttpContent content)
        {
            string url = ServiceAddress.TrimEnd('/') + "/" + path;
            using (var cts = new CancellationTokenSource(Timeout > TimeSpan.Zero ? Timeout : System.Threading.Timeout.InfiniteTimeSpan))
            using (var request = new HttpRequestMessage(method, url))
            {
                request.Content = content;
                request.Headers.Authorization = _authorization;
                try
                {
                    using (var response = await _http.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        StatusCode = response.StatusCode;
                        Logger.LogDebug("{Method} {Url} => {Status}", method, url, (int)response.StatusCode);
                        if (response.StatusCode != HttpStatusCode.OK)
                            return null;
                        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    StatusCode = HttpStatusCode.ServiceUnavailable;
                    Logger.LogError("{Method} {Url} failed: {Error}", method, url, ex.Message);
                    return null;
                }
            }
        }

        private T Deserialize<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                Logger.LogError("invalid response: {Error}", ex.Message);
                return null;
            }
        }

        private static string Device(int? deviceId)
        {
            return deviceId.HasValue ? "&device=" + deviceId.Value : string.Empty;
        }

        private static T Wait<T>(Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private class UnreadFaxResult
        {
            public int UnreadFaxes { get; set; }
        }

        private class PushEndpoint
        {
            public int Port { get; set; }
        }
    }
}
