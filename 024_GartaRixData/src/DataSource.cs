namespace GartaRix.Data;

/// <summary>
/// Names the connection string a connection is made from.
/// </summary>
public class DataSource
{
    public DataSource(string connectionStringName, bool enableProfiling)
    {
        ConnectionStringName = connectionStringName;
        EnableProfiling = enableProfiling;
    }

    public string ConnectionStringName { get; }

    public bool EnableProfiling { get; }

    /// <summary>
    /// Until set, a data source without a name, so the provider's default name is used.
    /// </summary>
    public static DataSource Default { get; private set; } = new DataSource(null, false);

    public static void SetDefaultDataSource(DataSource dataSource)
    {
        Default = dataSource;
    }
}

public interface IDataSourceConnectionStringProvider
{
    string GetConnectionStringFor(DataSource dataSource);
}
