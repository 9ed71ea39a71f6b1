/*
 * Wraps a command text, command type and parameter object supplied at construction into a
 * CommandQuery, and returns each of them unchanged through the overridden properties.
 */
using System.Data;

namespace GartaRix.Data
{
    public class AdHocCommandQuery<T> : CommandQuery<T>
          where T : class, new()
    {
        private readonly string _commandText;
        private readonly CommandType _commandType;
        /// <summary>
        /// Passed through as is: the constructor checks none of its arguments, so a null stays
        /// null.
        /// </summary>
        private readonly object _commandParameters;

        /// <inheritdoc />
        public AdHocCommandQuery(string commandText, CommandType commandType, object commandParameters)
        {
            _commandText = commandText;
            _commandType = commandType;
            _commandParameters = commandParameters;
        }

        /// <inheritdoc />
        public override string CommandText => _commandText;

        /// <inheritdoc />
        public override CommandType CommandType => _commandType;

        /// <inheritdoc />
        public override object CommandParameters => _commandParameters;
    }
}
