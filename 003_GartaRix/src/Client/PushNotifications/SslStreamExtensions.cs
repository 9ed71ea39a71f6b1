/*
 * Moves push-protocol messages over a stream. SendClientMessageAsync writes a client message as
 * plain UTF-8 JSON. ReadServerMessageAsync reads a four-byte length prefix, then that many JSON
 * bytes, and maps the object to a typed server message by its "type" field. Both wrap any failure
 * in PushClientException, and ReadMessageBytesAsync supplies the exact-length reads.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Client.PushNotifications.Protocol;
using GartaRix.Client.PushNotifications.Protocol.Client;
using GartaRix.Client.PushNotifications.Protocol.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GartaRix.Client.PushNotifications
{
    internal static class SslStreamExtensions
    {
        public static async Task SendClientMessageAsync<TClientMessage>(this SslStream sslStream, TClientMessage message) where TClientMessage : ClientMessage
        {
            try
            {
                using (var jsonWriter = new StringWriter())
                {
                    // The whole message is built as a string in memory first, so a serialization
                    // error happens before anything is written to the stream.
                    Protocol.Serializers.Client.Serialize(jsonWriter, message);
                    var jsonBytes = Encoding.UTF8.GetBytes(jsonWriter.ToString());

                    await sslStream.WriteAsync(jsonBytes, 0, jsonBytes.Length);
                }
            }
            catch (Exception e)
            {
                throw new PushClientException("Error while sending a message to the server", e);
            }
        }

        public static async Task<ServerMessage> ReadServerMessageAsync(this Stream sslStream, CancellationToken cancellationToken)
        {
            try
            {
                // Reads until all four prefix bytes have arrived, however the stream splits them.
                var contentLengthBytes = await ReadMessageBytesAsync(sslStream, 4, cancellationToken);

                // BitConverter reads the prefix in the machine's byte order; on a little-endian
                // machine the bytes 10 0 0 0 give a length of 10.
                var contentLength = BitConverter.ToInt32(contentLengthBytes, 0);
                if (contentLength < 0)
                {
                    throw new PushClientException("Tcp communication exception, the JSON message length is invalid.");
                }

                var jsonBytes = await ReadMessageBytesAsync(sslStream, contentLength, cancellationToken);

                using (var textStream = new MemoryStream(jsonBytes))
                using (var streamReader = new StreamReader(textStream))
                using (var jsonReader = new JsonTextReader(streamReader))
                {
                    var jsonObject = Protocol.Serializers.Server.Deserialize<JObject>(jsonReader);
                    if (jsonObject == null)
                        return null;

                    var type = (MessageType)jsonObject["type"].Value<string>();

                    // Only authentication responses and data messages are recognised; any other
                    // type ends in the exception below.
                    if (type == MessageTypes.AuthenticateResponse)
                        return jsonObject.ToObject<AuthenticationResultMessage>();

                    if (type == MessageTypes.Data)
                        return jsonObject.ToObject<DataMessage>();

                    throw new PushClientException("Received invalid message type");
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the try, including this method's own
                // PushClientExceptions, are caught here and wrapped again.
                throw new PushClientException("Error while reading a message from the server", e);
            }
        }

        private static async Task<byte[]> ReadMessageBytesAsync(Stream stream, int length, CancellationToken cancellationToken)
        {
            using (var buffer = new MemoryStream())
            {
                // The chunk is capped at 81920 bytes; for a length of 100000 the loop reads up to
                // 81920 and then up to the remaining 18080, while a length of 0 skips the loop and
                // returns an empty array.
                var chunk = new byte[Math.Min(length, 81920)];
                while (buffer.Length < length)
                {
                    var count = (int)Math.Min(chunk.Length, length - buffer.Length);
                    var read = await stream.ReadAsync(chunk, 0, count, cancellationToken);
                    // A read of zero means the stream ended before the requested byte count
                    // arrived.
                    if (read <= 0)
                    {
                        throw new PushClientException("Tcp communication exception, the JSON message was not fully read.");
                    }

                    buffer.Write(chunk, 0, read);
                }

                return buffer.ToArray();
            }
        }
    }
}
