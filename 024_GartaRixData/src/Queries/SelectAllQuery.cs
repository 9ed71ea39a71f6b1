/*
 * A select query with no filter of its own, passing any projections straight to the base query.
 */
using System;
using System.Linq.Expressions;

namespace GartaRix.Data.Queries
{
    public class SelectAllQuery<T> : SelectQuery<T> where T : class, new()
    {
        public SelectAllQuery(params Expression<Func<T, object>>[] projections)
            : base(projections)
        {
        }
    }
}
