// 004: command dispatch, system processes, AES, certificates, enrollment codes, conversions,
// async helpers, line parser, query strings (paged lists: see the pager test).
using System.Buffers;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GartaRix;
using GartaRix.Commands;
using GartaRix.Diagnostics;
using GartaRix.Extensions;
using GartaRix.Security.Cryptography;
using GartaRix.Security.Cryptography.Enrollment;
using GartaRix.Text;
using GartaRix.Threading.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Core.Tests;

/// <summary>
/// Ping carries a shared log so each dispatch can be counted; Add returns its result through
/// ICommand&lt;int&gt;.
/// </summary>
public record Ping(List<string> Log) : ICommand;
public record Add(int A, int B) : ICommand<int>;
public class PingHandler : ICommandHandler<Ping>
{
    /// <summary>
    /// Logs each call and, once the log holds more than two entries (on the third call), returns a
    /// faulted task instead of throwing.
    /// </summary>
    public Task HandleAsync(Ping command, CancellationToken cancellationToken = default)
    {
        command.Log.Add("ping");
        return command.Log.Count > 2 ? Task.FromException(new InvalidOperationException("full")) : Task.CompletedTask;
    }
}
public class AddHandler : ICommandHandler<Add, int>
{
    public Task<int> HandleAsync(Add command, CancellationToken cancellationToken = default) => Task.FromResult(command.A + command.B);
}
public record Note(List<string> Log) : ICommand;
public record Stamp(List<string> Log) : ICommand;
/// <summary>
/// Abstract generic base: discovery has to find NoteHandler's ICommandHandler&lt;Note&gt; through
/// this class.
/// </summary>
public abstract class LogHandler<TCommand> : ICommandHandler<TCommand> where TCommand : ICommand
{
    public abstract Task HandleAsync(TCommand command, CancellationToken cancellationToken = default);
}
public class NoteHandler : LogHandler<Note>, ICommandHandler<Stamp> // one handler, two commands
{
    public override Task HandleAsync(Note command, CancellationToken cancellationToken = default) { command.Log.Add("note"); return Task.CompletedTask; }
    public Task HandleAsync(Stamp command, CancellationToken cancellationToken = default) { command.Log.Add("stamp"); return Task.CompletedTask; }
}

public class CoreTests
{
    /// <summary>
    /// Each dispatcher type is tried with handlers registered by hand; the cached one is also tried
    /// with handlers found by scanning the assembly.
    /// </summary>
    [Theory]
    [InlineData(typeof(CachedServiceProviderCommandDispatcher), false)]
    [InlineData(typeof(CachedServiceProviderCommandDispatcher), true)]
    [InlineData(typeof(ServiceProviderCommandDispatcher), false)]
    public async Task Commands_dispatch_to_their_handlers(Type dispatcher, bool discover)
    {
        var services = new ServiceCollection().AddLogging();
        var commands = services.AddCommands();
        // AddServiceProviderCommandDispatcher must register the cached dispatcher, which the type
        // check below verifies.
        if (dispatcher == typeof(ServiceProviderCommandDispatcher)) commands.AddDispatcher<ServiceProviderCommandDispatcher>();
        else commands.AddServiceProviderCommandDispatcher();
        if (discover) commands.DiscoverHandlersFromAssembly(typeof(PingHandler).Assembly);
        else commands.AddHandler<Ping, PingHandler>().AddHandler<Add, int, AddHandler>();
        using var sp = services.BuildServiceProvider();
        var bus = sp.GetRequiredService<ICommandDispatcher>();
        Assert.IsType(dispatcher, bus);

        var ping = new Ping(new List<string>());
        await bus.DispatchAsync(ping);
        await bus.DispatchAsync<ICommand>(ping); // handler found from the runtime type
        // The third dispatch gets the faulted task, and awaiting it throws
        // InvalidOperationException. The entry is still logged first, so the log ends at 3.
        await Assert.ThrowsAsync<InvalidOperationException>(() => bus.DispatchAsync<ICommand>(ping));
        Assert.Equal(3, ping.Log.Count);
        // The result-returning overload gives 2 + 3 = 5.
        Assert.Equal(5, await bus.DispatchAsync(new Add(2, 3)));
    }

    [Fact]
    public async Task Discovered_handler_of_two_commands_and_its_abstract_base()
    {
        var services = new ServiceCollection().AddLogging();
        // Scanning must register NoteHandler for both Note and Stamp.
        services.AddCommands().AddServiceProviderCommandDispatcher().DiscoverHandlersFromAssembly(typeof(NoteHandler).Assembly);
        using var sp = services.BuildServiceProvider();
        var bus = sp.GetRequiredService<ICommandDispatcher>();
        var log = new List<string>();
        await bus.DispatchAsync(new Note(log));
        await bus.DispatchAsync(new Stamp(log));
        // Each command reached its own method, in dispatch order.
        Assert.Equal(new[] { "note", "stamp" }, log);
    }

