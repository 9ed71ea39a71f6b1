using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Sets the password of the one configuration row; Password is already protected.
    /// </summary>
    public class ProfileUpdatePasswordQuery : DmlSqlQuery<ServiceConfiguration>
    {
        public string Password { get; set; }
        public override string CommandText => $"UPDATE {Table} SET Password = @Password";
        public override object CommandParameters => new { Password };
    }
}
