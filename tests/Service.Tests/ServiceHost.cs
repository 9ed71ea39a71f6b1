using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using GartaRix.Integration.Service;

// each service run takes the machine-wide settings file while it runs: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Service.Tests;

/// <summary>
/// Runs the integration service as its users do (Program.Main, dotnet GartaRix.Integration.Service.dll)
/// from a temporary copy of its output, so the settings file, SQLite database, keys and queues are
/// its own; the web UI and IPP listen on free ports of 127.0.0.1.
/// </summary>
public sealed class ServiceHost : IDisposable
{
    private readonly Process _process;
    private readonly StringWriter _log = new();
    private readonly string _savedSettings;
    private readonly bool _sharedSettings;

    public ServiceHost()
        : this(null, null)
    {
    }

    /// <summary>
    /// configure edits the settings before the start; environment is added to the service's.
    /// </summary>
    internal ServiceHost(Action<JsonNode> configure, IDictionary<string, string> environment)
    {
        Folder = Path.Combine(Path.GetTempPath(), "eris-" + Guid.NewGuid().ToString("N"));
        CopyFolder(AppContext.BaseDirectory, Folder);

        // The service keeps its settings where Constants.SettingsFile says: beside the binary, or in
        // a container /app/shared/appsettings.json, which is kept aside and put back afterwards.
        SettingsFile = Constants.SettingsFile == Constants.BaseSettingsFile
            ? Path.Combine(Folder, "appsettings.json")
            : Constants.SettingsFile;
        _sharedSettings = !SettingsFile.StartsWith(Folder);
        if (_sharedSettings && File.Exists(SettingsFile))
        {
            _savedSettings = SettingsFile + ".tests";
            File.Move(SettingsFile, _savedSettings, true);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);

        var port = FreePort();
        BaseAddress = new Uri($"http://127.0.0.1:{port}");
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "appsettings.json")))!;
        settings["Kestrel"]!["Endpoints"]!["Http"]!["Url"] = BaseAddress.ToString();
        foreach (var service in settings["Settings"]!["PrintServices"]!.AsArray())
            if ((string)service!["Type"]! == "Ipp")
                service["Port"] = FreePort();
        // no fax service answers there unless a test starts one and points the service at it
        settings["Settings"]!["ServiceUrl"] = $"https://127.0.0.1:{FreePort()}/rest/3.0/api";
        configure?.Invoke(settings);
        File.WriteAllText(SettingsFile, settings.ToJsonString());

        var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
        _process = new Process
        {
            StartInfo = new ProcessStartInfo(dotnet, Path.Combine(Folder, "GartaRix.Integration.Service.dll"))
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            }
        };
        foreach (var variable in environment ?? new Dictionary<string, string>())
            _process.StartInfo.Environment[variable.Key] = variable.Value;
        _process.OutputDataReceived += (_, e) => { lock (_log) _log.WriteLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_log) _log.WriteLine(e.Data); };
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var client = new HttpClient();
        for (var i = 0; i < 120 && !_process.HasExited; i++)
        {
            try
            {
                if (client.GetAsync(new Uri(BaseAddress, "/Account/Login")).Result.IsSuccessStatusCode)
                    return;
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(500);
        }
        var log = Log;
        Dispose();
        throw new TimeoutException("service did not start:\n" + log);
    }

    public string Folder { get; }

    public Uri BaseAddress { get; }

    public string SettingsFile { get; }

    public string Log
    {
        get { lock (_log) return _log.ToString(); }
    }

    /// <summary>
    /// A client with its own cookies that does not follow redirects.
    /// </summary>
    public HttpClient CreateClient() =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = BaseAddress };

    /// <summary>
    /// Reads the antiforgery token of the form on the given page.
    /// </summary>
    public static async Task<string> GetTokenAsync(HttpClient client, string page)
    {
        var response = await client.GetAsync(page);
        var html = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{page}: {response.StatusCode}");
        return Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>
    /// Posts a form with the antiforgery token of the page it is shown on.
    /// </summary>
    public static async Task<HttpResponseMessage> PostFormAsync(HttpClient client, string page, string action, params (string Name, string Value)[] fields)
    {
        var token = await GetTokenAsync(client, page);
        var values = fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))
            .Append(new("__RequestVerificationToken", token));
        return await client.PostAsync(action, new FormUrlEncodedContent(values));
    }

    public static Task<HttpResponseMessage> SignInAsync(HttpClient client, string user, string password) =>
        PostFormAsync(client, "/Account/Login", "/Account/Login", ("User", user), ("Password", password));

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.Kill(true);
            _process.WaitForExit();
        }
        _process.Dispose();
        if (_savedSettings != null)
            File.Move(_savedSettings, SettingsFile, true);
        else if (_sharedSettings)
            File.Delete(SettingsFile);
        try
        {
            Directory.Delete(Path.Combine(Folder, "runtimes"));
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }

    private static readonly HashSet<int> GivenPorts = new();

    /// <summary>
    /// A port free now and not given before: the system may hand out a released port again before
    /// its first taker binds it.
    /// </summary>
    internal static int FreePort()
    {
        while (true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            lock (GivenPorts)
                if (GivenPorts.Add(port))
                    return port;
        }
    }

    private static void CopyFolder(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(source))
        {
            // the native libraries of every platform are large and only read: linked, not copied
            if (Path.GetFileName(dir) == "runtimes")
                Directory.CreateSymbolicLink(Path.Combine(target, "runtimes"), dir);
            else
                CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
