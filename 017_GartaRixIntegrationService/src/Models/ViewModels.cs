/*
 * Defines the models passed to and from the web pages. These include paged lists of outbox, sent,
 * inbox, route and alert items, and forms for login, profile, routes, test email and restart.
 * Settings pages reuse Queue, Defaults and SmtpSettings. Input checks come from DataAnnotations
 * attributes on the form models; the rest are plain property bags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace GartaRix.Integration.Service.Models
{
    public class AboutViewModel
    {
        public Dictionary<string, string> Details { get; set; }
    }

    /// <summary>
    /// Counts and state for the activity page plus one page of Outbox items. Page and TotalPages
    /// place that page within the whole list.
    /// </summary>
    public class ActivityViewModel
    {
        public int Count { get; set; }
        public int Channels { get; set; }
        public int Pending { get; set; }
        public int Active { get; set; }
        public int PrintJobs { get; set; }
        public int Hold { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        public string TZ { get; set; }
        public OnlineState OnlineState { get; set; }
        public IEnumerable<Outbox> OutboxItems { get; set; }
    }
    
    /// <summary>
    /// Both User and Password must be present. IsPersistent is an unvalidated flag.
    /// </summary>
    public class LoginViewModel
    {
        [Required]
        public string User { get; set; }
        [Required]
        public string Password { get; set; }
        public bool IsPersistent { get; set; }
    }

    /// <summary>
    /// User is required and must have at least 5 characters.
    /// </summary>
    public class ProfileViewModel
    {
        [Required(ErrorMessage = "Name is required.")]
        [MinLength(5)]
        public string User { get; set; }
        /// <summary>
        /// MinLength lets a null value pass, so Password may be left empty. When it is given, it
        /// needs at least 8 characters.
        /// </summary>
        [MinLength(8, ErrorMessage = "Minimum password length is 8.")]
        public string Password { get; set; }
        /// <summary>
        /// Compare requires this to equal Password. For example, "secret12" against "secret13"
        /// passes the length check but fails Compare.
        /// </summary>
        [MinLength(8, ErrorMessage = "Minimum password length is 8.")]
        [Compare("Password", ErrorMessage = "The passwords do not match.")]
        public string ConfirmPassword { get; set; }
        /// <summary>
        /// EmailAddress lets a null value pass, so Email is optional. When it is given, it must
        /// look like an address.
        /// </summary>
        [EmailAddress(ErrorMessage = "Invalid email address.")]
        public string Email { get; set; }
    }

    public class OutboundTransactionsViewModel
    {
        public IEnumerable<SentItem> SentItems { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        public string TZ { get; set; }
    }

    public class InboundTransactionsViewModel
    {
        public IEnumerable<Inbox> InboxItems { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        public string TZ { get; set; }
    }

    /// <summary>
    /// Form carrying only the required Id of the route to delete.
    /// </summary>
    public class RouteDeleteViewModel
    {
        [Required]
        public string Id { get; set; }
    }

    /// <summary>
    /// Form for one route. Id and Path are required; type, format, form, enabled flag, creation
    /// time and OriginalId are not checked.
    /// </summary>
    public class RouteViewModel
    {
        [Required]
        public string Id { get; set; }
        public string Description { get; set; }
        public NotificationType Type { get; set; }
        [Required]
        public string Path { get; set; }
        public PrintFormat Format { get; set; }
        public PrintForm Form { get; set; }
        public bool Enabled { get; set; }
        public DateTime CreatedOn { get; set; }
        public string OriginalId { get; set; }
    }

    /// <summary>
    /// A page of Route items with its position: Page out of TotalPages.
    /// </summary>
    public class RoutesViewModel
    {
        public IEnumerable<Route> Routes { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
    }

    public class AlertsViewModel
    {
        public IEnumerable<ServiceAlert> Alerts { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        public string TZ { get; set; }
    }

    /// <summary>
    /// Outbound page model: a Queue plus the Settings dial attempts, redial delay and concurrent
    /// calls values.
    /// </summary>
    public class OutboundViewModel
    {
        public Queue Queue { get; set; }
        public int DialAttempts { get; set; }
        public TimeSpan RedialDelay { get; set; }
        public bool ConcurrentCalls { get; set; }
    }

    /// <summary>
    /// Inbound page model: a Queue plus the Settings routing digit count.
    /// </summary>
    public class InboundViewModel
    {
        public Queue Queue { get; set; }
        public int RoutingDigits { get; set; }
    }

    /// <summary>
    /// General page model holding the same-named Settings fields and its Defaults.
    /// </summary>
    public class GeneralViewModel
    {
        public string ServiceUrl { get; set; }
        public string ApiKey { get; set; }
        public TimeSpan NetworkTimeout { get; set; }
        public string TemplatePath { get; set; }
        public Defaults Defaults { get; set; }
    }

    /// <summary>
    /// Extends SmtpSettings with two string fields named for the Ports and EmailDomains arrays.
    /// </summary>
    public class SmtpViewModel : SmtpSettings
    {
        public string PortText { get; set; }
        public string EmailDomainText { get; set; }
    }

    public class TestEmailViewModel
    {
        /// <summary>
        /// MailTo must be present and must pass the EmailAddress check.
        /// </summary>
        [Required]
        [EmailAddress]
        public string MailTo { get; set; }
    }

    /// <summary>
    /// Restart choices and the chosen one. Selected is an int, the same type as RestartOption.Id.
    /// </summary>
    public class RestartServiceViewModel
    {
        public List<RestartOption> Options { get; set; }
        public int Selected { get; set; }
    }

    public class RestartOption
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
