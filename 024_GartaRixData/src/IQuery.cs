namespace GartaRix.Data;

/// <summary>
/// Marker for a query over entities of type T; the handlers cast it to the concrete query type.
/// </summary>
public interface IQuery<T>
{
}

/// <summary>
/// Marker for a query that changes data (insert, update, delete).
/// </summary>
public interface IDmlQuery<T> : IQuery<T>
{
}
