/*
 * Carries one required error message plus any number of extra messages, exposed as a single
 * sequence.
 */
using System.Collections.Generic;

namespace GartaRix.Commands
{
    public class ErrorCommandResult
    {
        private readonly string _error;
        private readonly string[] _errors;

        public ErrorCommandResult(string error, params string[] errors)
        {
            _error = error;
            _errors = errors;
        }

        /// <summary>
        /// Yields the first error and then the extras; with no extras only the first is produced,
        /// and a null first error is yielded as null.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get
            {
                yield return _error;
                foreach (var e in _errors)
                {
                    yield return e;
                }
            }
        }
    }
}
