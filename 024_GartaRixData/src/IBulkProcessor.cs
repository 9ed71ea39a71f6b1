using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Data.Mapping;

namespace GartaRix.Data;

/// <summary>
/// Bulk insert contract for entities of type T.
/// </summary>
public interface IBulkProcessor<T>
{
    /// <summary>
    ///     Bulk inserts a collection of entities
    /// </summary>
    /// <param name="dataSource">The connection factory</param>
    /// <param name="entities">The objects to insert</param>
    /// <param name="transaction">Any transaction to force this within</param>
    /// <returns>A task from the async operation</returns>
    Task BulkInsertAsync(DataSource dataSource, IEnumerable<T> entities, IDbTransaction? transaction = null,
        CancellationToken cancellationToken = default);
    }
