using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Sets the user name and email of the one configuration row.
    /// </summary>
    public class ProfileUpdateQuery : DmlSqlQuery<ServiceConfiguration>
    {
        public string User { get; set; }
        public string Email { get; set; }
        public override string CommandText => $"UPDATE {Table} SET UserName = @User, Email = @Email";
        public override object CommandParameters => new { User, Email };
    }
}
