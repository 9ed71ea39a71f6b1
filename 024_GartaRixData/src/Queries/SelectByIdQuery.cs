/*
 * Narrows a select to one row by the entity's key column. The Where text names the key column as a
 * parameter, and CommandParameters supplies the id under that same name. The key column name and
 * the where text are each worked out once and then kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using GartaRix.Data.Mapping;

namespace GartaRix.Data.Queries
{
    public class SelectByIdQuery<T> : SelectQuery<T> where T : class, new()
    {
        /// <summary>
        /// Held as object so any key type can be passed; it goes into the parameters unchanged.
        /// </summary>
        private readonly object _idValue;
        private string _keyProperty;
        private string _where;

        public SelectByIdQuery(object idValue, params Expression<Func<T, object>>[] projections)
            : base(projections)
        {
            this._idValue = idValue;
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

        #region Private Methods

        private string GetWhereSentence()
        {
            // With a ColumnNamePrefix of "t." and a key column "Id", this gives "t.Id = @Id".
            return $"{ColumnNamePrefix}{KeyProperty} = @{KeyProperty}";
        }

        #endregion Private Methods

        #region Public Properties

        public override object CommandParameters
        {
            get
            {
                // A new dictionary is built on each read; its key matches the parameter in the
                // where text, without the @.
                return new Dictionary<string, object>
                {
                    { KeyProperty, _idValue }
                };
            }
        }

        #endregion Public Properties

        #region Private Properties

        private string KeyProperty
        {
            get
            {
                if (_keyProperty == null)
                {
                    _keyProperty = ClassDescriptor.GetKeyColumnName<T>();
                    // An entity without a key column fails here on first use of Where or
                    // CommandParameters, not when the query is constructed.
                    if (_keyProperty == null)
                    {
                        throw new Exception("The class must define a Key column");
                    }
                }
                return _keyProperty;
            }
        }

        #endregion Private Properties
    }
}
