/*
 * Runs the data layer end to end against a real SQLite file. Tables are created from mappings,
 * then rows are inserted, queried, counted, updated and deleted through repositories and the
 * connection factory resolved from the container. SqliteDatabase is a class fixture, so every test
 * in a class shares one provider and one database file, and tables made by one test may already
 * exist in another. The mapping provider is set globally, so fixtures must not run concurrently.
 * Dispose clears the SQLite connection pools before deleting the folder, so no pooled connection
 * still holds the file open.
 */
using GartaRix.Data;
using GartaRix.Data.Dapper;
using GartaRix.Data.Mapping;
using GartaRix.Data.Mapping.Attributes;
using GartaRix.Data.Queries;
using GartaRix.Data.Sqlite;
using GartaRix.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The mapping provider and Dapper's type maps are process-wide, set by each fixture: run the
// classes one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Data.Tests;

/// <summary>
/// The data layer wired as a caller wires it: mapping provider, JSON serializer, AddDataAccess,
/// the SQLite provider and AddDapper, over a SQLite file in a temporary folder.
/// </summary>
public class SqliteDatabase : IDisposable
{
    /// <summary>
    /// Each fixture gets a new temporary folder, so separate test classes never share a database
    /// file.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("data-tests").FullName;

    public SqliteDatabase() : this(_ => { }, typeof(Item).Assembly)
    {
    }

