/*
 * Settings read by DapperRepository when it opens its own connections.
 */
namespace GartaRix.Data.Dapper
{
    public class DapperRepositoryOptions
    {
        public DataSource DefaultDataSource { get; set; }
    }
}
