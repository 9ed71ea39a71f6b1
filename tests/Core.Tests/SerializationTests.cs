// 018, 019, 021 through AddSerialization with the plug-ins; 002's caches through their DI registration.
using System.Text;
using System.Text.Json;
using GartaRix.Caching;
using GartaRix.Caching.Metrics;
using GartaRix.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Core.Tests;

/// <summary>
/// Plain class with a nullable DateTime, used in every serializer round trip.
/// </summary>
public class FaxJob
{
    public string Number { get; set; }
    public int Pages { get; set; }
    public DateTime? SentOn { get; set; }
}

public class SerializationTests
{
    /// <summary>
    /// A UTC time lets round trips be compared exactly.
    /// </summary>
    private static readonly FaxJob Job = new() { Number = "+13105551212", Pages = 3, SentOn = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };

    /// <summary>
    /// Registers every serializer: default JSON, JSON named "indented", MessagePack (LZ4 when
    /// compressed), a second MessagePack named "plain", and both XML serializers. Each test builds
    /// its own provider.
    /// </summary>
    private static ServiceProvider Build(bool compressed) => new ServiceCollection()
        .AddSerialization()
        .AddSystemTextJson()
        .AddSystemTextJson("indented", new JsonSerializerOptions { WriteIndented = true })
        .AddMessagePack(compressed)
        .AddBinarySerializer<MessagePackBinarySerializer>("plain")
        .AddSystemXmlSerializer()
        .AddDataContractSerializer()
        .Services.BuildServiceProvider();

    /// <summary>
    /// A tuple compares all three properties in one assertion.
    /// </summary>
    private static void AssertSame(FaxJob job) => Assert.Equal((Job.Number, Job.Pages, Job.SentOn), (job.Number, job.Pages, job.SentOn));

    [Fact]
    public void Json_serializers_default_and_named()
    {
        using var sp = Build(false);
        var factory = sp.GetRequiredService<IJsonSerializerFactory>();
        var json = factory.CreateSerializer();
        AssertSame(json.Deserialize<FaxJob>(json.SerializeAsUtf8ByteArray(Job).AsSpan()));
        Assert.Equal(4, json.Deserialize<int[]>("[1,2,3,4,]").Length); // default options take trailing commas
        Assert.Contains("\n", factory.CreateSerializer("indented").SerializeAsString(Job));
        // An unknown name throws rather than falling back to the default serializer.
        Assert.Throws<KeyNotFoundException>(() => factory.CreateSerializer("missing"));
    }

