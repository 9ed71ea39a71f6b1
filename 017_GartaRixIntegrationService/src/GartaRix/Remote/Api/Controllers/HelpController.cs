/*
 * MVC controller for authorized help pages: Index and ChangeLog render their views with no model,
 * while About collects host, operating system, runtime and process memory figures into a
 * dictionary of labels and strings for its view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Remote.Api.Controllers
{
    /// <summary>
    /// Set on the class, so every action here requires an authorized user.
    /// </summary>
    [Authorize]
    public class HelpController : Controller
    {
        #region Actions

        public IActionResult Index()
        {
            return View();
        }

        public IActionResult About()
        {
            // Dictionary.Add throws on a duplicate key, so each label added below must stay
            // unique.
            AboutViewModel model = new AboutViewModel() { Details = new Dictionary<string, string>() };
            string platform = string.Empty;
            // Checked in order, first match wins; if none match, platform stays empty and no
            // suffix is added.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
            {
                platform = "FreeBSD";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                platform = "Linux";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                platform = "OSX";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                platform = "Windows";
            }

            // add parenthesis to platform if populated
            if (!string.IsNullOrEmpty(platform))
            {
                // On Linux, for example, this gives " (Linux)", appended to the OS version string.
                platform = $" ({platform})";
            }

            // add available info to about view model
            model.Details.Add("Machine Name", Environment.MachineName);
            model.Details.Add("Operating System Version", $"{Environment.OSVersion}{platform}");
            model.Details.Add("Operating System", RuntimeInformation.OSDescription);
            model.Details.Add("Processors", Environment.ProcessorCount.ToString());
            model.Details.Add("Processor Architecture", RuntimeInformation.ProcessArchitecture.ToString());
            model.Details.Add("Runtime Identifier", RuntimeInformation.RuntimeIdentifier);
            model.Details.Add("Runtime Version", RuntimeInformation.FrameworkDescription);
            // Null when there is no entry assembly or it lacks the attribute; the null is stored
            // as the value.
            model.Details.Add("Framework", Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Runtime.Versioning.TargetFrameworkAttribute>()?.FrameworkName);
            // Byte counts use the current culture's group separators, e.g. 123456789 becomes
            // "123,456,789" in en-US.
            model.Details.Add("Allocated Memory", $"{Process.GetCurrentProcess().WorkingSet64:N0}");
            model.Details.Add("Virtual Memory", $"{Process.GetCurrentProcess().VirtualMemorySize64:N0}");

            // render view
            return View(model);
        }

        /// <summary>
        /// Renders the change log in a formatted html output.
        /// </summary>
        public IActionResult ChangeLog()
        {
            return View();
        }

        #endregion
    }
}
