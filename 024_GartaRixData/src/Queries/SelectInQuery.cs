/*
 * Selects rows of T whose mapped column for a chosen property holds one of the given values. The
 * constructor resolves the selector expression to a property and then to its column name, and both
 * the WHERE clause and the parameter dictionary use that name. For a column "Status", the clause
 * ends "Status IN @Status" and the dictionary binds "Status" to the values array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

namespace GartaRix.Data.Queries
{
    using GartaRix.Reflection;
    using GartaRix.Data;
    using GartaRix.Data.Mapping;

    public class SelectInQuery<T, TValue> : SelectQuery<T> where T : class, new()
    {
        private readonly TValue[] _values;


        private readonly string _columnName;

        private string _where;

        public SelectInQuery(Expression<Func<T, TValue>> propertySelector, TValue[] values, params Expression<Func<T, object>>[] projections)
            : base(projections)
        {
            PropertyInfo property = MemberInfoUtils.GetMemberInfo(propertySelector) as PropertyInfo;
            _columnName = ClassDescriptor.GetColumnName(property);
            // A null array is rejected here, before any clause or parameters are built.
            _values = values ?? throw new ArgumentNullException("values");
        }

        protected override string Where
        {
            get
            {
                if (_where == null)
                {
                    _where = GetWhereSentence();
                }

                return _where;
            }
        }

        private string GetWhereSentence()
        {
            return $"{ColumnNamePrefix}{_columnName} IN @{_columnName}";
        }

        public override object CommandParameters
        {
            get
            {
                return new Dictionary<string, object> { { _columnName, _values } };
            }
        }

    }
}
