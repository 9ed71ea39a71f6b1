/*
 * Defines the configuration tree the service reads, with Settings at the root and one nested
 * object per section: defaults, email, SMTP, print services and spooler, SFTP, LDAP, Epic, PDF,
 * alerts, time stamping and queues. Most types are plain property bags. The few helpers are the
 * HasCredentials-style flags and the Clone methods on Queue and Notification. Queue.Clone gives a
 * copy with its own Notifications list of cloned entries, while other reference members such as
 * Webhooks stay shared with the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GartaRix.Client.FormsRecognizer;
using GartaRix.Imaging.Pdf;
using iText.Layout.Properties;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using MailKit.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// One notification entry on a queue: its type and condition, a print format and form, and a
    /// path with a pattern.
    /// </summary>
    public class Notification
    {
        public NotificationType Type { get; set; }
        public NotificationCondition Condition { get; set; }
        public PrintFormat Format { get; set; }
        public PrintForm Form { get; set; }
        public string Path { get; set; }
        public string Pattern { get; set; }

        /// <summary>
        /// Shallow copy: each property value is copied as is, so reassigning a property on the copy
        /// leaves the source unchanged.
        /// </summary>
        public Notification Clone()
        {
            return MemberwiseClone() as Notification;
        }
    }

    /// <summary>
    /// A URL to call, a Validate flag, optional user and password, and extra headers.
    /// </summary>
    public class Webhook
    {
        public string Url { get; set; }
        public bool Validate { get; set; }
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// True when either User or Password is non-empty. For example, a user with an empty
        /// password still counts as having credentials.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrEmpty(User) || !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Has no initializer, so it stays null unless it is set.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
    }

    /// <summary>
    /// Settings for one queue: its path and type, a PreExec string, attachment and data file
    /// formats, and its notifications and webhooks.
    /// </summary>
    public class Queue
    {
        public string Path { get; set; }
        public QueueType Type { get; set; }
        public string PreExec { get; set; }
        public AttachmentFormat AttachmentFormat { get; set; }
        public DataFileFormat DataFileFormat { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new Queue has a non-null Notifications list unless null is
        /// assigned later.
        /// </summary>
        public List<Notification> Notifications { get; set; } = new List<Notification>();
        public List<Webhook> Webhooks { get; set; }

        /// <summary>
        /// Makes a shallow copy first, then gives the copy a new list of cloned notifications.
        /// Editing the copy's notifications therefore leaves the source's untouched.
        /// </summary>
        public Queue Clone()
        {
            var clone = MemberwiseClone() as Queue;

            // When Notifications is null, this step is skipped and the copy keeps the null that
            // MemberwiseClone already copied.
            if (Notifications != null) 
            {
                clone.Notifications = new List<Notification>();

                foreach (var notification in Notifications)
                {
                    clone.Notifications.Add(notification.Clone());
                }
            }

            return clone;
        }
    }

    /// <summary>
    /// Holds values under the same names as JobInfo's LocalId, CallerId, Tag and TZ.
    /// </summary>
    public class Defaults
	{
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public string Tag { get; set; }
        public string TZ { get; set; }
    }

    /// <summary>
    /// Email section with server, port and a MailKit SecureSocketOptions value, a
    /// NotificationCondition, and an AllowInvalid flag. It holds both user/password fields and
    /// OAuth2 client fields, plus the UseOAuth2 flag.
    /// </summary>
    public class EmailSettings
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public SecureSocketOptions Options { get; set; }
        public NotificationCondition Condition { get; set; }
        public bool AllowInvalid { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public bool UseOAuth2 { get; set; }
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// SMTP server section: enabled flag, host, credentials, ports, certificate file and password,
    /// tag, email domains, default cover page, relay flag, and allowed hosts as one string.
    /// </summary>
    public class SmtpSettings
    {
        public bool Enabled { get; set; }
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Uses the same rule as Webhook.HasCredentials: a non-empty User or Password is enough.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrEmpty(User) || !string.IsNullOrEmpty(Password);
        /// <summary>
        /// Stored as an array here. SmtpViewModel adds PortText and EmailDomainText strings next to
        /// Ports and EmailDomains.
        /// </summary>
        public int[] Ports { get; set; }
        public string CertificatePath { get; set; }
        public string CertificatePassword { get; set; }
        public string Tag { get; set; }
        public string[] EmailDomains { get; set; }
        public string DefaultCoverPage { get; set; }
        public bool RelayServer { get; set; }
        public string AllowedHosts { get; set; }
    }

    /// <summary>
    /// Print spooler section: enabled flag, path, retry count, retry delay as a TimeSpan, and an
    /// email address.
    /// </summary>
    public class PrintSpoolerSettings
    {
        public bool Enabled { get; set; }
        public string Path { get; set; }
        public int PrintRetryCount { get; set; }
        public TimeSpan PrintRetryDelay { get; set; }
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// SFTP section: enabled flag, host, port, path, user, password and certificate path.
    /// </summary>
    public class SftpSettings
    {
        public bool Enabled { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string CertificatePath { get; set; }
    }

    public class PrinterSettings
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// One print service: printer type, enabled flag, port and its printers. Settings holds an
    /// array of these.
    /// </summary>
    public class PrintServiceSettings
    {
        public PrinterType Type { get; set; }
        public bool Enabled { get; set; }
        public int Port { get; set; }
        public List<PrinterSettings> Printers { get; set; }
    }

    /// <summary>
    /// Alert section: enabled flag, a ServiceAlertType level, an email address and webhooks. The
    /// ServiceAlert rows use the same ServiceAlertType.
    /// </summary>
    public class AlertSettings
    {
        public bool Enabled { get; set; }
        public ServiceAlertType Level { get; set; }
        public string EmailAddress { get; set; }
        public List<Webhook> Webhooks { get; set; }
    }

    /// <summary>
    /// LDAP section: server URL, SSL flag, domain, DN, user and password, and the names of a fax
    /// attribute and a mail attribute.
    /// </summary>
    public class LdapSettings
    {
        public bool Enabled { get; set; }
        public string ServerUrl { get; set; }
        public bool UseSSL { get; set; }
        public string Domain { get; set; }
        public string DN { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string FaxAttribute { get; set; }
        public string MailAttribute { get; set; }
    }

    /// <summary>
    /// Holds a main User/Password pair and a separate callback pair. Each pair has a flag that is
    /// true when either of its two values is non-empty.
    /// </summary>
    public class EpicSettings 
    {
        public string ClientId { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string CallbackUser { get; set; }
        public string CallbackPassword { get; set; }
        public bool HasCredentials => !string.IsNullOrEmpty(User) || !string.IsNullOrEmpty(Password);
        public bool HasCallbackCredentials => !string.IsNullOrEmpty(CallbackUser) || !string.IsNullOrEmpty(CallbackPassword);
    }

    /// <summary>
    /// One time stamp cell: text, float size, color string, alignment, font name and padding.
    /// </summary>
    public class TimeStampCell
    {
        public string Text { get; set; }
        public float Size { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// The using alias at the top makes this TextAlignment
        /// iText.Layout.Properties.TextAlignment.
        /// </summary>
        public TextAlignment Alignment { get; set; }
        public string Font { get; set; }
        public int Padding { get; set; }
    }

    /// <summary>
    /// Time stamper section: enabled flag, page selection, alignment, border flag and color, and
    /// the cells. Cells starts as an empty list.
    /// </summary>
    public class TimeStamperSettings
    {
        public bool Enabled { get; set; }
        public TimeStampPages Pages { get; set; }
        public TextAlignment Alignment { get; set; }
        public bool Border { get; set; }
        public string BorderColor { get; set; }
        public IList<TimeStampCell> Cells { get; set; } = new List<TimeStampCell>();
    }

    /// <summary>
    /// A keyword dictionary with an IgnoreCase flag. Keywords is null unless set.
    /// </summary>
    public class PdfSettings
    {
        public bool IgnoreCase { get; set; }
        public IDictionary<string, string> Keywords { get; set; }
    }

    /// <summary>
    /// Root settings: service URL, API key, service id, network timeout, and dialing, redial and
    /// routing options. Template, cover page and key paths come next, then one property per
    /// section. None of the section properties is initialized, so any that is not set stays null.
    /// </summary>
    public class Settings
    {
        public string ServiceUrl { get; set; }
        public string ApiKey { get; set; }
        /// <summary>
        /// Because this is an int, it is 0 when unset. The Outbox count and list queries treat a
        /// ServiceId of 0 as no service filter.
        /// </summary>
        public int ServiceId { get; set; }
        public TimeSpan NetworkTimeout { get; set; }
        public int DialAttempts { get; set; }
        public bool ConcurrentCalls { get; set; }
        public TimeSpan RedialDelay { get; set; }
        public bool RedialOnError { get; set; }
        public int RoutingDigits { get; set; }
        public string TemplatePath { get; set; }
        public string DefaultCoverPage { get; set; }
        public string KeysFolder { get; set; }
        public Defaults Defaults { get; set; }
        public EmailSettings Email { get; set; }
        public SmtpSettings SmtpServer { get; set; }
        public PrintServiceSettings[] PrintServices { get; set; }
        public PrintSpoolerSettings PrintSpooler { get; set; }
        public SftpSettings Sftp { get; set; }
        public LdapSettings Ldap { get; set; }
        public EpicSettings Epic { get; set; }
        public PdfSettings Pdf { get; set; }
        public AlertSettings Alerts { get; set; }
        public TimeStamperSettings TimeStamper { get; set; }
        public IList<string> JobProcessors { get; set; }
        public IList<Queue> Queues { get; set; }
    }
}
