/*
 * Runs a TCP print receiver that speaks the line printer daemon protocol and saves each received
 * print job as a .spl file in a configured folder. StartAsync opens the listener, ExecuteAsync
 * accepts clients and hands each one to ConnectionHandler on its own task, and StopAsync stops the
 * listener to end the accept loop. For each connection, an LprStateObject carries the protocol
 * state, the stream and the buffered job across calls. ParseCommand handles line-based commands
 * and control-file lines, while ConnectionHandler reads the raw data file bytes and writes the
 * output file. Every step is answered with a one-byte reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GartaRix.Integration.Service;

public class PrintService : BackgroundService
{
    private readonly ILogger<PrintService> _logger;
    /// <summary>
    /// First print service entry of type Lpd in the settings; its port, printers and paths drive
    /// the listener and the choice of output folder.
    /// </summary>
    private readonly PrintServiceSettings? _lpd;
    private TcpListener? _listener;
    private readonly Settings _settings;
    private const int BufferSize = 4096;
    /// <summary>
    /// One-byte replies: a zero byte acknowledges a command or file, a one byte rejects it.
    /// </summary>
    private readonly byte[] _ack = { 0 };
    private readonly byte[] _nack = { 1 };

    public PrintService(ILogger<PrintService> logger, IOptionsMonitor<Settings> settings)
    {
        _logger = logger;
        _settings = settings.CurrentValue;
        _lpd = _settings.PrintServices.FirstOrDefault(p => p.Type == PrinterType.Lpd);
    }
    
    public override Task StartAsync(CancellationToken cancellationToken)
    {
        // A port of 0 falls back to 515, the standard LPD port; the value is written back into the
        // settings object, so later reads see 515.
        if (_lpd!.Port == 0)
        {
            _lpd.Port = 515;
        }
        var namesString = _lpd.Printers?.Count > 0 ? string.Join(", ", _lpd.Printers.Select(q => q.Name)) : "no queues defined";
        _logger.LogInformation($"print service is starting: {namesString.ToUpper()}, port: {_lpd.Port}");
        // Listens on all interfaces and is started here, before base.StartAsync launches
        // ExecuteAsync, so the accept loop always finds a started listener.
        _listener = new TcpListener(IPAddress.Any, _lpd.Port);
        _listener.Start();

        return base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        cancellationToken.Register(() =>
        {
            _logger.LogInformation("print service is stopping");
        });

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The continuation carries the token, so once shutdown is requested the awaited
                // task is cancelled and throws; when StopAsync stops the listener, the pending
                // accept faults and t.Result rethrows. Both land in the catch below, which stays
                // quiet during shutdown.
                var client = await _listener!
                    .AcceptTcpClientAsync()
                    .ContinueWith((t) => { return t.Result; }, cancellationToken);

                // Each connection runs on its own fire-and-forget task so the loop can accept the
                // next client at once; CancellationToken.None lets the task start even after
                // shutdown began, leaving the handler to check the token itself.
                _ = Task.Run(() => ConnectionHandler(client, cancellationToken), CancellationToken.None);

            }
            catch (Exception e)
            {
                if(!cancellationToken.IsCancellationRequested)
                    _logger.LogError($"print service: {e.Message}");
            }
        }
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("print service stop requested");
        // Cancellation is signalled first through base.StopAsync, then the listener is stopped to
        // release the pending accept.
        var taskToReturn = base.StopAsync(cancellationToken);
        _listener?.Stop();
        return taskToReturn;
    }

    private async Task ConnectionHandler(TcpClient? client, CancellationToken cancellationToken)
    {
        if (!client!.Connected) return;

        _logger.LogInformation($"new print connection from: {client.Client.RemoteEndPoint}");
        // A new connection starts in Command state, waiting for the queue selection line.
        var state = new LprStateObject
        {
            State = LprState.Command,
            Stream = client.GetStream()
        };
        // Read and write timeouts of 15 seconds, given in milliseconds.
        state.Stream.ReadTimeout = state.Stream.WriteTimeout = 15000;
        byte[] buffer = new byte[BufferSize];

        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // In DataFile state the raw job bytes are read in blocks; every other state goes
                // through ParseCommand one line at a time.
                if (state.State == LprState.DataFile)
                {
                    if (state.BytesRemaining > 0)
                    {
                        int bytes;
                        // A read of zero bytes means the peer closed the connection.
                        if ((bytes = await state.Stream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) == 0)
                        {
                            break;
                        }
                        if(_logger.IsEnabled(LogLevel.Debug))
                            _logger.LogDebug($"bytes: {bytes}, remaining: {state.BytesRemaining}");

                        // Bytes beyond the announced size are dropped. Example: with 5000
                        // announced, a first read of 4096 leaves 904; a second read of 905 is cut
                        // to 904 and completes the file.
                        if (bytes > state.BytesRemaining)
                            bytes = state.BytesRemaining;

                        state.BytesRemaining -= bytes;

                        state.Writer?.Write(buffer, 0, bytes);

                        if (state.BytesRemaining == 0)
                        {
                            if(_logger.IsEnabled(LogLevel.Debug))
                                _logger.LogDebug("done receiving stream");

                            // Writer is null only when creating the MemoryStream failed, and then
                            // the job is rejected.
                            if (state.Writer != null)
                            {
                                string path;
                                // Output folder: the printer whose name matches the queue,
                                // ignoring case, or else the first printer; with no printers
                                // configured, the first Send queue in the settings.
                                if (_lpd!.Printers?.Count > 0)
                                {
                                    var setting = _lpd.Printers.Where(q =>
                                        q.Name.Equals(state.Queue, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                    path = setting?.Path ?? _lpd.Printers[0].Path;
                                }
                                else
                                {
                                    path = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Send).Path;
                                }

                                try
                                {
                                    // GetFileName keeps only the last segment of the
                                    // client-supplied data file name, so the file lands inside the
                                    // chosen folder; '.spl' is appended and the path is passed
                                    // through Tools.UniqueFile.
                                    var file = Tools.UniqueFile(Path.Combine(path, Path.GetFileName(state.DName) + ".spl"));
                                    if(_logger.IsEnabled(LogLevel.Debug))
                                        _logger.LogDebug("writing output to: " + file);

                                    File.WriteAllBytes(file, state.Writer.ToArray());

                                    // The acknowledgement is sent only after the file is written;
                                    // a write failure sends a rejection instead.
                                    await SendAck(state.Stream);
                                    state.Writer.Dispose();
                                    state.Writer = null;
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError("print file error: " + e.Message);
                                    await SendNack(state.Stream);
                                }

                            }
                            else
                            {
                                await SendNack(state.Stream);
                            }

                            // Back to SubCommand so the same connection can send another control
                            // or data file.
                            state.State = LprState.SubCommand;
                        }
                    }
                    else
                    {
                        // Entering DataFile state with no byte count left, from a zero or unparsed
                        // size, ends the connection.
                        break;
                    }
                }
                else
                {
                    var result = await ParseCommand(state, cancellationToken);
                    // A negative result means the stream ended, so the connection is closed.
                    if (result < 0)
                        break;
                }

                if (!client.Connected) break;
            }
        }
        catch (Exception e)
        {
            _logger.LogError("print service connection: " + e.Message);
        }
        finally
        {
            // Runs on every exit path: an incomplete job buffer is discarded, and the stream and
            // client are closed.
            state.Writer?.Dispose();
            state.Stream?.Close();
            if(client.Connected) client.Close();
        }
        if(_logger.IsEnabled(LogLevel.Debug))
            _logger.LogDebug("connection closed");
    }

    /// <summary>
    /// Reads one line byte by byte up to '\n', skipping zero bytes, then acts on it according to
    /// the current state. Returns -1 when the stream ends, 0 for an empty line or cancellation, and
    /// 1 after handling a line.
    /// </summary>
    private async Task<int> ParseCommand(LprStateObject state, CancellationToken token)
    {
        var sb = new StringBuilder();

        while(!token.IsCancellationRequested)
        {
            // Synchronous single-byte reads, bounded by the stream's read timeout.
            var ret = state.Stream!.ReadByte();
            if (ret == -1)
            {
                // timeout
                if(_logger.IsEnabled(LogLevel.Debug))
                    _logger.LogDebug("read timeout");
                return -1;
            }

            if (ret == '\n')
                break;

            if(ret != '\0') 
                sb.Append((char)ret);
        }

        if (sb.Length == 0 || token.IsCancellationRequested)
            return 0;

        switch (state.State)
        {
            case LprState.Command:
                // In Command state only a line starting with byte 0x02 selects a queue and
                // advances the state; any other command is still acknowledged but leaves the state
                // unchanged.
                if (sb[0] == 0x02) // format 1 -> queue name
                {
                    // Everything after the command byte is the queue name.
                    state.Queue = sb.ToString()[1..^0];
                    state.State = LprState.SubCommand;
                }
                await SendAck(state.Stream);
                break;
            case LprState.SubCommand:
                if (sb[0] == 0x02) // data file
                {
                    // This line has the form '<count> <name>' and switches to ControlFile state,
                    // where the count sets how many control-file bytes to consume. An unparsable
                    // count leaves BytesRemaining at its previous value.
                    var temp = sb.ToString()[1..^0].Split(' ');
                    if (int.TryParse(temp[0], out var bytes))
                    {
                        state.BytesRemaining = bytes;
                    }

                    state.CName = temp[1];
                    state.State = LprState.ControlFile;

                    if(_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogDebug($"control file: {state.BytesRemaining} {temp[1]}");

                    await SendAck(state.Stream);

                }
                else if (sb[0] == 0x03) // control file
                {
                    // Same '<count> <name>' form, but this switches to DataFile state, where
                    // ConnectionHandler reads exactly that many raw bytes.
                    var temp = sb.ToString()[1..^0].Split(' ');
                    if (int.TryParse(temp[0], out var bytes))
                    {
                        state.BytesRemaining = bytes;
                    }

                    state.DName = temp![1];
                    state.State = LprState.DataFile;
                    _logger.LogInformation("processing print job (" + state.Queue!.ToUpper() + "), data file: " + state.DName);

                    try
                    {
                        // A fresh buffer collects the data file; ConnectionHandler writes it out
                        // and disposes it.
                        state.Writer = new MemoryStream();
                        await SendAck(state.Stream);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("error creating print file: " + e.Message);
                        await SendNack(state.Stream);
                    }
                }

                break;
            case LprState.ControlFile:
                var p = sb.ToString()[1..^0];
                if(_logger.IsEnabled(LogLevel.Debug))
                    _logger.LogDebug($"argument: {sb[0]} => {p}");
                // The first character of a control-file line selects the field: H host, P user, N
                // job name, f or U data file name; other lines are only counted.
                switch (sb[0])
                {
                    case 'H':
                        state.Host = p;
                        break;
                    case 'P':
                        state.User = p;
                        break;
                    case 'N':
                        state.FName = p;
                        break;
                    case 'f':
                    case 'U':
                        state.DName = p;
                        break;
                }

                if (state.BytesRemaining > 0)
                {
                    // Each line counts its length plus one for the newline; skipped zero bytes are
                    // not counted. Example: with 12 bytes announced, 'Hpc01' and 'Puser' use 6
                    // each and reach 0, so the control file is acknowledged and SubCommand
                    // resumes.
                    state.BytesRemaining -= (sb.Length + 1);
                    if (state.BytesRemaining <= 0)
                    {
                        if(_logger.IsEnabled(LogLevel.Debug))
                            _logger.LogDebug("entering sub-command state");
                        await SendAck(state.Stream);
                        state.State = LprState.SubCommand;
                    }
                }
                break;
        }


        return 1;
    }

    private async Task Send(NetworkStream stream, string data)
    {
        if(_logger.IsEnabled(LogLevel.Debug))
            _logger.LogDebug("writing response: " + data);
        await stream.WriteAsync(data.GetBytes());
    }
    /// <summary>
    /// Writes a raw reply, logging its bytes in hex at Debug level; the write ignores cancellation.
    /// </summary>
    private async Task Send(NetworkStream stream, byte[] data)
    {
        if(_logger.IsEnabled(LogLevel.Debug))
            _logger.LogDebug($"writing response: ({data.Length}) {BitConverter.ToString(data)}");
        await stream.WriteAsync(data, CancellationToken.None);
    }

    /// <summary>
    /// Replies use CancellationToken.None so they still go out after shutdown has begun.
    /// </summary>
    private async Task SendAck(NetworkStream stream)
    {
        await stream.WriteAsync(_ack, CancellationToken.None);
    }

    private async Task SendNack(NetworkStream stream)
    {
        await stream.WriteAsync(_nack, CancellationToken.None);
    }


}
