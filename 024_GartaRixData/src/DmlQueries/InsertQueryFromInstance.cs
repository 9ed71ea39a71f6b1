/*
 * Insert query whose parameters are the column values read from one instance; insertKey is passed
 * to the descriptor to decide whether the key column is included.
 */
using System.Collections.Generic;
using GartaRix.Data.Mapping;

namespace GartaRix.Data.DmlQueries;

public class InsertQueryFromInstance<T> : InsertQuery<T> where T : class, new()
{
    private readonly T _instance;
    private readonly bool _insertKey;
    private IDictionary<string, object?> _commandParameters;

    public InsertQueryFromInstance(T instance, bool insertKey = false)
    {
        _instance = instance;
        _insertKey = insertKey;
    }
    /// <summary>
    /// Computed on first read and then reused, so later changes to the instance are not picked up.
    /// </summary>
    public override object CommandParameters =>
        _commandParameters ??= ClassDescriptor.GetColumnsWithValues(_instance, _insertKey);
}
