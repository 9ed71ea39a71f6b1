// 023: UDP broadcaster on 127.0.0.1, IP utilities, text and hash utilities (FaxImaging needs
// Windows' GDI+ and is not tested). 025: phone number parsing and normalisation.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GartaRix.Common;
using GartaRix.Telephony;
using Xunit;

namespace Core.Tests;

public class CommonTests
{
    [Fact]
    public void Udp_broadcaster_sends_and_listens_on_loopback()
    {
        int port;
        // Binding to port 0 and reading back the port finds a free one. Disposing the probe
        // releases it again for the broadcaster.
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        var received = new BlockingCollection<string>();
        // Each datagram's bytes are queued as text for the test thread to read.
        using var broadcaster = new UdpBroadcaster(IPAddress.Loopback, port) { ReceiveEvent = e => received.Add(Encoding.UTF8.GetString(e.Data)) };
        Assert.True(broadcaster.StartListener());
        // A second start returns false while the listener is already running.
        Assert.False(broadcaster.StartListener());
        string message = null;
        for (var i = 0; i < 50 && message is null; i++) // the listener binds on its own thread
        {
            // Sends are repeated every 100 ms, up to 50 times, because a datagram sent before the
            // listener has bound is lost.
            Assert.True(broadcaster.Send(Encoding.UTF8.GetBytes("{\"type\":1}")));
            received.TryTake(out message, 100);
        }
        Assert.Equal("{\"type\":1}", message);
        broadcaster.StopListener();
        // After StopListener, IsRunning reports false.
        Assert.False(broadcaster.IsRunning);
    }

    [Fact]
    public void Udp_listener_outlives_a_failing_handler()
    {
        int port;
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        var received = new BlockingCollection<string>();
        // Every datagram's handler throws after queuing its text.
        using var broadcaster = new UdpBroadcaster(IPAddress.Loopback, port) { ReceiveEvent = e => { received.Add(Encoding.UTF8.GetString(e.Data)); throw new InvalidOperationException("handler failed"); } };
        broadcaster.StartListener();
        string message = null;
        for (var i = 0; i < 50 && message != "second"; i++) // the second datagram is sent once the first one's handler has thrown
        {
            // "first" is sent until it is received; from then on message is non-null, so "second"
            // is sent. Receiving it shows the listener survived the handler's exception.
            broadcaster.Send(Encoding.UTF8.GetBytes(message is null ? "first" : "second"));
            received.TryTake(out message, 100);
        }
        Assert.Equal("second", message);
        // The handler's exceptions leave the listener running.
        Assert.True(broadcaster.IsRunning);
    }

    [Theory]
    [InlineData("192.168.1.12", "192.168.1.0/24", true)]
    [InlineData("192.168.2.12", "192.168.1.0/24", false)]
    [InlineData("10.9.8.7", "10.0.0.0/8", true)]
    [InlineData("10.0.0.5", "10.0.0.5", true)]
    [InlineData("10.0.0.6", "10.0.0.5", false)]
    [InlineData("10.0.0.6", "0.0.0.0/0", true)] // allow every address
    [InlineData("not-an-ip", "10.0.0.0/8", false)]
    [InlineData("10.0.0.6", "any", false)]
    public void IP_allow_list(string address, string allowed, bool valid) => Assert.Equal(valid, IPAddressUtils.IsValidAddress(address, allowed));

    [Theory]
    [InlineData("192.168.1.12/24", "192.168.1.255")]
    [InlineData("192.168.1.12/16", "192.168.255.255")]
    [InlineData("10.1.2.3/32", "10.1.2.3")]
    [InlineData("10.1.2.3/0", "255.255.255.255")]
    [InlineData("10.1.2.3", "10.1.2.3")]
    public void Broadcast_address_from_cidr(string cidr, string broadcast)
    {
        Assert.Equal(broadcast, IPAddressUtils.ParseBroadcastAddress(cidr).ToString());
        Assert.Equal(broadcast, UdpBroadcaster.ParseBroadcastAddress(cidr).ToString());
    }

    [Fact]
    public void Text_and_hash_utilities()
    {
        // The tab, NUL, CR and LF are removed, leaving "Fax +1 555".
        Assert.Equal("Fax +1 555", Utils.FilterRemoteId("Fax\t +1\0 555\r\n"));
        // FilterAscii keeps printable ASCII only. ü, ß, the tab and the DEL character are dropped,
        // so "Grüße" becomes "Gre" while the space, "1" and "~" stay. Null gives an empty string.
        Assert.Equal("Gre 1~", Utils.FilterAscii("Grüße\t 1~\u007f"));
        Assert.Equal("", Utils.FilterAscii(null));
        // ComputeHash returns its digest as 32 lower-case hex digits, while ComputePasswordHash
        // returns raw bytes that are turned into hex here.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.ComputeHash("abc"));
        Assert.Equal("13EE4B2251F435B60F126B3C540E80F6F46C87AA0E0B568D5D4A9A99D2B61FE6", Convert.ToHexString(Utils.ComputePasswordHash("abc"))); // UTF-16 text
        // IsPDF looks for the "%PDF" leader; three bytes are too short to match.
        Assert.True(Utils.IsPDF(Encoding.ASCII.GetBytes("%PDF-1.7")));
        Assert.False(Utils.IsPDF(Encoding.ASCII.GetBytes("%PD")));
    }

    /// <summary>
    /// Normalize gives the dialable form for the parser's country and GetCanonicalNumber the "+"
    /// form. From country 1, a UK number is dialled with 011 before 44. From country 44, the same
    /// number keeps its national 0, and "00 1 310 555 1212" becomes 0013105551212, canonical
    /// +13105551212. Empty input gives empty output from both.
    /// </summary>
    [Theory]
    [InlineData(1, "(310) 555-1212", "3105551212", "+13105551212")]
    [InlineData(1, "+1 310-555-1212", "3105551212", "+13105551212")]
    [InlineData(1, "+310 555 1212", "3105551212", "+13105551212")]       // '+' without the 1 before a US area code
    [InlineData(1, "+44 20 7946 0000", "011442079460000", "+442079460000")]
    [InlineData(1, "011 44 20 7946 0000", "011442079460000", "+442079460000")]
    [InlineData(44, "020 7946 0000", "02079460000", "+442079460000")]
    [InlineData(44, "00 1 310 555 1212", "0013105551212", "+13105551212")]
    [InlineData(999, "1-310-555-1212", "3105551212", "+13105551212")]     // unknown country: US rules
    [InlineData(1, "", "", "")]
    public void Phone_numbers(int country, string number, string normalized, string canonical)
    {
        var parser = new PhoneNumberParser(country);
        Assert.Equal(normalized, parser.Normalize(number));
        Assert.Equal(canonical, parser.GetCanonicalNumber(number));
    }

    [Fact]
    public void Phone_number_forced_to_E164() => Assert.Equal("+13105551212", new PhoneNumberParser(1).GetCanonicalNumber("(310) 555-1212", forceE164: true));

    /// <summary>
    /// The digits after "+" decide the code length: +77… gives 77 while +749… gives 7, and +88213…
    /// gives five digits. A number without "+" takes the parser's own country, and an unknown
    /// leader gives -1.
    /// </summary>
    [Theory]
    [InlineData("+8821312345", 88213)]
    [InlineData("+77123456789", 77)]
    [InlineData("+74951234567", 7)]
    [InlineData("5551212", 44)]  // no leader: the parser's own country
    [InlineData("+999999999", -1)]
    public void Country_code_from_number(string number, int code) => Assert.Equal(code, new PhoneNumberParser(44).GetCountryCode(number));
}
