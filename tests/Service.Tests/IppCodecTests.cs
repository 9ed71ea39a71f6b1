using System.Text;
using GartaRix.Integration.Service.Extensions;
using SharpIpp.Model;
using SharpIpp.Protocol;
using Xunit;

namespace Service.Tests;

/// <summary>
/// The IPP codec (stubs/SharpIpp) as IppHandler uses it: a request as a client encodes it
/// (RFC 8010), and the response bytes it writes.
/// </summary>
public class IppCodecTests
{
    private static void Attr(MemoryStream s, byte tag, string name, byte[] value)
    {
        s.WriteByte(tag);
        var n = Encoding.UTF8.GetBytes(name);
        s.WriteByte((byte)(n.Length >> 8)); s.WriteByte((byte)n.Length); s.Write(n);
        s.WriteByte((byte)(value.Length >> 8)); s.WriteByte((byte)value.Length); s.Write(value);
    }

    private static byte[] Text(string v) => Encoding.UTF8.GetBytes(v);

    [Fact]
    public void ReadsPrintJobRequest()
    {
        var s = new MemoryStream();
        s.Write([0x02, 0x00, 0x00, 0x02, 0, 0, 0, 7]); // IPP/2.0, Print-Job, request-id 7
        s.WriteByte(0x01);
        Attr(s, 0x47, "attributes-charset", Text("utf-8"));
        Attr(s, 0x48, "attributes-natural-language", Text("en"));
        Attr(s, 0x45, "printer-uri", Text("ipp://127.0.0.1:8631/ipp/faxout"));
        Attr(s, 0x42, "requesting-user-name", Text("ann"));
        Attr(s, 0x44, "requested-attributes", Text("job-id"));
        Attr(s, 0x44, "", Text("job-state")); // additional value
        Attr(s, 0x21, "job-id", [0, 0, 0, 42]);
        Attr(s, 0x36, "job-name", [0, 2, (byte)'e', (byte)'n', 0, 3, (byte)'j', (byte)'o', (byte)'b']);
        s.WriteByte(0x02);
        Attr(s, 0x41, "phone", Text("tel:5551234"));
        s.WriteByte(0x03);
        s.Write(Text("%PDF-1.4 body"));
        s.Position = 0;

        var request = new IppProtocol().ReadIppRequest(s);

        Assert.Equal(0x0200, request.Version);
        Assert.Equal(IppOperation.PrintJob, request.IppOperation);
        Assert.Equal(7, request.RequestId);
        Assert.Equal("ann", request.GetOperationAttributeValue("requesting-user-name"));
        Assert.Equal(42, request.GetOperationAttributeValue("job-id"));
        Assert.Equal("job", request.GetOperationAttributeValue("job-name"));
        Assert.Equal(new object[] { "job-id", "job-state" },
            request.OperationAttributes.Where(a => a.Name == "requested-attributes").Select(a => a.Value));
        Assert.Equal("tel:5551234", request.GetJobAttributeValue("phone"));
        Assert.Equal("%PDF-1.4 body", Encoding.UTF8.GetString(((MemoryStream)request.Document).ToArray()));
    }

    [Fact]
    public void WritesResponseWithAdditionalValuesAndCollections()
    {
        var response = new IppResponseMessage { Version = 257, StatusCode = IppStatusCode.ClientErrorNotFound, RequestId = 9 };
        var section = new IppSection { Tag = SectionTag.PrinterAttributes };
        section.Attributes.Add(new IppAttribute(Tag.Enum, "ops", 2));
        section.Attributes.Add(new IppAttribute(Tag.Enum, "ops", 11));
        section.Attributes.Add(new IppAttribute(Tag.BegCollection, "col", string.Empty));
        section.Attributes.Add(new IppAttribute(Tag.EndCollection, "col", string.Empty));
        section.Attributes.Add(new IppAttribute(Tag.RangeOfInteger, "r", new SharpIpp.Model.Range(1, 2)));
        section.Attributes.Add(new IppAttribute(Tag.Boolean, "b", true));
        section.Attributes.Add(new IppAttribute(Tag.NoValue, "n", 5));
        response.Sections.Add(section);
        var output = new MemoryStream();

        new IppProtocol().Write(response, output);

        var expected = new MemoryStream();
        expected.Write([0x01, 0x01, 0x04, 0x06, 0, 0, 0, 9, 0x04]);
        Attr(expected, 0x23, "ops", [0, 0, 0, 2]);
        Attr(expected, 0x23, "", [0, 0, 0, 11]);
        Attr(expected, 0x34, "col", []);
        Attr(expected, 0x37, "", []);
        Attr(expected, 0x33, "r", [0, 0, 0, 1, 0, 0, 0, 2]);
        Attr(expected, 0x22, "b", [1]);
        Attr(expected, 0x13, "n", []);
        expected.WriteByte(0x03);
        Assert.Equal(expected.ToArray(), output.ToArray());
    }
}
