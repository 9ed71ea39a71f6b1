/*
 * Serves the admin settings pages. Each GET copies one section of the shared Settings object into
 * a view model and unprotects any stored secrets with the data protector for display. Each
 * matching POST checks ModelState, writes the posted values back into that same object,
 * re-protects the secrets and passes the object to Tools.UpdateSettings. Settings is read once
 * from IOptionsMonitor.CurrentValue when the controller is built, so POSTs change that instance in
 * place. Profile and password changes go to the ServiceConfiguration repository instead, and a
 * password change also raises an alert. The test email, profile and restart actions return modal
 * partial views instead of full pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GartaRix.Data;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Models.DmlQueries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GartaRix.Integration.Service.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user. AutoValidateAntiforgeryToken makes each POST below
    /// reject requests that lack a valid antiforgery token.
    /// </summary>
    [Authorize]
    [AutoValidateAntiforgeryToken]
    public class SettingsController : Controller
    {
        private readonly ILogger<SettingsController> _logger;
        private readonly IAsyncRepository<ServiceConfiguration> _config;
        private readonly ServiceAlertNotifier _alertNotifier;
        /// <summary>
        /// The options instance taken at construction; POST actions edit its fields directly before
        /// handing it to Tools.UpdateSettings.
        /// </summary>
        private readonly Settings _settings;
        /// <summary>
        /// Secret fields such as passwords, keys and client secrets are held in _settings in
        /// protected form and pass through this protector in both directions.
        /// </summary>
        private readonly IDataProtector _protector;
        /// <summary>
        /// For 1 and 5 the option Id is also the restart delay in minutes; 0 ("Now") ends up as a
        /// two second wait in RestartService.
        /// </summary>
        private readonly List<RestartOption> _options;

        public SettingsController(ILogger<SettingsController> logger, IAsyncRepository<ServiceConfiguration> config, IAsyncRepository<ServiceAlert> alerts, IOptionsMonitor<Settings> settings, IDataProtectionProvider provider)
        {
            _logger = logger;
            _settings = settings.CurrentValue;
            _config = config;
            // Only data protected under this same purpose string can be unprotected again, so
            // stored secrets depend on it staying unchanged.
            _protector = provider.CreateProtector("Eris.Service");
            // The notifier shares the logger, protector and settings with the controller; Profile
            // uses it to record password changes.
            _alertNotifier = new ServiceAlertNotifier(_logger, alerts, _protector, _settings);
            _options = new List<RestartOption>() 
            { 
                new RestartOption { Id = 0, Name = "Now" },
                new RestartOption { Id = 1, Name = "1 Minute" },
                new RestartOption { Id = 5, Name = "5 Minutes" }
            };
            // Assigns the static Tools.Logger each time a controller is built, so Tools logs
            // through the most recently constructed controller's logger.
            Tools.Logger = _logger;
        }

        //
        // GET: /Settings/General
        public IActionResult General()
        {
            // Defaults is copied into a new object field by field, so edits to the view model do
            // not reach _settings.Defaults.
            GeneralViewModel model = new()
            {
                ServiceUrl = _settings.ServiceUrl,
                NetworkTimeout = _settings.NetworkTimeout,
                ApiKey = _protector.TryUnprotect(_settings.ApiKey),
                Defaults = new Defaults
                {
                    CallerId = _settings.Defaults.CallerId,
                    LocalId = _settings.Defaults.LocalId,
                    Tag = _settings.Defaults.Tag,
                    TZ = _settings.Defaults.TZ
                }
            };

            return View(model);
        }

        //
        // POST: /Settings/General
        [HttpPost]
        public IActionResult General(GeneralViewModel settings)
        {
            // When validation fails, nothing is saved and the form is shown again with the posted
            // values.
            if (this.ModelState.IsValid)
            {
                _settings.ServiceUrl = settings.ServiceUrl;
                // The key is shown in plain form on GET and protected again here before it is
                // stored.
                _settings.ApiKey = _protector.TryProtect(settings.ApiKey);
                _settings.NetworkTimeout = settings.NetworkTimeout;
                _settings.Defaults.CallerId = settings.Defaults.CallerId;
                _settings.Defaults.LocalId = settings.Defaults.LocalId;
                _settings.Defaults.Tag = settings.Defaults.Tag;
                _settings.Defaults.TZ = settings.Defaults.TZ;
                Tools.UpdateSettings(_settings, null);
            }
            // Returns the posted model, so the page shows what the user entered rather than a
            // fresh read of _settings.
            return View(settings);
        }

        //
        // GET: /Settings/Outbound
        public IActionResult Outbound()
        {
            // Uses the first queue whose Type is Send; any later Send queues are ignored here.
            Queue queue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Send);
            OutboundViewModel model = new OutboundViewModel
            {
                Queue = queue.Clone()
            };

            // A null list stays null, and a list with two or more entries gets no blank row.
            if (model.Queue.Notifications != null && model.Queue.Notifications.Count < 2)
            { // add blank notification for editing
                model.Queue.Notifications.Add(new Notification());
            }

            // These call limits live on Settings itself rather than on the queue, so they are
            // copied separately.
            model.ConcurrentCalls = _settings.ConcurrentCalls;
            model.DialAttempts = _settings.DialAttempts;
            model.RedialDelay = _settings.RedialDelay;
            return View(model);
        }

        //
        // POST: /Settings/Outbound
        [HttpPost]
        public IActionResult Outbound(OutboundViewModel model)
        {
            if (this.ModelState.IsValid)
            {
                // The loop goes by index so that the matching queue inside _settings.Queues is
                // changed, not a copy.
                for (int i = 0; i < _settings.Queues.Count; i++)
                {
                    if (_settings.Queues[i].Type == QueueType.Send)
                    {
                        _settings.Queues[i].Path = model.Queue.Path;
                        // Rebuilds the list from the form. Rows with an empty path are dropped and
                        // the rest are trimmed, so the rows " out " and "" become one notification
                        // with path "out".
                        _settings.Queues[i].Notifications = new List<Notification>();
                        foreach (var notify in model.Queue.Notifications)
                        {
                            if (!string.IsNullOrEmpty(notify.Path))
                            {
                                _settings.Queues[i].Notifications.Add(new Notification
                                {
                                    Type = notify.Type,
                                    Condition = notify.Condition,
                                    Path = notify.Path.Trim(),
                                    Pattern = notify.Pattern,
                                    Format = notify.Format
                                });
                            }
                        }
                        // Only the first Send queue is updated, which matches the queue the GET
                        // action shows.
                        break;
                    }
                }
                // These values are written even if no Send queue was found in the loop.
                _settings.ConcurrentCalls = model.ConcurrentCalls;
                _settings.DialAttempts = model.DialAttempts;
                _settings.RedialDelay = model.RedialDelay;
                Tools.UpdateSettings(_settings, null);
            }
            return View(model);
        }

        //
        // GET: /Settings/Inbound
        public IActionResult Inbound()
        {
            // Uses the first queue whose Type is Receive.
            Queue queue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Receive);
            InboundViewModel model = new InboundViewModel
            {
                Queue = queue.Clone()
            };

            if (model.Queue.Notifications != null && model.Queue.Notifications.Count < 2)
            { // add blank notification for editing
                model.Queue.Notifications.Add(new Notification());
            }

            // display the main queue path if not provided
            if (model.Queue.Notifications != null && (model.Queue.Notifications[0].Type == NotificationType.File) 
                && string.IsNullOrEmpty(model.Queue.Notifications[0].Path))
            {
                // Index 0 exists here because a non-null list with fewer than two entries has just
                // had a blank row added. The queue path becomes the hint shown in an empty first
                // File notification.
                ViewBag.Placeholder = model.Queue.Path;
            }

            model.RoutingDigits = _settings.RoutingDigits;
            return View(model);
        }

        //
        // POST: /Settings/Inbound
        [HttpPost]
        public IActionResult Inbound(InboundViewModel model)
        {
            if (this.ModelState.IsValid)
            {
                for (int i = 0; i < _settings.Queues.Count; i++)
                {
                    if (_settings.Queues[i].Type == QueueType.Receive)
                    {
                        _settings.Queues[i].Path = model.Queue.Path;
                        _settings.Queues[i].AttachmentFormat = model.Queue.AttachmentFormat;
                        // RoutingDigits is saved only when a Receive queue is found, because the
                        // assignment sits inside the loop.
                        _settings.RoutingDigits = model.RoutingDigits;
                        _settings.Queues[i].Notifications = new List<Notification>();
                        foreach (var notify in model.Queue.Notifications)
                        {
                            // The first row is always kept, and an empty path on it is replaced by
                            // the queue path; later rows are kept only if they have a path. With
                            // queue path "in" and two rows with empty paths, one notification with
                            // path "in" is stored.
                            if ((_settings.Queues[i].Notifications.Count == 0) || (!string.IsNullOrEmpty(notify.Path)))
                            {
                                _settings.Queues[i].Notifications.Add(new Notification
                                {
                                    Type = notify.Type,
                                    Condition = notify.Condition,
                                    Path = string.IsNullOrEmpty(notify.Path) ? _settings.Queues[i].Path : notify.Path.Trim(),
                                    Pattern = notify.Pattern,
                                    Format = notify.Format
                                });
                            }
                        }
                        // Stops after the first Receive queue, the one the GET action displays.
                        break;
                    }
                }
                model.RoutingDigits = _settings.RoutingDigits;
                Tools.UpdateSettings(_settings, null);
            }
            return View(model);
        }

        //
        // GET: /Settings/Email
        public IActionResult Email()
        {
            // Password, ClientId, TenantId and ClientSecret are stored protected and are
            // unprotected here for the form.
            EmailSettings settings = new EmailSettings
            {
                Server = _settings.Email.Server,
                Port = _settings.Email.Port,
                Options = _settings.Email.Options,
                Condition = _settings.Email.Condition,
                User = _settings.Email.User,
                Password = _protector.TryUnprotect(_settings.Email.Password),
                From = _settings.Email.From,
                UseOAuth2 = _settings.Email.UseOAuth2,
                ClientId = _protector.TryUnprotect(_settings.Email.ClientId),
                TenantId = _protector.TryUnprotect(_settings.Email.TenantId),
                ClientSecret = _protector.TryUnprotect(_settings.Email.ClientSecret),
            };
            return View(settings);
        }

        //
        // POST: /Settings/Email
        [HttpPost]
        public IActionResult Email(EmailSettings settings)
        {
            if (this.ModelState.IsValid)
            {
                _settings.Email.Server = settings.Server;
                _settings.Email.Port = settings.Port;
                _settings.Email.Options = settings.Options;
                _settings.Email.Condition = settings.Condition;
                _settings.Email.User = settings.User;
                // Each secret field is protected again before it is written back, matching the
                // four fields unprotected by the GET action.
                _settings.Email.Password = _protector.TryProtect(settings.Password);
                _settings.Email.From = settings.From;
                _settings.Email.UseOAuth2 = settings.UseOAuth2;
                _settings.Email.ClientId = _protector.TryProtect(settings.ClientId);
                _settings.Email.TenantId = _protector.TryProtect(settings.TenantId);
                _settings.Email.ClientSecret = _protector.TryProtect(settings.ClientSecret);
            }
            Tools.UpdateSettings(_settings, null);
            return View(settings);
        }

        //
        // GET: /Settings/TestEmail
        public IActionResult TestEmail()
        {
            TestEmailViewModel model = new TestEmailViewModel();
            // Returns an empty model inside the modal partial; the POST returns the same partial
            // with errors or the result.
            return PartialView("_TestEmailModalPartial", model);
        }

        //
        // POST: /Settings/TestEmail
        [HttpPost]
        public async Task<IActionResult> TestEmail(TestEmailViewModel model)
        {
            if (this.ModelState.IsValid)
            {
                // The mailer is built from the saved _settings, so the test uses the stored email
                // settings and not any unsaved form values.
                MailDocument mail = new MailDocument(_logger, _settings, _protector);
                MimeKit.MimeMessage mentry = new MimeKit.MimeMessage();
                // MimeKit's MailboxAddress.Parse throws on a malformed address rather than
                // returning a failure value.
                mentry.To.Add(MimeKit.MailboxAddress.Parse(model.MailTo));
                mentry.From.Add(MimeKit.MailboxAddress.Parse(_settings.Email.From));
                mentry.Subject = "Email Connection Test (ERIS)";
                mentry.Body = new MimeKit.TextPart(MimeKit.Text.TextFormat.Html)
                {
                    Text = "<p>This email message was automatically generated by your ERIS installation.</p>" +
                    "<p>If you received this message, your email settings are configured properly!<p>" +
                    $"<p>Generated on {DateTime.UtcNow.ToLocalTimeZone(_settings.Defaults.TZ):f}</p>" +
                    $"<p><sm>Copyright &copy; 2008-{DateTime.Now.Year}, GARTARIX&trade; &middot; All rights reserved.</sm></p>"
                };

                // A failed send is attached to the MailTo field, so the message appears beside it
                // in the modal.
                if (!await mail.SendMessage(mentry))
                {
                    this.ModelState.AddModelError("MailTo", "The message was not delivered, please check your settings and try again.");
                }
            }

            return PartialView("_TestEmailModalPartial", model);
        }

        //
        // GET: /Settings/Smtp
        public IActionResult Smtp()
        {
            SmtpViewModel model = new SmtpViewModel
            {
                Enabled = _settings.SmtpServer.Enabled,
                Host = _settings.SmtpServer.Host,
                Ports = _settings.SmtpServer.Ports,
                EmailDomains = _settings.SmtpServer.EmailDomains,
                User = _settings.SmtpServer.User,
                Password = _protector.TryUnprotect(_settings.SmtpServer.Password),
                Tag = _settings.SmtpServer.Tag,
                RelayServer = _settings.SmtpServer.RelayServer,
                AllowedHosts = _settings.SmtpServer.AllowedHosts,
                CertificatePath = _settings.SmtpServer.CertificatePath,
                CertificatePassword = _protector.TryUnprotect(_settings.SmtpServer.CertificatePassword)
            };

            // Ports are joined into one editable line: the ports 25 and 587 become "25, 587".
            // Empty or null lists leave PortText unset.
            if (_settings.SmtpServer.Ports != null && _settings.SmtpServer.Ports.Count() > 0)
            {
                model.PortText = string.Join(", ", _settings.SmtpServer.Ports);
            }

            if (_settings.SmtpServer.EmailDomains != null && _settings.SmtpServer.EmailDomains.Count() > 0)
            {
                model.EmailDomainText = string.Join(", ", _settings.SmtpServer.EmailDomains);
            }

            return View(model);
        }

        //
        // POST: /Settings/Smtp
        [HttpPost]
        public IActionResult Smtp(SmtpViewModel settings)
        {
            if (this.ModelState.IsValid)
            {
                // The port array gets one slot per comma-separated token, and then only the tokens
                // that parse are packed at the front.
                var ports = settings.PortText.Split(',');
                settings.Ports = new int[ports.Length];
                int ndx = 0;
                foreach (var port in ports)
                {
                    // A failed parse does not advance ndx, so the next valid port overwrites that
                    // slot. "25, x, 587" gives [25, 587, 0], and the unused last slot stays 0.
                    // int.TryParse accepts the surrounding spaces.
                    if (int.TryParse(port, out settings.Ports[ndx]))
                    {
                        ndx++;
                    }
                }

                // Every domain token is kept after trimming, including empty ones: " a.com, b.com"
                // becomes ["a.com", "b.com"].
                var domains = settings.EmailDomainText.Split(',');
                settings.EmailDomains = new string[domains.Length];
                ndx = 0;
                foreach (var domain in domains)
                {
                    settings.EmailDomains[ndx++] = domain.Trim();
                }

                _settings.SmtpServer.Enabled = settings.Enabled;
                _settings.SmtpServer.Host = settings.Host;
                _settings.SmtpServer.Ports = settings.Ports;
                _settings.SmtpServer.EmailDomains = settings.EmailDomains;
                _settings.SmtpServer.User = settings.User;
                // The password and certificate password are protected before storage, matching the
                // unprotect calls in the GET action.
                _settings.SmtpServer.Password = _protector.TryProtect(settings.Password);
                _settings.SmtpServer.Tag = settings.Tag;
                _settings.SmtpServer.RelayServer = settings.RelayServer;
                _settings.SmtpServer.AllowedHosts = settings.AllowedHosts;
                _settings.SmtpServer.CertificatePath = settings.CertificatePath;
                _settings.SmtpServer.CertificatePassword = _protector.TryProtect(settings.CertificatePassword);
                Tools.UpdateSettings(_settings, null);
            }
            return View(settings);
        }

        //
        // GET: /Settings/Ldap
        public IActionResult Ldap()
        {
            // Only the LDAP password is stored protected and needs unprotecting for display.
            LdapSettings settings = new LdapSettings
            {
                Enabled = _settings.Ldap.Enabled,
                ServerUrl = _settings.Ldap.ServerUrl,
                UseSSL = _settings.Ldap.UseSSL,
                Domain = _settings.Ldap.Domain,
                DN = _settings.Ldap.DN,
                User = _settings.Ldap.User,
                Password = _protector.TryUnprotect(_settings.Ldap.Password),
                FaxAttribute = _settings.Ldap.FaxAttribute,
                MailAttribute = _settings.Ldap.MailAttribute
            };
            return View(settings);
        }

        //
        // POST: /Settings/Ldap
        [HttpPost]
        public IActionResult Ldap(LdapSettings settings)
        {
            if (this.ModelState.IsValid)
            {
                _settings.Ldap.Enabled = settings.Enabled;
                _settings.Ldap.ServerUrl = settings.ServerUrl;
                _settings.Ldap.UseSSL = settings.UseSSL;
                _settings.Ldap.Domain = settings.Domain;
                _settings.Ldap.DN = settings.DN;
                _settings.Ldap.User = settings.User;
                // The password is protected again before it replaces the stored value.
                _settings.Ldap.Password = _protector.TryProtect(settings.Password);
                _settings.Ldap.FaxAttribute = settings.FaxAttribute;
                _settings.Ldap.MailAttribute = settings.MailAttribute;
                Tools.UpdateSettings(_settings, null);
            }
            return View(settings);
        }

        //
        // GET: /Settings/Sftp
        public IActionResult Sftp()
        {
            // Only the SFTP password is stored protected.
            SftpSettings settings = new SftpSettings
            {
                Enabled = _settings.Sftp.Enabled,
                Host = _settings.Sftp.Host,
                Path = _settings.Sftp.Path,
                Port = _settings.Sftp.Port,
                User = _settings.Sftp.User,
                Password = _protector.TryUnprotect(_settings.Sftp.Password),
                CertificatePath = _settings.Sftp.CertificatePath
            };
            return View(settings);
        }

        //
        // POST: /Settings/Sftp
        [HttpPost]
        public IActionResult Sftp(SftpSettings settings)
        {
            if (this.ModelState.IsValid)
            {
                _settings.Sftp.Enabled = settings.Enabled;
                _settings.Sftp.Host = settings.Host;
                _settings.Sftp.Path = settings.Path;
                _settings.Sftp.Port = settings.Port;
                _settings.Sftp.User = settings.User;
                _settings.Sftp.Password = _protector.TryProtect(settings.Password);
                _settings.Sftp.CertificatePath = settings.CertificatePath;
                Tools.UpdateSettings(_settings, null);
            }
            return View(settings);
        }

        //
        // GET: /Settings/Services
        public IActionResult Services()
        {
            // ClientId, Password and CallbackPassword are stored protected; User and CallbackUser
            // are stored as plain values.
            EpicSettings settings = new EpicSettings
            {
                ClientId = _protector.TryUnprotect(_settings.Epic.ClientId),
                User = _settings.Epic.User,
                Password = _protector.TryUnprotect(_settings.Epic.Password),
                CallbackUser = _settings.Epic.CallbackUser,
                CallbackPassword = _protector.TryUnprotect(_settings.Epic.CallbackPassword)
            };
            return View(settings);
        }

        //
        // POST: /Settings/Services
        [HttpPost]
        public IActionResult Services(EpicSettings settings)
        {
            if (this.ModelState.IsValid)
            {
                // The same three fields are protected again on save, so the form always works with
                // plain values.
                _settings.Epic.ClientId = _protector.TryProtect(settings.ClientId);
                _settings.Epic.User = settings.User;
                _settings.Epic.Password = _protector.TryProtect(settings.Password);
                _settings.Epic.CallbackUser = settings.CallbackUser;
                _settings.Epic.CallbackPassword = _protector.TryProtect(settings.CallbackPassword);
                Tools.UpdateSettings(_settings, null);
            }
            return View(settings);
        }

        //
        // GET: /Settings/Profile/
        public IActionResult Profile()
        {
            // load user profile
            var conf = _config.All().FirstOrDefault(); // there is only one record in this table
            // The profile view model is filled only with the user name and email; the password
            // fields start empty.
            ProfileViewModel model = new ProfileViewModel
            {
                User = conf.UserName,
                Email = conf.Email
            };
            return PartialView("_ProfileModalPartial", model);
        }

        //
        // POST: /Settings/Profile/
        [HttpPost]
        public async Task<IActionResult> Profile(ProfileViewModel model)
        {
            if (this.ModelState.IsValid)
            {
                // The password changes only when it is non-empty and equals ConfirmPassword.
                // Otherwise it is left as it is with no error, while the user name and email are
                // still saved.
                if (!string.IsNullOrEmpty(model.Password) && model.Password == model.ConfirmPassword)
                {
                    // The new password is protected before it is passed to the update query.
                    await _config.QueryAsync(new ProfileUpdatePasswordQuery
                    {
                        Password = _protector.TryProtect(model.Password)
                    });
                    string msg = $"The system password has been changed";
                    _logger.LogInformation(msg);
                    // Each password change is logged and also raised as a Warning alert tagged
                    // with this service's ServiceId.
                    await _alertNotifier.CreateAlertAsync(ServiceAlertType.Warning, msg, _settings.ServiceId);
                }

                // Runs whenever the model is valid, whether or not the password was changed.
                await _config.QueryAsync(new ProfileUpdateQuery
                {
                    User = model.User,
                    Email = model.Email
                });
            }
            return PartialView("_ProfileModalPartial", model);
        }

        //
        // GET: /Settings/RestartService/
        public IActionResult RestartService()
        {
            // Selected starts at 0, the "Now" option.
            RestartServiceViewModel model = new RestartServiceViewModel
            {
                Selected = 0,
                Options = _options
            };
            return PartialView("_RestartServiceModalPartial", model);
        }

        //
        // POST: /Settings/RestartService/
        [HttpPost]
        public IActionResult RestartService(RestartServiceViewModel model)
        {
            if (this.ModelState.IsValid)
            {
                _logger.LogInformation($"service restart requested");
                TimeSpan? delay = null;

                // Only 1 and 5 set a delay, in minutes. Any other value, including 0, leaves delay
                // null.
                switch (model.Selected)
                {
                    case 1:
                    case 5:
                        delay = TimeSpan.FromMinutes(model.Selected);
                        _logger.LogInformation($"service is shutting down in {model.Selected} minute(s)");
                        break;
                }
                // The task is started but not awaited, so the partial view is returned while the
                // wait runs in the background.
                Task.Factory.StartNew(async () =>
                {
                    // A null delay becomes two seconds; Selected 5 waits five minutes before
                    // Program.RestartService is called.
                    await Task.Delay(delay ?? TimeSpan.FromSeconds(2));
                    _logger.LogInformation($"service is shutting down now");
                    Program.RestartService();
                });
            }

            // Options can be null after the POST, so the fixed list is restored before the modal
            // is drawn again.
            if (model.Options == null)
            {
                model.Options = _options;
            }
            return PartialView("_RestartServiceModalPartial", model);
        }

    }
}
