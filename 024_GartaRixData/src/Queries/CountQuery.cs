/*
 * Declares a select query flagged as a count with null projections, plus one shared instance per
 * entity type.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;

namespace GartaRix.Data.Queries
{
    public class CountQuery<T> : SelectQuery<T> where T : class, new()
    {
        public CountQuery() : base(null)
        {
            this.IsCount = true;
        }

        public readonly static CountQuery<T> Default = new CountQuery<T>();
    }
}
