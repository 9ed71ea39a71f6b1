/*
 * Checks the SQL text that each engine's Dialect writes: a paged, ordered select from
 * NotesByAuthorQuery and its count form, insert and update statements, create-table statements
 * with a composite key, a decimal column and foreign keys, and the schema lookups. Expected
 * strings are compared literally, so any change of spacing, quoting or case in a dialect fails
 * here.
 */
using GartaRix.Data.SqlGeneration;
using Xunit;

namespace Data.Tests;

public class DialectTests
{
    /// <summary>
    /// One SelectQuery (where, mapped order, skip 20 take 10), its count form, and the insert and
    /// update statements, written by each engine's dialect.
    /// </summary>
    [Theory]
    [InlineData("SqlServer",
        "SELECT [Id], [Text], [Author] FROM [Notes] WITH (NOLOCK) WHERE Author = @Author ORDER BY [Author]  DESC OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY;",
        "SELECT COUNT(*) FROM [Notes] WITH (NOLOCK) WHERE Author = @Author;",
        "INSERT INTO [Notes] ([Text],[Author]) VALUES (@Text,@Author);SELECT SCOPE_IDENTITY() AS INSERTED_ID;",
        "UPDATE [Notes] SET [Text] = @Text,[Author] = @Author WHERE Id = @Id;")]
    [InlineData("Sqlite",
        "SELECT \"Id\", \"Text\", \"Author\" FROM \"Notes\" WHERE Author = @Author ORDER BY \"Author\" DESC LIMIT 10 OFFSET 20;",
        "SELECT count(*) FROM \"Notes\" WHERE Author = @Author;",
        "INSERT INTO \"Notes\" (\"Text\",\"Author\") VALUES (@Text,@Author);SELECT last_insert_rowid() AS INSERTED_ID;",
        "UPDATE \"Notes\" SET \"Text\" = @Text,\"Author\" = @Author WHERE Id = @Id;")]
    [InlineData("MySql",
        "SELECT `Id`, `Text`, `Author` FROM `Notes` WHERE Author = @Author ORDER BY `Author` DESC LIMIT 20,10;",
        "SELECT count(*) FROM `Notes` WHERE Author = @Author;",
        "INSERT INTO `Notes` (`Text`,`Author`) VALUES (@Text,@Author);SELECT LAST_INSERT_ID() AS INSERTED_ID;",
        "UPDATE `Notes` SET `Text` = @Text,`Author` = @Author WHERE Id = @Id;")]
    [InlineData("PostgreSql",
        "SELECT Id, Text, Author FROM Notes WHERE Author = @Author ORDER BY Author DESC LIMIT 10 OFFSET 20;",
        "SELECT count(*) FROM Notes WHERE Author = @Author;",
        "INSERT INTO Notes (Text,Author) VALUES (@Text,@Author);SELECT lastval() AS INSERTED_ID;",
        "UPDATE Notes SET Text = @Text,Author = @Author WHERE Id = @Id;")]
    public void Dialect_writes_select_count_insert_and_update(string engine, string select, string count, string insert, string update)
    {
        // Any engine name other than the first three gets PostgreSql.
        Dialect dialect = engine switch
        {
            "SqlServer" => SqlServerDialect.Instance,
            "Sqlite" => SqliteDialect.Default,
            "MySql" => MySqlDialect.Default,
            _ => PostgreSqlDialect.Default
        };

        // Skip 20 and Take 10 show where each engine puts paging: SQL Server writes OFFSET 20 ROWS
        // FETCH NEXT 10, Sqlite and PostgreSql write LIMIT 10 OFFSET 20, and MySql puts the offset
        // first as LIMIT 20,10.
        var query = new NotesByAuthorQuery { Author = "ann", Skip = 20, Take = 10, Dialect = dialect };
        Assert.Equal(select, query.CommandText);
        // On the same query object, the count form keeps FROM and WHERE but drops the column list,
        // ORDER BY and paging.
        query.IsCount = true;
        Assert.Equal(count, query.CommandText);
        // With true, each insert is followed by that engine's own way of reading back the new
        // identity, returned as INSERTED_ID.
        Assert.Equal(insert, dialect.GetInsertRecordStatement("Notes", new[] { "Text", "Author" }, true));
        // The where text appears exactly as passed, unquoted in every dialect, while table and
        // column names are quoted by the dialect, except in PostgreSql, where they stay bare.
        Assert.Equal(update, dialect.GetUpdateRecordStatement("Notes", new[] { "Text", "Author" }, "Id = @Id"));
    }

