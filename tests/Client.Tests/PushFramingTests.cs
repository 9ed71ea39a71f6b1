/*
 * Each frame is a 4-byte length from BitConverter, in the machine's byte order, followed by UTF-8
 * JSON. The tests feed such frames to ReadServerMessageAsync and check that it rebuilds messages
 * from one-byte reads and throws on an unknown type.
 */
using Xunit;
using System.Text;
using GartaRix.Client.PushNotifications;
using GartaRix.Client.PushNotifications.Protocol.Server;

namespace Client.Tests;

public class PushFramingTests
{
    [Fact]
    public async Task ReadServerMessage_ReassemblesFramesDeliveredOneByteAtATime()
    {
        var stream = new TrickleStream(Frame("""{"type":"authenticateResponse","success":true}""")
            .Concat(Frame("""{"type":"data","dataType":"FaxStatus","data":{"FaxResult":3}}""")).ToArray());

        var login = Assert.IsType<AuthenticationResultMessage>(await stream.ReadServerMessageAsync(default));
        var data = Assert.IsType<DataMessage>(await stream.ReadServerMessageAsync(default));

        Assert.True(login.Success);
        Assert.Equal("FaxStatus", data.DataType);
        Assert.Equal(3, (int)data.Data["FaxResult"]);
    }

    [Fact]
    public async Task ReadServerMessage_UnknownType_Throws()
    {
        var stream = new MemoryStream(Frame("""{"type":"bogus"}"""));

        await Assert.ThrowsAsync<PushClientException>(() => stream.ReadServerMessageAsync(default));
    }

    private static byte[] Frame(string json)
    {
        var body = Encoding.UTF8.GetBytes(json);
        return BitConverter.GetBytes(body.Length).Concat(body).ToArray();
    }

    /// <summary>Returns at most one byte per read, as a slow network may.</summary>
    private sealed class TrickleStream(byte[] data) : MemoryStream(data)
    {
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));

        /// <summary>
        /// ReadAsync goes through Read so async reads are capped at one byte too; otherwise
        /// MemoryStream's own ReadAsync could hand back whole frames.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            Task.FromResult(Read(buffer, offset, count));
    }
}
