namespace GartaRix.Domain.CoverPages;

/// <summary>
/// The properties are init-only, so a deserializer can set them after calling
/// the parameterless constructor.
/// </summary>
public class CoverPage
{
    // parameterless constructor for deserialization
    public CoverPage()
    {
    }

    // constructor for internal use
    internal CoverPage(Guid id, int accountId, int deviceId, TimeZone timeZone,
        ReadOnlyMemory<byte> template)
    {
        Id = id;
        AccountId = accountId;
        DeviceId = deviceId;
        TimeZone = timeZone;
        Template = template;
    }

    public Guid Id { get; init; }
    public int AccountId { get; init; }
    public int DeviceId { get; init; }

    public TimeZone TimeZone { get; init; }
    public ReadOnlyMemory<byte> Template { get; init; }
}
