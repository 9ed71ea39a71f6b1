namespace GartaRix.Domain.CoverPages;

/// <summary>
/// The properties are get-only, so the parameterless constructor leaves them at their defaults
/// unless the deserializer can write to get-only properties.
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

    public Guid Id { get; }
    public int AccountId { get; }
    public int DeviceId { get; }

    public TimeZone TimeZone { get; }
    public ReadOnlyMemory<byte> Template { get; }
}
