using GartaRix.Data.Mapping;

namespace GartaRix.Data.DmlQueries;

/// <summary>
/// Deletes the row whose key column holds the given id.
/// </summary>
public class DeleteByIdQuery<T, TKey> : DeleteQuery<T> where T : class, new()
{
    private readonly TKey _id;

    public DeleteByIdQuery(TKey id)
    {
        _id = id;
    }

    public override object CommandParameters =>
        new Dictionary<string, object> { { ClassDescriptor.GetKeyColumnName<T>(), _id } };
}
