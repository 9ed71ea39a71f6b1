using System;
using System.Linq;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace GartaRix.Integration.Service.Attributes
{
    /// <summary>
    /// Action constraint that only allows the action for a specified port to pass.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PortActionConstraint : ActionMethodSelectorAttribute
    {
        /// <summary>
        /// The constructor's port. Requests are matched against the configured IPP port
        /// (_configuredPort), which all instances share.
        /// </summary>
        private int _port;
        /// <summary>
        /// These flags are static, so every instance shares them. Settings are read once, on the
        /// first request, and later changes are not seen.
        /// </summary>
        private static bool _init;
        private static bool _enabled;
        private static int _configuredPort;

        /// <summary>
        /// Initializes an instance of the <see cref="PortActionConstraint"/> class.
        /// </summary>
        /// <param name="port">The port to allow.</param>
        public PortActionConstraint(int port)
        {
            _port = port;
        }

        /// <summary>
        /// Determines if the port in the current request matches the port
        /// in this instance. If they match, the action satisfies this constraint.
        /// </summary>
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            // If the lookup throws, the error is swallowed and _enabled stays false, so the action
            // never matches.
            if (!_init)
            {
                try
                {
                    var services = routeContext.HttpContext.RequestServices;
                    var mon = (IOptionsMonitor<Settings>)services.GetService(typeof(IOptionsMonitor<Settings>));
                    if(mon.CurrentValue != null)
                    {
                        var cfg = mon.CurrentValue.PrintServices.FirstOrDefault(p => p.Type == PrinterType.Ipp);
                        if(cfg != null)
                        {
                            _enabled = cfg.Enabled;
                            _configuredPort = cfg.Port;
                        }
                    }
                }
                catch
                {
                    // no handling
                }
                _init = true;
            }

            if (_enabled)
            {                
                // Host.Port is null when the Host header has no port, and null never equals _configuredPort.
                return routeContext.HttpContext.Request.Host.Port == _configuredPort;
            }
            // While IPP printing is disabled, this constraint rejects every request.
            return false;
        }
    }
}
