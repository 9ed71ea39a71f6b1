/*
 * Hashes one value through HashCode.Combine; results differ between process runs.
 */
namespace GartaRix.Data;

public static class HashHelper
{
    public static int Combine<T>(T value)
    {
        return HashCode.Combine(value);
    }
}
