/*
 * DomainDatabase builds a SQLite database through its SqliteDatabase base, registers the time-zone
 * and e-mail services with a recording SMTP factory, and creates and seeds the tables from Schema.
 * DomainTests shares that fixture across its tests and checks results against the seed rows. The
 * cover-page test builds its own container whose IConnectionFactory is CoverPageProcedureReplies:
 * that class answers only the stored-procedure batch with hand-built result sets and passes every
 * other command to the fixture's SQLite factory.
 */
using System.Data;
using System.Text;
using GartaRix.Caching;
using GartaRix.Data;
using GartaRix.Data.SqlGeneration;
using GartaRix.Domain.CoverPages;
using GartaRix.Domain.Mail;
using GartaRix.Domain.TimeZones;
using GartaRix.Net.Mail;
using GartaRix.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Data.Tests;

/// <summary>
/// 009's services wired as a caller wires them (AddDataAccess, the SQLite provider, AddDapper,
/// AddTimeZoneServices, AddGartaRixEmail) over a SQLite file holding the tables their SQL reads.
/// </summary>
public sealed class DomainDatabase : SqliteDatabase
{
    /// <summary>
    /// Seed rows the tests depend on: account 10 has zone 2 (Eastern), account 11 has none, device
    /// 20 has zone 3 (Tokyo, Include 0, no DST abbreviation); of the two EFaxSettings rows only the
    /// second has CurrentSettings 1, and its values are the ones the e-mail test expects.
    /// </summary>
    private const string Schema = @"
        CREATE TABLE TimeZones (TimeZoneId INTEGER PRIMARY KEY, IanaId TEXT, MicrosoftId TEXT, Name TEXT, UtcOffset INTEGER,
            CountryCode TEXT, Include INTEGER, Abbreviation TEXT, AbbreviationDst TEXT);
        CREATE TABLE EfaxAccounts (AccountId INTEGER PRIMARY KEY, TimeZoneID INTEGER);
        CREATE TABLE EfaxDevices (DeviceId INTEGER PRIMARY KEY, TimeZoneID INTEGER);
        CREATE TABLE EfaxCoverPage (Id BLOB PRIMARY KEY, Template BLOB);
        CREATE TABLE EFaxSettings (MailServerAddress TEXT, MailServerPort INTEGER, MailServerUsername TEXT, MailServerPassword TEXT,
            UseSSL INTEGER, ManagementEmailAddress TEXT, ManagementAlertFromName TEXT, CurrentSettings INTEGER);
        INSERT INTO TimeZones VALUES (1, 'Etc/GMT', 'UTC', 'UTC', 0, NULL, 1, 'UTC', NULL),
            (2, 'America/New_York', 'Eastern Standard Time', 'Eastern', -5, 'US', 1, 'EST', 'EDT'),
            (3, 'Asia/Tokyo', 'Tokyo Standard Time', 'Tokyo', 9, 'JP', 0, 'JST', NULL);
        INSERT INTO EfaxAccounts VALUES (10, 2), (11, NULL);
        INSERT INTO EfaxDevices VALUES (20, 3);
        INSERT INTO EFaxSettings VALUES ('old.example.test', 25, 'old', 'old', 0, 'old@example.test', 'Old', 0),
            ('127.0.0.1', 2525, 'fax', 'secret', 1, 'alerts@example.test', 'Fax Alerts', 1);";

    // MailSettings is mapped from 009's assembly; the test assembly's entities stay mapped too.
    public DomainDatabase()
        : base(services =>
        {
            // Registered as an instance, so Mail resolves this same object and can cast it back to
            // read what was sent.
            services.AddSingleton<ISmtpClientFactory>(new RecordingSmtpClientFactory());
            services.AddTimeZoneServices().AddGartaRixEmail();
        }, typeof(MailSettings).Assembly, typeof(Item).Assembly)
    {
        // The schema runs on a connection from the registered factory, so the tables land in the
        // same database the services query.
        using var cn = Services.GetRequiredService<IConnectionFactory>().GetConnection();
        cn.ExecuteNonQuery(Schema);
    }

    public RecordingSmtpClientFactory Mail => (RecordingSmtpClientFactory)Services.GetRequiredService<ISmtpClientFactory>();
}

public class DomainTests : IClassFixture<DomainDatabase>
{
    private readonly DomainDatabase _db;

    public DomainTests(DomainDatabase db)
    {
        _db = db;
    }

