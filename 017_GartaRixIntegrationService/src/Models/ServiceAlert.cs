/*
 * Maps a row of the Alerts table, keyed by Id. Each row records when the alert was created, its
 * type, message, unread flag and owning service.
 */
using System;
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models
{
    [Table("Alerts")]
    public class ServiceAlert
    {
        [Key]
        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public ServiceAlertType Type { get; set; }
        public string Message { get; set; }
        public bool Unread { get; set; }
        public int ServiceId { get; set; }
    }
}