    /// <summary>
    /// Two key columns make one composite primary key; each engine rejects a second PRIMARY KEY.
    /// </summary>
    [Theory]
    [InlineData("SqlServer", "PRIMARY KEY ([RouteId], [Digits])")]
    [InlineData("MySql", "PRIMARY KEY(RouteId, Digits)")]
    [InlineData("PostgreSql", "PRIMARY KEY(RouteId, Digits)")]
    public void Create_table_with_two_key_columns_has_one_primary_key(string engine, string primaryKey)
    {
        Dialect dialect = engine switch
        {
            "SqlServer" => SqlServerDialect.Instance,
            "MySql" => MySqlDialect.Default,
            _ => PostgreSqlDialect.Default
        };

        var sql = dialect.GetCreateTableStatement<RouteDigit>();
        Assert.Contains(primaryKey, sql);
        // Counting the matches shows that the two key columns did not each get a PRIMARY KEY of
        // their own.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(sql, "PRIMARY KEY"));
    }

    /// <summary>
    /// With no database name the table and its columns are looked up in the current schema.
    /// </summary>
    [Theory]
    [InlineData("MySql", "table_schema = DATABASE() AND table_name = 'Notes'")]
    [InlineData("PostgreSql", "table_schema = current_schema() AND table_name = 'Notes'")]
    public void Table_exists_and_columns_look_in_the_current_schema(string engine, string filter)
    {
        Dialect dialect = engine == "MySql" ? MySqlDialect.Default : PostgreSqlDialect.Default;
        Assert.Contains(filter, dialect.GetTableExistsStatement("Notes"));
        Assert.Contains(filter, dialect.GetTableColumnsStatement("Notes"));
    }

    /// <summary>
    /// A decimal column keeps the fraction of the values stored in it.
    /// </summary>
    [Fact]
    public void Decimal_column_has_a_scale()
    {
        // One column with only its name and decimal type set; the other tuple fields are false or
        // null.
        var columns = new[] { ("Cost", typeof(decimal), false, false, (string)null, (int?)null, (bool?)null) };
        var foreignKeys = System.Array.Empty<(string, string, string)>();
        Assert.Contains("[Cost] decimal(38, 18)", SqlServerDialect.Instance.GetCreateTableStatement("Charges", columns, foreignKeys));
        Assert.Contains("Cost DECIMAL(38, 18)", MySqlDialect.Default.GetCreateTableStatement("Charges", columns, foreignKeys));
        // SQL Server and MySql get 18 digits after the point out of 38; PostgreSql gets numeric
        // with no precision, which keeps the scale each value is given.
        Assert.Contains("Cost numeric", PostgreSqlDialect.Default.GetCreateTableStatement("Charges", columns, foreignKeys));
    }

    [Fact]
    public void SqlServer_pages_by_parameters_in_legacy_mode_and_names_foreign_keys_per_table()
    {
        // Legacy mode pages with ROW_NUMBER in a subquery and takes skip and take as parameters;
        // with skip 20 and take 10, the BETWEEN keeps RowNum 21 through 30.
        Assert.Equal(
            "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY [Id]) AS RowNum, * FROM [Notes] WITH (NOLOCK) ) paged WHERE RowNum BETWEEN @skip + 1 AND @skip + @take;",
            SqlServerDialect.InstanceWithLegacyPagination.GetSelectStatement("Notes", null, "[Notes]", null, null, null, null, null, false, null, null, "Id", null, "skip", "take"));

        var columns = new[] { ("CategoryId", typeof(int), false, false, (string)null, (int?)null, (bool?)null) };
        var foreignKeys = new[] { ("Categories", "CategoryId", "Id") };
        // The constraint name carries the table name, so the same column used as a foreign key in
        // two tables gets two different names.
        Assert.Contains("CONSTRAINT [FK_Items_CategoryId]", SqlServerDialect.Instance.GetCreateTableStatement("Items", columns, foreignKeys));
        Assert.Contains("CONSTRAINT [FK_Notes_CategoryId]", SqlServerDialect.Instance.GetCreateTableStatement("Notes", columns, foreignKeys));
    }
}
