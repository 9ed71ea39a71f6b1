namespace System.Data
{
    /// <summary>
    /// AddParameter where callers import System.Data; hands on to GartaRix.Data.Extensions.
    /// </summary>
    public static class IDbCommandExtensions
    {
        public static IDbCommand AddParameter(this IDbCommand command, string name, object value)
        {
            return GartaRix.Data.Extensions.IDbCommandExtensions.AddParameter(command, name, value);
        }
    }
}
