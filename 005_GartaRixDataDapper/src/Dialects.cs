using DapperExtensions.Sql;

namespace GartaRix.Data.Dapper
{
    /// <summary>
    /// Shared dialect instances for callers to pass as the sqlDialect argument of AddDapper.
    /// </summary>
    public static class Dialects
    {
        public static readonly ISqlDialect SqlServer = new SqlServerDialect();
        public static readonly ISqlDialect Sqlite = new SqliteDialect();
        public static readonly ISqlDialect MySql = new MySqlDialect();
    }
}