    /// <summary>For a fixture that maps more assemblies and registers services of its own.</summary>
    protected SqliteDatabase(Action<IServiceCollection> addServices, params System.Reflection.Assembly[] mappedAssemblies)
    {
        // Only the assemblies passed in are scanned for mapped types; the default constructor
        // passes the one that holds Item.
        ClassDescriptor.SetMappingProvider(new AttributeMappingProvider(mappedAssemblies));
        // AddDataAccess("Default") reads this connection string by name.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(_folder, "data.db")}"
            })
            .Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddSerialization().AddSystemTextJson();
        // DataSource.Default gives commands without an explicit source this connection, and the
        // tests rely on it when they pass (DataSource)null.
        services.AddDataAccess("Default")
            .AddSqlite()
            .AddDapper(options => options.DefaultDataSource = DataSource.Default, Dialects.Sqlite);
        // Runs after the default registrations, so a derived fixture can add or replace services
        // before the provider is built.
        addServices(services);
        Services = services.BuildServiceProvider();
    }

    public ServiceProvider Services { get; }

    public void Dispose()
    {
        Services.Dispose();
        // Pooled connections can keep data.db open, and the recursive delete below needs the file
        // released.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}

public class SqliteRepositoryTests : IClassFixture<SqliteDatabase>
{
    private readonly IServiceProvider _services;

    public SqliteRepositoryTests(SqliteDatabase database)
    {
        _services = database.Services;
    }

    [Fact]
    public async Task Repository_creates_inserts_selects_updates_and_deletes()
    {
        var factory = _services.GetRequiredService<IConnectionFactory>();
        // Categories is created first because Item's CategoryName is read from Categories.
        await factory.ExecuteCreateTableAsync<Category>((DataSource)null);
        await factory.ExecuteCreateTableAsync<Item>((DataSource)null);
        var categories = _services.GetRequiredService<IAsyncRepository<Category>>();
        var items = _services.GetRequiredService<IAsyncRepository<Item>>();

        var letters = await categories.InsertAsync(new Category { Name = "Letters" });
        // The generated key is written back onto the returned entity.
        Assert.True(letters.Id > 0);

        var reference = Guid.NewGuid();
        var inserted = new List<Item>();
        for (var i = 1; i <= 5; i++)
        {
            inserted.Add(await items.InsertAsync(new Item
            {
                Name = "item" + i,
                Quantity = i,
                Kind = i <= 3 ? ItemKind.Letter : ItemKind.Parcel,
                CreatedOn = new DateTime(2026, 1, i, 8, 30, 0),
                Ref = i == 1 ? reference : null,
                Enabled = i % 2 == 0,
                CategoryId = letters.Id,
                Tags = new Dictionary<string, string> { ["n"] = i.ToString() }
            }));
        }
        // Five distinct keys show that each insert got its own generated id.
        Assert.Equal(5, inserted.Select(x => x.Id).Distinct().Count());

        // Where, order and paging: letters by quantity descending are 3, 2, 1; skip 1, take 1.
        var page = (await items.QueryAsync(new ItemsByKindQuery { Kind = ItemKind.Letter, Skip = 1, Take = 1 })).ToList();
        // This single row exercises every mapping kind: the formula gives 2 * 2 = 4, the foreign
        // column comes from the category, the JSON tags round-trip, and an unset Guid stays null.
        var second = Assert.Single(page);
        Assert.Equal("item2", second.Name);
        Assert.Equal(2, second.Quantity);
        Assert.Equal(4, second.DoubleQty);
        Assert.Equal("Letters", second.CategoryName);
        Assert.Equal(new DateTime(2026, 1, 2, 8, 30, 0), second.CreatedOn);
        Assert.True(second.Enabled);
        Assert.Null(second.Ref);
        Assert.Equal("2", second.Tags["n"]);

        // Counts: the count form ignores paging.
        Assert.Equal(3, await items.CountAsync(new ItemsByKindCountQuery { Kind = ItemKind.Letter }));
        // The synchronous Count also accepts a select query and uses its count form.
        Assert.Equal(3, items.Count(new ItemsByKindQuery { Kind = ItemKind.Letter, Skip = 1, Take = 1 }));
        Assert.Equal(5, await items.CountAsync());
        Assert.Equal(5, items.Count());

        // Item 1 is the only row with a Ref, so this checks that a Guid round-trips and that Kind
        // reads back from its int.
        var first = await items.GetAsync<Item, object>(inserted[0].Id);
        Assert.Equal(reference, first.Ref);
        Assert.Equal(ItemKind.Letter, first.Kind);

        // Update through the repository and through a DML query.
        first.Quantity = 10;
        // UpdateAsync writes the whole entity, then the DML query changes only Name. The read-back
        // shows both changes kept, and DoubleQty follows the new Qty: 10 * 2 = 20.
        await items.UpdateAsync(first);
        await items.DmlOperationAsync(new ItemRenameQuery { Id = first.Id, Name = "renamed" });
        first = await items.QueryOneAsync(new SelectByIdQuery<Item>(first.Id));
        Assert.Equal(("renamed", 10, 20), (first.Name, first.Quantity, first.DoubleQty));

        // Delete by id and by entity.
        await items.DeleteAsync(inserted[1].Id);
        // inserted[1] is item2 and first is item1, which leaves items 3 to 5.
        await items.DeleteAsync(first);
        Assert.Equal(new[] { "item3", "item4", "item5" }, items.All().Select(x => x.Name).OrderBy(x => x));
    }

    [Fact]
    public async Task Create_table_adds_the_columns_a_newer_mapping_has()
    {
        var factory = _services.GetRequiredService<IConnectionFactory>();
        // NoteV1 maps the same Notes table without Author, so this creates the older shape with
        // one row in it.
        await factory.ExecuteCreateTableAsync<NoteV1>((DataSource)null);
        await factory.ExecuteInsertAsync(new NoteV1 { Text = "old" });

        // updateExistingTable adds Author to the existing table instead of leaving it unchanged,
        // and the old row keeps a null Author.
        await factory.ExecuteCreateTableAsync<Note>((DataSource)null, updateExistingTable: true);
        var notes = _services.GetRequiredService<IAsyncRepository<Note>>();
        notes.Insert(new Note { Text = "new", Author = "ann" });
        notes.Insert(new Note { Text = "newer", Author = "bob" });

        // The [OrderColumn] mapping orders by Author descending; the old row has no Author.
        Assert.Equal(new[] { "newer", "new", "old" }, (await notes.QueryAsync(new SelectAllQuery<Note>())).Select(x => x.Text));
        // The query has no paging; QueryOneAsync reads the single row that matches that author.
        Assert.Equal("new", (await notes.QueryOneAsync(new NotesByAuthorQuery { Author = "ann" })).Text);
    }

    [Fact]
    public async Task Create_table_keys_a_table_by_two_columns()
    {
        var factory = _services.GetRequiredService<IConnectionFactory>();
        await factory.ExecuteCreateTableAsync<RouteDigit>((DataSource)null);
        var digits = _services.GetRequiredService<IAsyncRepository<RouteDigit>>();
        await digits.InsertAsync(new RouteDigit { RouteId = 1, Digits = "10" });
        await digits.InsertAsync(new RouteDigit { RouteId = 1, Digits = "11" });

        Assert.Equal(2, await digits.CountAsync());
        // This is the same pair as the first insert. It is rejected even though RouteId and Digits
        // each repeat in other rows on their own.
        await Assert.ThrowsAnyAsync<Exception>(() => digits.InsertAsync(new RouteDigit { RouteId = 1, Digits = "10" }));
    }

    [Fact]
    public async Task Inserts_bind_a_null_column_as_null()
    {
        var factory = _services.GetRequiredService<IConnectionFactory>();
        await factory.ExecuteCreateTableAsync<Category>((DataSource)null);
        // A null Name must reach SQLite as NULL both through ExecuteInsertAsync and through the
        // bulk processor, whose second category leaves Name unset.
        await factory.ExecuteInsertAsync(new Category { Name = null });
        await _services.GetRequiredService<IBulkProcessor<Category>>().BulkInsertAsync(null, new[] { new Category { Name = "Bulk" }, new Category() });

        var names = (await _services.GetRequiredService<IAsyncRepository<Category>>().QueryAsync(new SelectAllQuery<Category>())).Select(x => x.Name);
        // Categories may already hold rows from other tests in this class, so the test checks for
        // null names and Bulk rather than a total count.
        Assert.Equal(2, names.Count(x => x == null));
        Assert.Contains("Bulk", names);
    }

    [Fact]
    public async Task A_failing_command_is_reported_with_its_text()
    {
        var notes = _services.GetRequiredService<IAsyncRepository<Item>>();
        // The table does not exist, and the resulting QueryException must carry the failing
        // command text in its message.
        var error = await Assert.ThrowsAsync<QueryException>(() => notes.QueryAsync(new AdHocCommandQuery<Item>("SELECT * FROM Missing", System.Data.CommandType.Text, null)));
        Assert.Contains("SELECT * FROM Missing", error.Message);
    }
}
