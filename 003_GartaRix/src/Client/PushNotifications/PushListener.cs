/*
 * Runs the push channel on a background task. RunAsync loops over ListenAsync, which asks the REST
 * API for the port, opens TLS to the ServiceAddress host and logs in. It then reads messages,
 * handing each DataMessage to Dispatch, which raises the client's events. A failure is logged and
 * raised as FaxErrorEvent. With reconnect, the loop waits ten seconds and tries again until Stop
 * cancels it. _tcp is shared between the loop and Stop, so Stop can close a socket that is blocked
 * in a read.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Client.PushNotifications.Protocol.Client;
using GartaRix.Client.PushNotifications.Protocol.Server;
using Microsoft.Extensions.Logging;

namespace GartaRix.Client.PushNotifications
{
    /// <summary>
    /// Keeps the push channel of a GartaRixClient: TLS to the service host on the port the REST
    /// API names, a login message, then length-prefixed server messages until stopped.
    /// </summary>
    internal class PushListener
    {
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(10);

        private readonly GartaRixClient _client;
        private readonly bool _reconnect;
        private readonly RemoteCertificateValidationCallback _certificateValidation;
        /// <summary>
        /// Cancelled once by Stop and never reset, so a stopped listener cannot be restarted;
        /// GartaRixClient makes a new one instead.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// Set by ListenAsync for the current attempt and cleared after it; read by Stop from
        /// another thread.
        /// </summary>
        private TcpClient _tcp;
        private Task _task;

        public PushListener(GartaRixClient client, bool reconnect, RemoteCertificateValidationCallback certificateValidation)
        {
            _client = client;
            _reconnect = reconnect;
            _certificateValidation = certificateValidation;
        }

        public void Start()
        {
            // RunAsync runs on the thread pool, so Start returns at once; Stop waits on this task.
            _task = Task.Run(RunAsync);
        }

        public void Stop()
        {
            // Cancelling first means that when the closed socket makes the read throw, RunAsync
            // sees the token and leaves quietly.
            _cancel.Cancel();
            // Closing the socket ends a pending read on frameworks that ignore the token.
            var tcp = _tcp;
            if (tcp != null)
                tcp.Dispose();
            try
            {
                // Waits at most five seconds; if the loop has not ended by then, Stop returns and
                // the task finishes on its own.
                _task.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }

        private async Task RunAsync()
        {
            var token = _cancel.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await ListenAsync(token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failure caused by Stop (cancellation or the disposed socket) ends the loop
                    // without an error event.
                    if (token.IsCancellationRequested)
                        break;
                    _client.Logger.LogError("push channel: {Error}", ex.InnerException != null ? ex.Message + ": " + ex.InnerException.Message : ex.Message);
                    _client.OnFaxError(ex.Message, ex);
                }
                finally
                {
                    // Each attempt disposes its own socket, whether it ended by error or
                    // cancellation, so a reconnect starts with a new TcpClient.
                    var tcp = _tcp;
                    _tcp = null;
                    if (tcp != null)
                        tcp.Dispose();
                }

                // ListenAsync only returns normally after cancellation, so without reconnect any
                // single failure ends the listener for good.
                if (!_reconnect)
                    break;
                try
                {
                    // Cancellation during the pause is swallowed so that the while condition ends
                    // the loop.
                    await Task.Delay(ReconnectDelay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task ListenAsync(CancellationToken token)
        {
            // The port is asked for again on every attempt; when the REST call fails, this throws
            // PushClientException, which counts as a channel failure.
            int port = await _client.GetPushPortAsync().ConfigureAwait(false);
            // The same host is the TLS target name below; an address that is not absolute throws
            // here, which RunAsync handles like any other failure.
            string host = new Uri(_client.ServiceAddress).Host;

            _tcp = new TcpClient();
            await _tcp.ConnectAsync(host, port).ConfigureAwait(false);
            using (var ssl = new SslStream(_tcp.GetStream(), false, _certificateValidation))
            {
                // The certificate is checked against the host name by _certificateValidation when
                // given, otherwise by the system check.
                await ssl.AuthenticateAsClientAsync(host).ConfigureAwait(false);

                // A non-null ApiKey picks the key login; SetCredentials clears whichever
                // credential kind it does not set.
                if (_client.ApiKey != null)
                    await ssl.SendClientMessageAsync(new ApiKeyAuthenticateMessage(_client.ApiKey)).ConfigureAwait(false);
                else
                    await ssl.SendClientMessageAsync(new UserAuthenticateMessage(_client.User, _client.Password)).ConfigureAwait(false);

                // The first reply must be a successful AuthenticationResultMessage; any other
                // message type also fails the login.
                var login = await ssl.ReadServerMessageAsync(token).ConfigureAwait(false) as AuthenticationResultMessage;
                if (login == null || !login.Success)
                    throw new PushClientException("Push authentication failed" + (login != null && login.Message != null ? ": " + login.Message : string.Empty));
                _client.Logger.LogInformation("push channel connected to {Host}:{Port}", host, port);

                while (!token.IsCancellationRequested)
                {
                    // Messages that are not data are skipped; the loop ends only by cancellation
                    // or an exception from the read.
                    var data = await ssl.ReadServerMessageAsync(token).ConfigureAwait(false) as DataMessage;
                    if (data != null)
                        Dispatch(data);
                }
            }
        }

        private void Dispatch(DataMessage message)
        {
            try
            {
                // DataType is compared case-sensitively; a missing Data or a payload that cannot
                // convert lands in the catch and is only logged.
                if (message.DataType == "FaxStatus")
                    _client.OnFaxStatus(message.Data.ToObject<FaxStatus>());
                else if (message.DataType == "FaxReceive")
                    _client.OnFaxReceive(message.Data.ToObject<FaxReceive>());
                else
                    _client.Logger.LogDebug("push data ignored: {Type}", message.DataType);
            }
            catch (Exception ex)
            {
                // A failing event handler must not close the channel.
                _client.Logger.LogError("push event handler: {Error}", ex.Message);
            }
        }
    }
}