    [Fact]
    public async Task Time_zone_service_reads_the_account_and_device_zones_and_lists_all()
    {
        var timeZones = _db.Services.GetRequiredService<ITimeZoneService>();

        var eastern = await timeZones.GetTimeZoneByAccountIdAsync(10);
        // The tuple compares every mapped column of row 2, with Include 1 read back as true.
        Assert.Equal((2, "America/New_York", "Eastern Standard Time", "Eastern", -5, "US", true, "EST", "EDT"),
            (eastern.Id, eastern.IanaId, eastern.MicrosoftId, eastern.Name, eastern.UtcOffset, eastern.CountryCode, eastern.Include, eastern.Abbreviation, eastern.AbbreviationDst));

        var tokyo = await timeZones.GetTimeZoneByDeviceIdAsync(20);
        // Include 0 becomes false and a NULL AbbreviationDst becomes null.
        Assert.Equal(("Tokyo", 9, false, null), (tokyo.Name, tokyo.UtcOffset, tokyo.Include, tokyo.AbbreviationDst));

        var all = new List<string>();
        await foreach (var zone in timeZones.GetAllTimeZonesAsync())
        {
            all.Add(zone.Name);
        }
        // Sorted first, so the check holds whatever order the query returns rows in.
        Assert.Equal(new[] { "Eastern", "Tokyo", "UTC" }, all.OrderBy(x => x));
    }

    /// <summary>
    /// Both cases must land on row 1 (UTC, Etc/GMT): account 11's TimeZoneID is NULL and device 99
    /// has no row at all.
    /// </summary>
    [Theory]
    [InlineData(11, null)] // account without a zone
    [InlineData(null, 99)] // unknown device
    public async Task Time_zone_service_falls_back_to_utc(int? accountId, int? deviceId)
    {
        var timeZones = _db.Services.GetRequiredService<ITimeZoneService>();

        // Each case sets exactly one of the two arguments, so deviceId has a value whenever
        // accountId has none.
        var zone = accountId.HasValue
            ? await timeZones.GetTimeZoneByAccountIdAsync(accountId.Value)
            : await timeZones.GetTimeZoneByDeviceIdAsync(deviceId!.Value);

        Assert.Equal(("UTC", "Etc/GMT"), (zone.Name, zone.IanaId));
    }

    [Fact]
    public async Task Cover_page_service_gives_the_owner_s_zone_and_template_and_caches_them()
    {
        var sqlite = _db.Services.GetRequiredService<IConnectionFactory>();
        // A new Guid keeps this row apart from anything else in the shared database.
        var coverPageId = Guid.NewGuid();
        var template = Encoding.ASCII.GetBytes("%PDF-cover");
        using (var cn = await sqlite.GetConnectionAsync())
        using (var cmd = cn.CreateCommand("INSERT INTO EfaxCoverPage (Id, Template) VALUES (@id, @template)"))
        {
            cmd.AddParameter("@id", coverPageId).AddParameter("@template", template).ExecuteNonQuery();
        }

        // Account 5 has the Eastern zone and a cover page; device 5 only the UTC fallback row and none.
        var procedure = new CoverPageProcedureReplies(sqlite);
        // Keys are (DeviceId, AccountId), so (null, 5) is account 5 and (5, null) is device 5.
        // Each array lines up by position with the ten zone columns built in ExecuteReaderAsync,
        // and DBNull.Value gives a NULL column.
        procedure.Owners[(null, 5)] = (new object[] { 2, "America/New_York", "Eastern Standard Time", "Eastern", -5, "US", true, "EST", "EDT", 1 }, coverPageId);
        procedure.Owners[(5, null)] = (new object[] { 1, "Etc/GMT", "UTC", "UTC", 0, DBNull.Value, true, "UTC", DBNull.Value, 2 }, null);

        // A separate container, so only the cover-page services see the intercepting factory while
        // the fixture keeps the plain SQLite one; serialization and the memory object cache are
        // registered because the test expects results to be cached.
        var services = new ServiceCollection();
        services.AddSerialization().AddMessagePack();
        services.AddMemoryCache().AddMemoryObjectCache();
        services.AddSingleton<IConnectionFactory>(procedure);
        services.AddCoverPageServices();
        using var provider = services.BuildServiceProvider();
        var coverPages = provider.GetRequiredService<ICoverPageService>();

        var byAccount = await coverPages.GetCoverPageByAccountAsync(5);
        // Looked up by account, so DeviceId comes back 0, and the DST abbreviation EDT comes
        // through from the first result set.
        Assert.Equal((coverPageId, 5, 0, "Eastern", "EDT"), (byAccount.Id, byAccount.AccountId, byAccount.DeviceId, byAccount.TimeZone.Name, byAccount.TimeZone.AbbreviationDst));
        Assert.Equal(template, byAccount.Template.ToArray());

        var byDevice = await coverPages.GetCoverPageByDeviceAsync(5);
        // Device 5 has no cover-page row, so Id is Guid.Empty and the template is empty, while the
        // zone still comes from its UTC row.
        Assert.Equal((Guid.Empty, 0, 5, "UTC"), (byDevice.Id, byDevice.AccountId, byDevice.DeviceId, byDevice.TimeZone.Name));
        Assert.True(byDevice.Template.IsEmpty);

        // Served from the cache: no new procedure call, and the template outlives its row.
        using (var cn = await sqlite.GetConnectionAsync())
        {
            // Removing the row means a second lookup that went to the database could not return
            // the template.
            cn.ExecuteNonQuery("DELETE FROM EfaxCoverPage");
        }
        var again = await coverPages.GetCoverPageByAccountAsync(5);
        Assert.Equal((coverPageId, "Eastern"), (again.Id, again.TimeZone.Name));
        Assert.Equal(template, again.Template.ToArray());
        // One procedure call per owner, in order: the repeated account lookup added none.
        Assert.Equal(new (int?, int?)[] { (null, 5), (5, null) }, procedure.Calls);
    }

