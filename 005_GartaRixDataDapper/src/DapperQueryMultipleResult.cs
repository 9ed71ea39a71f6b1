/*
 * Adapts Dapper's GridReader to IQueryMultipleResult, so a caller can read the result sets of one
 * command in order and then dispose the reader.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GartaRix.Data.Dapper
{
	public class DapperQueryMultipleResult : IQueryMultipleResult, IDisposable
	{
		private readonly SqlMapper.GridReader _gridReader;

		public DapperQueryMultipleResult(SqlMapper.GridReader gridReader)
		{
			_gridReader = gridReader ?? throw new ArgumentNullException(nameof(gridReader));
		}

		/// <summary>
		/// Becomes true once every result set has been read.
		/// </summary>
		public bool Ended => _gridReader.IsConsumed;

		public void Dispose() => _gridReader.Dispose();

		public Task<IEnumerable<T>> NextAsync<T>() => _gridReader.ReadAsync<T>();
	}
}
