/*
 * Runs an external program or PowerShell script on a given file and waits for it up to a time
 * limit. StartAsync splits a configured command line, places the file argument, builds the start
 * information and runs it through ProcessEx.RunAsync. Errors and timeouts are logged, never
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Integration.Service.Extensions;
using Microsoft.Extensions.Logging;
using RunProcessAsTask;

namespace GartaRix.Integration.Service
{
    public class ProcessLauncher
    {
        private readonly ILogger? _logger;

        public ProcessLauncher(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Without a logger, nothing is logged.
        /// </summary>
        public ProcessLauncher()
            : this(null)
        {
        }

        public async Task StartAsync(string fileName, string fileParam, TimeSpan? timeout = default)
        {
            if (string.IsNullOrEmpty(fileName)) return;

            try
            {
                var args = new List<string>();
                var found = false;
                // fileName may hold a whole command line: the first token is the program and the
                // rest are arguments. A '%1' argument is replaced by fileParam; without one,
                // fileParam is appended last. Example: 'run.ps1 -in %1' with 'job.spl' gives
                // program run.ps1 and arguments -in and job.spl, each passed through ToQuoted.
                var parts = LineParser.Parse(fileName).ToArray();
                if (parts.Length > 1)
                {
                    for (int i = 1; i < parts.Length; i++)
                    {
                        if (parts[i] == "%1")
                        {
                            parts[i] = fileParam;
                            found = true;
                        }
                        args.Add(parts[i].ToQuoted());
                    }
                    fileName = parts[0];
                }

                if (!found)
                {
                    args.Add(fileParam.ToQuoted());
                }

                // Quotes are removed so a quoted script path still matches '.ps1'.
                var ext = Path.GetExtension(fileName).ToLower().Replace("\"", "");

                if (_logger is { })
                {
                    // With Debug enabled the full argument list is logged, still at Information
                    // level; otherwise only the program is logged.
                    if (_logger.IsEnabled(LogLevel.Debug))
                        _logger.LogInformation("launching: " + fileName + " " + string.Join(' ', args));
                    else
                        _logger.LogInformation("launching: " + fileName);
                }

                ProcessStartInfo startInfo;
                if (ext == ".ps1")
                {
                    // Scripts run through powershell.exe on Windows and pwsh elsewhere, with the
                    // script path after -file and the collected arguments after it.
                    var what = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "powershell.exe" : "pwsh";
                    startInfo = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        FileName = what,
                        Arguments = $"-NoProfile -ExecutionPolicy unrestricted -file {fileName.ToQuoted()} {string.Join(' ', args)}"
                    };
                }
                else
                {
                    startInfo = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        FileName = fileName,
                        Arguments = string.Join(' ', args)
                    };
                }

                try
                {
                    // The limit defaults to five minutes; when the token fires, the cancellation
                    // is caught and logged below.
                    using (var cts = new CancellationTokenSource(timeout ?? TimeSpan.FromMinutes(5)))
                    {
                        await ProcessEx.RunAsync(startInfo, cts.Token);
                    }
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogError("process launcher timeout (" + Path.GetFileName(startInfo.FileName) + "): " + e.Message);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError("process launcher: " + e.Message);
            }
        }
    }
}