    /// <summary>
    /// With a null from, the sender is the current row's ManagementEmailAddress; a given address is
    /// used as is. The display name is ManagementAlertFromName in both cases.
    /// </summary>
    [Theory]
    [InlineData(null, "alerts@example.test")]
    [InlineData("me@example.test", "me@example.test")]
    public async Task Email_service_sends_with_the_current_settings_row(string from, string expectedFrom)
    {
        var email = _db.Services.GetRequiredService<IGartaRixEmailService>();

        await email.SendEmailAsync("to@example.test", "Subject", "<b>Body</b>", true, from, cc: "cc@example.test");

        // Last, because the shared fixture keeps every earlier send, including the other case of
        // this theory.
        var (options, mail) = _db.Mail.Sent.Last();
        // These values come only from the row with CurrentSettings 1, not from the first row.
        Assert.Equal(("127.0.0.1", 2525, "fax", "secret", true), (options.Host, options.Port, options.Username, options.Password, options.UseSsl));
        Assert.Equal((expectedFrom, "Fax Alerts"), (options.FromEmailAddress, options.FromDisplayName));
        // Bcc is not passed, so it is recorded as null.
        Assert.Equal(("to@example.test", "Subject", "<b>Body</b>", true, "cc@example.test", null), mail);
    }
}

/// <summary>
/// SQLite has no stored procedures: answers the cover page batch (owner's time zone, then
/// exec sp_CoverPage_Get) with the two result sets SQL Server gives, from <see cref="Owners"/>
/// keyed by the batch's @DeviceId and @AccountId; every other command runs on SQLite.
/// </summary>
public sealed class CoverPageProcedureReplies : IConnectionFactory, ICommandOperations
{
    private readonly IConnectionFactory _sqlite;

    public CoverPageProcedureReplies(IConnectionFactory sqlite) => _sqlite = sqlite;

    /// <summary>
    /// Replies per owner: the zone row's values in column order and the cover page id, or null for
    /// an empty cover-page set.
    /// </summary>
    public Dictionary<(int? DeviceId, int? AccountId), (object[] TimeZone, Guid? CoverPageId)> Owners { get; } = new();

    /// <summary>
    /// Each intercepted batch's owner, in call order, for tests to count procedure calls.
    /// </summary>
    public List<(int? DeviceId, int? AccountId)> Calls { get; } = new();

    /// <summary>
    /// Every member but CommandOperations passes straight to SQLite; returning this class there is
    /// what lets ExecuteReaderAsync intercept.
    /// </summary>
    public Dialect Dialect => _sqlite.Dialect;
    public ICommandOperations CommandOperations => this;
    public IDataReaderOperations DataReaderOperations => _sqlite.DataReaderOperations;
    public IDbConnection GetConnection(DataSource dataSource = null, bool open = true) => _sqlite.GetConnection(dataSource, open);
    public Task<IDbConnection> GetConnectionAsync(DataSource dataSource = null, bool open = true, CancellationToken cancellationToken = default) => _sqlite.GetConnectionAsync(dataSource, open, cancellationToken);

