// Stand-in for the hosted fax service (see FaxServiceHost.cs). Runs until Ctrl+C.
// Options: --data <accounts.json> --work <folder> --port <https port> --push-port <port> --complete-after <seconds>
//          --busy <number,number...> (sends to these numbers end as LineBusy)
using FaxService;

var options = new FaxServiceOptions();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--data": options.DataFile = Path.GetFullPath(args[i + 1]); break;
        case "--work": options.WorkFolder = Path.GetFullPath(args[i + 1]); break;
        case "--port": options.Port = int.Parse(args[i + 1]); break;
        case "--push-port": options.PushPort = int.Parse(args[i + 1]); break;
        case "--complete-after": options.CompleteAfter = TimeSpan.FromSeconds(double.Parse(args[i + 1])); break;
        case "--busy": options.BusyNumbers = args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries); break;
        default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
    }
}

await using var host = new FaxServiceHost(options);
await host.StartAsync();
Console.WriteLine($"fax service stand-in: https://127.0.0.1:{host.Port}/rest/3.0/api, push on 127.0.0.1:{host.PushPort}");
Console.WriteLine($"certificate: {host.CertificateFile}");
foreach (var account in host.Accounts)
    Console.WriteLine($"account {account.Account.Account} ({account.Account.Name}): inbox {host.InboxFolder(account)}");
Console.WriteLine("Ctrl+C to stop");

await host.WaitForShutdownAsync();
return 0;
