/*
 * Selects rows of T whose key column is among a given array of ids, by supplying a WHERE clause of
 * the form "<prefix><key> IN @<key>" and a parameter dictionary that binds that same key name to
 * the array. The key column name is looked up once and reused by both the clause and the
 * parameters, so the placeholder and the dictionary entry always match.
 */
using GartaRix.Data.Mapping;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
namespace GartaRix.Data.Queries
{
    public class SelectInIdsQuery<T, TKey> : SelectQuery<T> where T : class, new()
    {
        private readonly object _ids;
        private string _keyProperty;
        private string _where;

        public SelectInIdsQuery(TKey[] ids, params Expression<Func<T, object>>[] projections) : base(projections)
        {
            _ids = ids;
        }

        protected override string Where
        {
            get
            {
                // Built on first read and then cached, since the clause depends only on the key
                // column name, which does not change for T.
                if (_where == null)
                {
                    _where = GetWhereSentence();
                }

                return _where;
            }
        }

        private string GetWhereSentence()
        {
            return $"{ColumnNamePrefix}{KeyProperty} IN @{KeyProperty}";
        }


        public override object CommandParameters
        {
            get
            {
                return new Dictionary<string, object> { { KeyProperty, _ids } };
            }
        }


        private string KeyProperty
        {
            get
            {
                if (_keyProperty == null)
                {
                    _keyProperty = ClassDescriptor.GetKeyColumnName<T>();
                    if (_keyProperty == null)
                    {
                        throw new Exception("The class must define a Key column");
                    }
                }
                return _keyProperty;
            }
        }
    }
}