    public Task<IDataReader> ExecuteReaderAsync(IDbCommand cmd, CommandBehavior behavior = CommandBehavior.Default, CancellationToken cancellationToken = default)
    {
        // The batch is recognised by this exact fragment, spaces and semicolons included; if the
        // SQL sent changes, it falls through to SQLite and fails there.
        if (!cmd.CommandText.Contains(";exec sp_CoverPage_Get @DeviceId, @AccountId, 0;"))
        {
            return _sqlite.CommandOperations.ExecuteReaderAsync(cmd, behavior, cancellationToken);
        }
        // Values are read with as int?, so DBNull or a non-int value gives null; the pair must be
        // a key in Owners or the indexer throws KeyNotFoundException.
        var owner = (((IDataParameter)cmd.Parameters["@DeviceId"]).Value as int?, ((IDataParameter)cmd.Parameters["@AccountId"]).Value as int?);
        // Recorded before the lookup, so even a call with no matching entry shows up in Calls.
        Calls.Add(owner);
        var (zoneRow, coverPageId) = Owners[owner];

        // Rows.Add fills these ten columns by position, so each Owners array must keep this order
        // and types, ending with Order.
        var zone = new DataTable();
        zone.Columns.Add("TimeZoneId", typeof(int));
        foreach (var name in new[] { "IanaId", "MicrosoftId", "Name" }) zone.Columns.Add(name, typeof(string));
        zone.Columns.Add("UtcOffset", typeof(int));
        zone.Columns.Add("CountryCode", typeof(string));
        zone.Columns.Add("Include", typeof(bool));
        foreach (var name in new[] { "Abbreviation", "AbbreviationDst" }) zone.Columns.Add(name, typeof(string));
        zone.Columns.Add("Order", typeof(int));
        zone.Rows.Add(zoneRow);

        var coverPage = new DataTable();
        coverPage.Columns.Add("id", typeof(Guid));
        // No cover page gives an empty second set, which the test reads as Guid.Empty and an empty
        // template.
        if (coverPageId.HasValue) coverPage.Rows.Add(coverPageId.Value);

        // One reader over both tables, so NextResult moves from the zone set to the cover-page set
        // in that order.
        return Task.FromResult<IDataReader>(new DataTableReader(new[] { zone, coverPage }));
    }

    public Task<int> ExecuteNonQueryAsync(IDbCommand cmd, CancellationToken cancellationToken = default) => _sqlite.CommandOperations.ExecuteNonQueryAsync(cmd, cancellationToken);
    public Task<object> ExecuteScalarAsync(IDbCommand cmd, CancellationToken cancellationToken = default) => _sqlite.CommandOperations.ExecuteScalarAsync(cmd, cancellationToken);
}

/// <summary>
/// The repo has no ISmtpClientFactory implementation: records the options each client is made
/// with and what it is asked to send.
/// </summary>
public sealed class RecordingSmtpClientFactory : ISmtpClientFactory
{
    /// <summary>
    /// Each entry pairs the options a client was made with and the arguments of one send through
    /// it.
    /// </summary>
    public List<(ISmtpClientOptions Options, (string To, string Subject, string Body, bool IsBodyHtml, string Cc, string Bcc) Mail)> Sent { get; } = new();

    /// <summary>
    /// Each call gets a new client that keeps a reference to this factory, so its sends land in
    /// this Sent list.
    /// </summary>
    public ISmtpClient CreateClient(ISmtpClientOptions options) => new Client(this, options);

    private sealed class Client : ISmtpClient
    {
        private readonly RecordingSmtpClientFactory _factory;
        private readonly ISmtpClientOptions _options;

        public Client(RecordingSmtpClientFactory factory, ISmtpClientOptions options) => (_factory, _options) = (factory, options);

        /// <summary>
        /// Only this overload records, and it completes at once without any network use.
        /// </summary>
        public Task SendMailAsync(string to, string subject, string body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, IEnumerable<MailAttachment> attachments = null, CancellationToken cancellationToken = default)
        {
            _factory.Sent.Add((_options, (to, subject, body, isBodyHtml, cc, bcc)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The other overloads throw, so an e-mail service that calls any of them fails the e-mail
        /// test.
        /// </summary>
        public Task SendMailAsync(string to, string subject, Stream body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SendMailAsync(string from, string to, string subject, string body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, string fromDisplayName = null, IEnumerable<MailAttachment> attachments = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SendMailAsync(string from, string to, string subject, Stream body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, string fromDisplayName = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SendMailAsync(IEmlMessage emlMessage, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