    [Fact]
    public async Task System_process_through_the_factory()
    {
        using var sp = new ServiceCollection().AddSystemProcess().BuildServiceProvider();
        // tr upper-cases only a to z, so "é" passes through unchanged. The streams must be
        // redirected, with shell execution off, for the process helpers to reach them.
        using var process = sp.GetRequiredService<IProcessFactory>().CreateProcess(new ProcessStartInfo("tr", "a-z A-Z")
        { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
        process.Start();
        await process.WriteToStdInputAsync("fax é");
        Assert.Equal("FAX é", await process.ReadStdOutToEndAsync());
        Assert.Equal("", await process.ReadStdErrToEndAsync());
        // The 10-second limit keeps a stuck process from hanging the test.
        await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void Aes_round_trip_with_random_iv()
    {
        var aes = new AesSymmetricKeyProvider();
        // The key string is 32 random bytes in Base64.
        var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var one = aes.Encrypt("Grüße, fax 555-1212", key);
        // The same text and key encrypt differently each time because the IV is random, yet
        // decryption still restores the text.
        Assert.NotEqual(one, aes.Encrypt("Grüße, fax 555-1212", key));
        Assert.Equal("Grüße, fax 555-1212", aes.Decrypt(one, key));
    }

    [Theory]
    [InlineData("secret", true)]
    [InlineData("wrong", false)] // logged, no certificate
    public async Task Certificate_from_pfx_file_and_store(string password, bool found)
    {
        // A self-signed certificate valid from a day ago to a day ahead, so it is valid when the
        // test runs.
        using var rsa = RSA.Create(2048);
        using var cert = new CertificateRequest("CN=core-tests", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var path = Path.GetTempFileName();
        // The file is exported with the password "secret"; with the wrong password the provider
        // returns null instead of throwing.
        File.WriteAllBytes(path, cert.Export(X509ContentType.Pfx, "secret"));
        try
        {
            using var files = new ServiceCollection().AddLogging().UseCertificateProvider<X509Certificate2FileSystemProvider, X509Certificate2FileSystemProviderSettings>(
                o => { o.CertificatePath = path; o.CertificatePassword = password; }).BuildServiceProvider();
            var loaded = await files.GetRequiredService<IX509Certificate2Provider>().GetCertificateAsync();
            Assert.Equal(found ? cert.Thumbprint : null, loaded?.Thumbprint);
            Assert.Equal(found, loaded?.HasPrivateKey ?? false);
        }
        finally { File.Delete(path); }

        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // The certificate is added to the store only when found is true, so otherwise the
        // thumbprint lookup returns null. CertificateValidOnly false lets a self-signed
        // certificate match.
        if (found) store.Add(cert);
        try
        {
            using var stores = new ServiceCollection().AddLogging().UseCertificateProvider<X509Certificate2CertificateStoreProvider, X509Certificate2CertificateStoreProviderSettings>(o =>
            {
                o.StoreName = "My"; o.StoreLocation = StoreLocation.CurrentUser; o.CertificateValidOnly = false;
                o.CertificateFindType = X509FindType.FindByThumbprint; o.CertificateFindTypeValue = cert.Thumbprint;
            }).BuildServiceProvider();
            Assert.Equal(found ? cert.Thumbprint : null, stores.GetRequiredService<IX509Certificate2Provider>().GetCertificate()?.Thumbprint);
        }
        finally { if (found) store.Remove(cert); }
    }

    [Fact]
    public void Enrollment_code_gives_the_same_keys_on_both_sides()
    {
        // The generator issues a token. The device side rebuilds RequestId and seed from the token
        // alone, even when it is lower-cased.
        var info = new EnrollmentGenerator("account-7").Generate();
        Assert.True(EnrollmentHasher.IsValid(info.Token));
        var device = new EnrollmentHasher(info.Token.ToLowerInvariant());
        Assert.Equal(info.RequestId, device.RequestId);
        Assert.Equal(info.HmacSeed, device.HmacSeed);
        // ComputeHash must equal the Base64 of HMAC-SHA256 over the data, keyed with the shared
        // seed.
        Assert.Equal(Convert.ToBase64String(HMACSHA256.HashData(info.HmacSeed, "x"u8)), device.ComputeHash("x"u8.ToArray()));
    }

    [Theory]
    [InlineData("ABCDEFGHJK", true)]
    [InlineData("0123456789 trailing", true)]
    [InlineData("ABCDEFGHJ", false)]
    [InlineData("ABCDEFGHJKL", false)]
    [InlineData("ABCDEFGHJO", false)]  // no letter O
    [InlineData("ABCDE-FGHJK", false)]
    [InlineData(" ", false)]
    public void Enrollment_code_rules(string code, bool valid)
    {
        // A valid code is exactly ten allowed characters, and anything after a space is ignored. A
        // hyphen inside the code, a nine- or eleven-character code, or a lone space is invalid.
        // Every invalid code also makes the constructor throw ArgumentException.
        Assert.Equal(valid, EnrollmentHasher.IsValid(code));
        if (!valid) Assert.Throws<ArgumentException>(() => new EnrollmentHasher(code));
    }

    /// <summary>
    /// Strings are parsed, Nullable targets are unwrapped, enum names match case-insensitively and
    /// integers map to enum values. Numbers are formatted as strings, and null stays null for
    /// nullable and reference targets.
    /// </summary>
    [Theory]
    [InlineData("42", typeof(int), 42)]
    [InlineData("42", typeof(int?), 42)]
    [InlineData(null, typeof(int?), null)]
    [InlineData(null, typeof(string), null)]
    [InlineData("tuesday", typeof(DayOfWeek), DayOfWeek.Tuesday)]
    [InlineData(5, typeof(DayOfWeek?), DayOfWeek.Friday)]
    [InlineData(1.5, typeof(string), "1.5")]
    public void ConvertEx_changes_types(object value, Type type, object expected) => Assert.Equal(expected, ConvertEx.ChangeType(value, type));

    [Fact]
    public void Conversions_that_fail_and_object_merging()
    {
        // Null cannot become a non-nullable int, so the generic overload throws.
        Assert.Throws<InvalidCastException>(() => ConvertEx.ChangeType<int>(null));
        // The second object's properties overlay the first: Pages 2 replaces 1, Note is added and
        // Tag is dropped through exclude.
        var merged = (IDictionary<string, object>)new { To = "555", Pages = 1, Tag = "x" }.Merge(new { Pages = 2, Note = "n" }, exclude: new[] { "Tag" });
        Assert.Equal(new Dictionary<string, object> { ["To"] = "555", ["Pages"] = 2, ["Note"] = "n" }, merged);
    }

    [Fact]
    public async Task Async_helpers()
    {
        int running = 0, peak = 0, runs = 0;
        // At most three bodies run at once. peak records the highest count seen, under a lock
        // because the Math.Max read and write together are not atomic.
        await Enumerable.Range(0, 20).ForEachAsync(async i =>
        {
            var now = Interlocked.Increment(ref running);
            lock (this) peak = Math.Max(peak, now);
            await Task.Delay(5);
            Interlocked.Decrement(ref running);
            Interlocked.Increment(ref runs);
        }, maxDegreeOfParallelism: 3);
        Assert.Equal(20, runs);
        Assert.InRange(peak, 1, 3);

        // each lazily made task is started once
        runs = 0;
        await Enumerable.Range(0, 6).Select(_ => Task.Run(() => Interlocked.Increment(ref runs))).WhenAll(2);
        Assert.Equal(6, runs);

        // This task never completes, so WithCancellation can only end through the 50 ms token.
        using var cts = new CancellationTokenSource(50);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new TaskCompletionSource<int>().Task.WithCancellation(cts.Token));
        // A task that has already completed passes its result straight through.
        Assert.Equal(7, await Task.FromResult(7).WithCancellation(CancellationToken.None));
    }

    /// <summary>
    /// Tokens split on runs of spaces. Quotes group words and are removed, an unclosed quote runs
    /// to the end of the line, and an empty line gives no tokens.
    /// </summary>
    [Theory]
    [InlineData("fax 5551212 \"cover page.pdf\"", new[] { "fax", "5551212", "cover page.pdf" })]
    [InlineData("   a    b  ", new[] { "a", "b" })]
    [InlineData("say \"unclosed quote", new[] { "say", "unclosed quote" })]
    [InlineData("", new string[0])]
    public void Line_parser_tokens(string line, string[] tokens) => Assert.Equal(tokens, LineParser.Parse(line));

    /// <summary>
    /// A leading "?" is skipped, values are URL-decoded (%20 becomes a space) and a value keeps any
    /// later "=". A part with no "=" and an empty part are dropped. Pairs are sorted before joining
    /// because StringDictionary has no set order.
    /// </summary>
    [Theory]
    [InlineData("?to=555%201212&pages=3", "pages=3;to=555 1212")]
    [InlineData("a=b=c", "a=b=c")]
    [InlineData("flag&K=v&", "k=v")] // keys lower-cased by StringDictionary
    [InlineData("?", "")]
    public void Query_string_pairs(string query, string expected)
        => Assert.Equal(expected, string.Join(";", new StringDictionary().AddFromQueryString(query).Cast<System.Collections.DictionaryEntry>().Select(e => $"{e.Key}={e.Value}").Order()));

    [Fact]
    public void ToArrayFast_returns_only_the_slice()
    {
        var buffer = new byte[] { 1, 2, 3, 4, 5 };
        // When the memory covers the whole array, the same array comes back without a copy; a
        // slice is copied to a new array.
        Assert.Same(buffer, new ReadOnlyMemory<byte>(buffer).ToArrayFast());
        Assert.Equal(new byte[] { 2, 3 }, new ReadOnlyMemory<byte>(buffer, 1, 2).ToArrayFast());
        // A sequence over part of the array gives only its first three bytes.
        Assert.Equal(new byte[] { 1, 2, 3 }, new ReadOnlySequence<byte>(buffer, 0, 3).ToArrayFast());
    }
}