    [Fact]
    public void Json_writer_to_stream_and_text()
    {
        using var sp = Build(false);
        var writers = sp.GetRequiredService<IJsonWriterFactory>();
        var text = new StringWriter();
        var stream = new MemoryStream();
        foreach (var writer in new[] { writers.Create(text), writers.Create(stream) })
            writer.WriteStartObject().WriteProperty("n", "é").WriteProperty("t", TimeSpan.FromMinutes(90))
                .WritePropertyName("a").WriteStartArray().WriteValue(1).WriteValueNull().WriteEndArray()
                .WritePropertyBase64("b", new byte[] { 1, 2 }).WriteEndObject().Flush();
        const string expected = """{"n":"\u00E9","t":"01:30:00","a":[1,null],"b":"AQI="}""";
        Assert.Equal(expected, text.ToString());
        Assert.Equal(expected, Encoding.UTF8.GetString(stream.ToArray()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MessagePack_default_and_named(bool compressed)
    {
        using var sp = Build(compressed);
        var binary = sp.GetRequiredService<IBinarySerializer>();
        // When compressed is true, the default binary serializer is the LZ4 one.
        Assert.IsType(compressed ? typeof(LZ4MessagePackBinarySerializer) : typeof(MessagePackBinarySerializer), binary);
        AssertSame(binary.Deserialize<FaxJob>(binary.Serialize(Job)));
        var stream = new MemoryStream();
        // Writing to a stream and reading the bytes back exercises the Type-based overloads.
        binary.Serialize(typeof(FaxJob), Job, stream);
        AssertSame((FaxJob)binary.Deserialize(typeof(FaxJob), stream.ToArray()));
        // The named "plain" serializer round-trips whether or not the default is compressed.
        var plain = sp.GetRequiredService<IBinarySerializerFactory>().CreateSerializer("plain");
        AssertSame(plain.Deserialize<FaxJob>(plain.Serialize(Job)));
    }

    [Theory]
    [InlineData(typeof(XmlSerializer))]
    [InlineData(typeof(DataContractSerializer))]
    public async Task Xml_serializers_round_trip(Type type)
    {
        using var sp = Build(false);
        // Both XML serializers are registered as IXmlSerializer; the one under test is picked by
        // its runtime type.
        var xml = sp.GetServices<IXmlSerializer>().Single(x => x.GetType() == type);
        AssertSame(xml.Deserialize<FaxJob>(xml.SerializeAsUtf8ByteArray(Job).AsSpan()));
        AssertSame(xml.Deserialize<FaxJob>(Encoding.UTF8.GetBytes(xml.SerializeAsString(Job)).AsMemory()));
        var stream = new MemoryStream();
        await xml.WriteToAsync(Job, stream);
        AssertSame((FaxJob)xml.Deserialize(typeof(FaxJob), stream.ToArray().AsSpan()));
    }
}

public class CachingTests
{
    /// <summary>
    /// Records each metrics callback in call order so the expected sequence can be compared.
    /// </summary>
    private class Tracker : ICacheMetricsTracker
    {
        public readonly List<string> Events = new();
        public void TrackHit(string key) => Events.Add("hit " + key);
        public void TrackMiss(string key) => Events.Add("miss " + key);
        public void TrackWrite(string key) => Events.Add("write " + key);
    }

    [Fact]
    public async Task Memory_cache_keeps_copies()
    {
        // Assert.Throws matches Exception exactly, not a subclass.
        Assert.Throws<Exception>(() => new ServiceCollection().AddMemoryObjectCache()); // IMemoryCache first
        var services = new ServiceCollection().AddMemoryCache();
        services.AddSerialization().AddMessagePack();
        using var sp = services.AddMemoryObjectCache().BuildServiceProvider();
        var cache = sp.GetRequiredService<IMemoryObjectCache>();
        Assert.IsType<InMemoryCacheMetricsTracker>(sp.GetRequiredService<ICacheMetricsTracker>());
        var calls = 0;
        for (var i = 0; i < 2; i++)
        {
            // The factory runs only on the first pass, so calls ends at 1.
            var job = await cache.GetOrAddAsync("job", TimeSpan.FromMinutes(1), () => { calls++; return new ValueTask<FaxJob>(new FaxJob { Number = "1", Pages = 2 }); });
            job.Pages = 99; // a copy: the cached value stays 2
        }
        // The second pass got the cached value, and changing the returned object left the cached
        // Pages at 2.
        Assert.Equal((1, 2), (calls, cache.Get<FaxJob>("job").Pages));
        // 60000 is a duration in the same unit as the 1 used below.
        Assert.Equal(7, await cache.GetOrAddAsync("pages", 60000, () => new ValueTask<int>(7))); // a miss of a value type runs the factory
        cache.Set("old", new FaxJob(), 0); // no time left: stored already expired
        Assert.Null(cache.Get<FaxJob>("old"));
        cache.Remove("job");
        Assert.Null(cache.Get<FaxJob>("job"));
    }

    [Fact]
    public async Task Distributed_cache_default_duration_and_metrics()
    {
        var tracker = new Tracker();
        // The tracker is registered as an instance so its events can be read afterwards.
        var services = new ServiceCollection().AddDistributedMemoryCache().AddSingleton<ICacheMetricsTracker>(tracker);
        services.AddSerialization().AddMessagePack(useCompressed: true);
        // Turns on Metrics:TrackHits in the Cache section that is passed to the cache.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["Cache:Metrics:TrackHits"] = "true" }).Build();
        using var sp = services.AddDistributedObjectCache(config.GetSection("Cache")).BuildServiceProvider();
        var cache = sp.GetRequiredService<IDistributedObjectCache>();
        await cache.SetAsync("a", new FaxJob { Number = "5" }, null); // the configured default duration
        // A duration of 1, followed by the 50 ms wait, leaves "b" expired when it is read.
        await cache.SetAsync("b", new FaxJob(), 1);
        await Task.Delay(50);
        Assert.Equal("5", (await cache.GetAsync<FaxJob>("a")).Number);
        Assert.Null(await cache.GetAsync<FaxJob>("b")); // expired
        await cache.RemoveAsync("a");
        Assert.Null(await cache.GetAsync<FaxJob>("a"));
        // Events in call order: two writes, then a hit for "a" and a miss for "b", then a miss for
        // "a" after its removal; RemoveAsync records nothing itself.
        Assert.Equal(new[] { "write a", "write b", "hit a", "miss b", "miss a" }, tracker.Events);
        // On a miss, the value-type factory's result is returned.
        Assert.Equal(7, await cache.GetOrAddAsync("pages", 60000, () => new ValueTask<int>(7)));
    }
}
