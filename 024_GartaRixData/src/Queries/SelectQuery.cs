using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using GartaRix.Data.Mapping;
using GartaRix.Data.SqlGeneration;
using GartaRix.Reflection;

namespace GartaRix.Data.Queries
{
    /// <summary>
    /// Selects entities of type T. The statement is built through the dialect set on the query:
    /// the mapped columns (or the projected ones), joins for foreign columns, formula columns,
    /// Where, OrderBy, the count form and paging by Skip and Take.
    /// </summary>
    public class SelectQuery<T> : CommandQuery<T> where T : class, new()
    {
        private readonly Expression<Func<T, object>>[] _projections;

        public SelectQuery(params Expression<Func<T, object>>[] projections)
            : this((IEnumerable<Expression<Func<T, object>>>)projections)
        {
        }

        public SelectQuery(IEnumerable<Expression<Func<T, object>>> projections)
        {
            _projections = projections?.ToArray() ?? Array.Empty<Expression<Func<T, object>>>();
        }

        /// <summary>
        /// Asks for the row count instead of the rows.
        /// </summary>
        public bool IsCount { get; set; }

        /// <summary>
        /// Rows to skip (zero-based); null skips none.
        /// </summary>
        public int? Skip { get; set; }

        /// <summary>
        /// Rows to take; null takes all.
        /// </summary>
        public int? Take { get; set; }

        /// <summary>
        /// The condition, without the WHERE keyword; null selects all rows.
        /// </summary>
        protected virtual string Where => null;

        /// <summary>
        /// ORDER BY terms; by default the [OrderColumn] properties in their order.
        /// </summary>
        protected virtual string[] OrderBy =>
            ClassDescriptor.GetColumns<T>()
                .Where(c => ClassDescriptor.Order(c.Key).HasValue)
                .OrderBy(c => ClassDescriptor.Order(c.Key))
                .Select(c => Dialect.GetOrderByColumn(ColumnReference(c.Key, c.Value),
                    ClassDescriptor.OrderDirection(c.Key) == OrderColumnDirection.Descending))
                .ToArray();

        /// <summary>
        /// "table." when the statement joins other tables, so that own columns are not ambiguous;
        /// empty otherwise.
        /// </summary>
        protected string ColumnNamePrefix => ForeignProperties.Any() ? Dialect.GetTableName<T>() + "." : string.Empty;

        public override CommandType CommandType => CommandType.Text;

        public override string CommandText =>
            Dialect.GetSelectStatement<T>(
                IsCount ? null : SelectColumns(),
                Dialect.GetTableName<T>(),
                Joins(),
                Where,
                null,
                null,
                OrderBy,
                IsCount,
                Skip,
                Take);

        private IEnumerable<PropertyInfo> ForeignProperties => ClassDescriptor.GetForeignProperties<T>();

        private string ColumnReference(PropertyInfo property, string column)
        {
            // Formula and foreign columns come from the mapping already written out in full.
            if (ClassDescriptor.IsFormulaColumn(property) || ClassDescriptor.IsForeignColumn(property))
            {
                return column;
            }

            return ColumnNamePrefix + Dialect.Sanitize(column);
        }

        private IEnumerable<string> SelectColumns()
        {
            var columns = ClassDescriptor.GetColumns<T>().AsEnumerable();
            if (_projections.Length > 0)
            {
                var projected = new HashSet<string>(_projections.Select(p => MemberInfoUtils.GetMemberInfo(p).Name));
                columns = columns.Where(c => projected.Contains(c.Key.Name));
            }

            // Each column is read under its mapped column name, which the type map matches.
            return columns
                .Select(c => Dialect.GetSelectColumn(ColumnReference(c.Key, c.Value), ClassDescriptor.GetColumnName(c.Key), true))
                .ToArray();
        }

        private IEnumerable<string> Joins()
        {
            return ForeignProperties
                .Select(ClassDescriptor.GetForeignColumn)
                .Select(f => Dialect.GetJoinStatement(ClassDescriptor.GetTableName<T>(), f.ThisKey, f.OtherTable, f.OtherKey, Dialect.GetJoinText(f.Join), null, f.Alias))
                .Distinct()
                .ToArray();
        }
    }
}
