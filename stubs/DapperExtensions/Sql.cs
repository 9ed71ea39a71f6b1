// Stand-in for DapperExtensions.Sql (the DapperExtensions package is not served): the three SQL
// dialects GartaRix.Data.Dapper names, each handing its statement text to the project's own
// dialect of the same engine (GartaRix.Data.SqlGeneration).
namespace DapperExtensions.Sql
{
    public interface ISqlDialect
    {
        /// <summary>
        /// The project's dialect that writes the statements.
        /// </summary>
        GartaRix.Data.SqlGeneration.Dialect Dialect { get; }
    }

    public class SqlServerDialect : ISqlDialect
    {
        public GartaRix.Data.SqlGeneration.Dialect Dialect => GartaRix.Data.SqlGeneration.SqlServerDialect.Instance;
    }

    public class SqliteDialect : ISqlDialect
    {
        public GartaRix.Data.SqlGeneration.Dialect Dialect => GartaRix.Data.SqlGeneration.SqliteDialect.Default;
    }

    public class MySqlDialect : ISqlDialect
    {
        public GartaRix.Data.SqlGeneration.Dialect Dialect => GartaRix.Data.SqlGeneration.MySqlDialect.Default;
    }
}
