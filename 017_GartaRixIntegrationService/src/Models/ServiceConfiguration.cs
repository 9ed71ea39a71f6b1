/*
 * Maps a row of the Configuration table, keyed by Id. It holds a user name and password, email,
 * content path, channel limit, cluster flag and creation time.
 */
using System;
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models
{
    [Table("Configuration")]
    public class ServiceConfiguration
    {
        [Key]
        public int Id { get; set; }
        [Column(32)]
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string ContentPath { get; set; }
        public int MaxChannels { get; set; }
        public bool IsClustered { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
