using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace GartaRix.Data
{
    /// <summary>
    /// What the table adapters of the typed datasets share: a SQL Server connection (the
    /// GartaRixConnectionString setting until set otherwise) and commands whose values go in as
    /// parameters @p0, @p1, ... in order. A closed connection is opened for the command and closed
    /// again; an open one stays open.
    /// </summary>
    public abstract class SqlTableAdapter : Component
    {
        private SqlConnection _connection;

        public SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new SqlConnection(Properties.Settings.Default.GartaRixConnectionString);
                }
                return _connection;
            }
        }

        protected int Execute(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row; null for no row or a database NULL.
        /// </summary>
        protected object Scalar(string sql, params object[] values)
        {
            return Run(sql, values, command =>
            {
                object result = command.ExecuteScalar();
                return result == DBNull.Value ? null : result;
            });
        }

        protected T Fill<T>(T table, string sql, params object[] values) where T : DataTable
        {
            return Run(sql, values, command =>
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(table);
                }
                return table;
            });
        }

        private TResult Run<TResult>(string sql, object[] values, Func<SqlCommand, TResult> run)
        {
            using (SqlCommand command = new SqlCommand(sql, Connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                ConnectionState previousState = Connection.State;
                if (previousState != ConnectionState.Open)
                {
                    Connection.Open();
                }
                try
                {
                    return run(command);
                }
                finally
                {
                    if (previousState == ConnectionState.Closed)
                    {
                        Connection.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A typed table: its columns come with the rows that fill it, its rows are TRow.
    /// </summary>
    public class TypedTable<TRow> : DataTable where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> _newRow;

        public TypedTable(Func<DataRowBuilder, TRow> newRow)
        {
            _newRow = newRow;
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return _newRow(builder);
        }
    }
}
