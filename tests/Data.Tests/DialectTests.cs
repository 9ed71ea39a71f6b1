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
        // Any engine name not listed gets the PostgreSQL dialect.
        Dialect dialect = engine switch
        {
            "SqlServer" => SqlServerDialect.Instance,
            "Sqlite" => SqliteDialect.Default,
            "MySql" => MySqlDialect.Default,
            _ => PostgreSqlDialect.Default
        };

        // Skip 20, take 10 becomes OFFSET 20 / FETCH NEXT 10 on SQL Server and LIMIT 10 OFFSET 20
        // on SQLite and PostgreSQL. MySQL puts the offset first, as LIMIT 20,10.
        var query = new NotesByAuthorQuery { Author = "ann", Skip = 20, Take = 10, Dialect = dialect };
        Assert.Equal(select, query.CommandText);
        // The same query object with IsCount set drops the columns, the order and the paging but
        // keeps the WHERE.
        query.IsCount = true;
        Assert.Equal(count, query.CommandText);
        // Passing true appends each engine's own select of the new identity.
        Assert.Equal(insert, dialect.GetInsertRecordStatement("Notes", new[] { "Text", "Author" }, true));
        // The WHERE text is passed through verbatim.
        Assert.Equal(update, dialect.GetUpdateRecordStatement("Notes", new[] { "Text", "Author" }, "Id = @Id"));
    }
}
