/*
 * Account data returned by GetFaxAccount from the accounts endpoint; CreatedOn is nullable, so it
 * stays null when the reply omits it.
 */
using System;

namespace GartaRix.Client
{
    /// <summary>
    /// The fax account the credentials belong to.
    /// </summary>
    public class FaxAccount
    {
        public string Account { get; set; }
        public string Name { get; set; }
        public int AccountId { get; set; }
        public int Ports { get; set; }
        public bool Enabled { get; set; }
        public string[] Features { get; set; }
        public int Numbers { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
