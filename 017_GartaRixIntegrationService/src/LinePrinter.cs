/*
 * Sends files to a printer over the LPD protocol on one TCP connection per instance. Callers
 * construct it with "host" or "host:port", call ConnectAsync, then SendAsync, which sends the
 * receive-job command, the control-file subcommand and its bytes, then the data-file subcommand
 * and the data in 4096-byte chunks, waiting for a zero acknowledgement byte after each step. Each
 * failed step maps to its own LinePrinterResult. Close releases the socket and can run more than
 * once; Dispose calls it once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GartaRix.Integration.Service;

public class LinePrinter : IDisposable
{
    public const int DefaultPort = 515;
    public const int LprJobMax = 999;
    public const int LprOk = 0;
    public const string DefaultQueue = "Default";
    public const string DefaultUser = "LinePrinter";
    /// <summary>
    /// Both timeouts are in milliseconds; WriteTimeout also bounds reads and the wait for each
    /// acknowledgement.
    /// </summary>
    public const int ConnectTimeout = 5 * 1000;
    public const int WriteTimeout = 60 * 1000;
    private readonly ILogger _logger;
    private bool _disposed;
    private TcpClient? _client;
    private NetworkStream? _stream;

    public string Printer { get; set; }
    public string Queue { get; set; }
    public string User { get; set; }
    public int Port { get; set; }
    public int JobId { get; private set; }

    public LinePrinter(string printer, ILogger logger)
    {
        _logger = logger;
        _disposed = false;

        if (printer.Contains(':'))
        {
            var ary = printer.Split(':');
            Printer = ary[0];
            // int.Parse throws on a non-numeric port, so "host:abc" fails the constructor; with
            // more than one colon, only the first two parts are used.
            Port = int.Parse(ary[1]);
        }
        else
        {
            Printer = printer;
            Port = DefaultPort;
        }

        Queue = DefaultQueue;
        User = DefaultUser;
        JobId = 0;
    }

    public async Task<bool> ConnectAsync()
    {
        try
        {
            // When the token fires, WaitAsync throws, the catch logs it, and Close releases the
            // half-made client so a later ConnectAsync starts fresh.
            using var cts = new CancellationTokenSource(ConnectTimeout);
            _client = new TcpClient();
            await _client.ConnectAsync(Printer, Port).WaitAsync(cts.Token);
            _stream = _client.GetStream();
            _stream.ReadTimeout = WriteTimeout;
            _stream.WriteTimeout = WriteTimeout;
        }
        catch (Exception ex)
        {
            _logger.LogError("error connecting to printer: " + ex.Message);
            Close();
            return false;
        }

        return true;
    }

    public void Close()
    {
        try
        {
            // Shutdown is tried only on a connected socket; the finally still disposes both
            // objects and nulls the fields, so repeated calls do nothing harmful.
            if (_client is not null && _client.Connected)
            {
                _client.Client.Shutdown(SocketShutdown.Both);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("error closing connection: " + ex.Message);
        }
        finally
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            Close();
            _disposed = true;
        }
    }

    public async Task<LinePrinterResult> SendAsync(string fileName)
    {
        try
        {
            // Any exception from the inner send, not only a failed file read, also ends up here
            // and is reported as FileError.
            return await SendAsync(File.ReadAllBytes(fileName), fileName);
        }
        catch (Exception ex)
        {
            _logger.LogError("error sending to socket: " + ex.Message);
        }
        return LinePrinterResult.FileError;
    }

    public async Task<LinePrinterResult> SendAsync(byte[] data, string fileName)
    {
        // Only the bare file name goes into the N line, not the local directory.
        fileName = Path.GetFileName(fileName);
        var jobId = GetJobId();
        var hostname = Dns.GetHostName();
        // With job 7 on host "pc1" the names are "dfA007pc1" and "cfA007pc1"; D3 pads the number
        // to three digits.
        string dName = $"dfA{jobId:D3}{hostname}";
        string cName = $"cfA{jobId:D3}{hostname}";
        // Control lines give the host, user, the file to print as text, the file to remove after
        // printing, and the displayed name.
        string controlFile = $"H{hostname}\nP{User}\nf{dName}\nU{dName}\nN{fileName}\n";
        
        // At the top level 0x02 opens a receive-job for the queue; once acknowledged, the next
        // 0x02 is the receive-control-file subcommand.
        bool success = await SendCommand(0x02, Queue);
        if (!success)
        {
            return LinePrinterResult.QueueCommandError;
        }

        // The declared count is the control file's UTF-8 byte length, matching the bytes sent.
        success = await SendCommand(0x02, Encoding.UTF8.GetByteCount(controlFile).ToString() + " " + cName);
        if (!success)
        {
            return LinePrinterResult.ControlCommandError;
        }

        // A command value of -1 sends no command byte; no newline is added because the control
        // file already ends with one, and the zero byte marks its end.
        success = await SendCommand(-1, controlFile, false, true);
        if (!success)
        {
            return LinePrinterResult.ControlFileError;
        }

        // 0x03 is the receive-data-file subcommand, declaring the data's byte count and file name.
        success = await SendCommand(0x03, data.Length.ToString() + " " + dName);
        if (!success)
        {
            return LinePrinterResult.ReceiveFileCommandError;
        }

        int offset = 0;
        while (offset < data.Length)
        {
            int count = Math.Min(4096, data.Length - offset);
            await _stream!.WriteAsync(data, offset, count);
            offset += count;
        }

        // The zero byte after the data marks its end, and the printer acknowledges only after it.
        _stream!.WriteByte(0);
        await _stream.FlushAsync();
        success = await ReadAckAsync();
        if (!success)
        {
            return LinePrinterResult.ReceiveFileError;
        }

        return LinePrinterResult.Ok;
    }

    /// <summary>
    /// Builds the whole frame in memory and writes it at once; BinaryWriter writes the char '\n' as
    /// one UTF-8 byte. If ConnectAsync was not called or failed, the null stream throws here and
    /// the command reports false.
    /// </summary>
    private async Task<bool> SendCommand(int command, string text, bool lf = true, bool term = false)
    {
        try
        {
            using var stream = new MemoryStream();
            await using var writer = new BinaryWriter(stream);
            if (command >= 0)
            {
                writer.Write((byte)command);
            }

            writer.Write(Encoding.UTF8.GetBytes(text));
            if (lf)
            {
                writer.Write('\n');
            }

            if (term)
            {
                writer.Write((byte)0);
            }

            await _stream!.WriteAsync(stream.ToArray());
            await _stream.FlushAsync();
            return await ReadAckAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError("error sending command to printer: " + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Counts 1 to 999 and then wraps to 0, so the first job is 1 and numbers repeat every 1000
    /// jobs.
    /// </summary>
    private int GetJobId()
    {
        JobId++;
        JobId %= 1000;
        return JobId;
    }

    /// <summary>
    /// A zero first byte means acknowledged. A read that returns no bytes, or that gets nothing
    /// within WriteTimeout, is taken as failure.
    /// </summary>
    private async Task<bool> ReadAckAsync()
    {
        byte[] buffer = new byte[4];
        using var cts = new CancellationTokenSource(WriteTimeout);
        int read;
        try
        {
            // Up to four bytes are read, but only the first is checked.
            read = await _stream!.ReadAsync(buffer.AsMemory(0, 4), cts.Token);
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        return read > 0 && buffer[0] == 0;
    }
}
