/*
 * Base for queries described by command text and command type, which subclasses must supply.
 * Subclasses may also override dialect, data source, parameters and timeout, which otherwise
 * default to null.
 */
using System;
using System.Data;
using System.Collections.Generic;
using GartaRix.Data.SqlGeneration;

namespace GartaRix.Data
{
    public abstract class CommandQuery<T> : IQuery<T>, ICommandQuery
          where T : class, new()
    {
        /// <summary>
        /// Stays null until the first AddOutputParameter call, so OutputParameters is null for a
        /// query that registers none.
        /// </summary>
        private IDictionary<string, object> _outputParameters;

        /// <inheritdoc />
        public abstract string CommandText { get; }
        /// <inheritdoc />
        public abstract CommandType CommandType { get; }

        /// <inheritdoc />
        public virtual Dialect Dialect { get; set; }
        /// <inheritdoc />
        public virtual DataSource DataSource => null;
        /// <inheritdoc />
        public virtual object CommandParameters => null;
        /// <inheritdoc />
        public virtual Int32? CommandTimeout => null;

        /// <inheritdoc />
        public IDictionary<string, object> OutputParameters => _outputParameters;

        protected void AddOutputParameter<TType>(string parameterName)
        {
            if (_outputParameters == null)
                _outputParameters = new Dictionary<string, object>();
            // Dictionary.Add throws ArgumentException on a repeated name; the placeholder value is
            // default(TType), for example 0 for int.
            _outputParameters.Add(parameterName, default(TType));
        }
    }
}
