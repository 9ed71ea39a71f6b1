namespace GartaRix.Domain.Services;

public static class ServicePropertiesExtensions
{
    private const string PUSH_TAG_KEY = "PushTag";

    /// <summary>
    /// Stored under the PushTag key; any earlier value is replaced.
    /// </summary>
    public static void SetPushTag(this ServiceProperties serviceProperties, string value)
    {
        // create parameters if it doesn't exist
        serviceProperties.Parameters ??= new Dictionary<string, object?>();

        // set/overwrite parameter
        serviceProperties.Parameters[PUSH_TAG_KEY] = value;
    }

    /// <summary>
    /// Returns null when there are no parameters, no PushTag entry, or a null entry; any other
    /// stored value is converted to text with ToString.
    /// </summary>
    public static string? GetPushTag(this ServiceProperties serviceProperties)
    {
        if (serviceProperties.Parameters is null)
        {
            return null;
        }

        // if the parameter doesn't exist, return null
        if (!serviceProperties.Parameters.TryGetValue(PUSH_TAG_KEY, out var pushTagObject) || pushTagObject is null)
        {
            return null;
        }

        // return the value          
        return pushTagObject.ToString();
    }
}
