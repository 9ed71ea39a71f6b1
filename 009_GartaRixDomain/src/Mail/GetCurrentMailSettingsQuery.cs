using GartaRix.Data.Mapping.Attributes;
using GartaRix.Data.Queries;
using System.Linq.Expressions;

namespace GartaRix.Domain.Mail;

/// <summary>
/// MailSettings are associated to multiple tables; this is a throwaway query to get the mail settings we need for the current enviorment
/// </summary>
[Table("EFaxSettings")]
public class MailSettings
{
    /// <summary>
    /// The SMTP host
    /// </summary>
    [Column("MailServerAddress")]
    public string? Host { get; set; }

    /// <summary>
    /// The SMTP server port
    /// </summary>
    [Column("MailServerPort")]
    public int Port { get; set; }

    /// <summary>
    /// The SMTP username
    /// </summary>
    [Column("MailServerUsername")]
    public string? Username { get; set; }

    /// <summary>
    /// The SMTP passworrd
    /// </summary>
    [Column("MailServerPassword")]
    public string? Password { get; set; }

    /// <summary>
    /// If the connection to SMTP should be SSL
    /// </summary>
    [Column("UseSSL")]
    public bool UseSsl { get; set; }

    /// <summary>
    /// The system email address
    /// </summary>
    public string? ManagementEmailAddress { get; set; }

    /// <summary>
    /// The system email from display name
    /// </summary>
    public string? ManagementAlertFromName { get; set; }
}

/// <summary>
/// Picks the EFaxSettings row flagged CurrentSettings = 1; passing null for the column list leaves
/// column selection to SelectQuery.
/// </summary>
internal class GetCurrentMailSettingsQuery : SelectQuery<MailSettings>
{
    /// <inheritdoc/>
    protected override string Where => "CurrentSettings = 1";

    public GetCurrentMailSettingsQuery() : base((IEnumerable<Expression<Func<MailSettings, object>>>?)null)
    {
    }
}
