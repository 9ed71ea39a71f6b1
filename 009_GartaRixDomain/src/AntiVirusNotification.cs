/*
 * Describes an antivirus check request for a job on an account's device, shaped as an
 * INotification with a quarantine type and integer options.
 */
using System;
using System.Collections.Generic;
using GartaRix.Core;

namespace GartaRix.Domain
{

    public class AntiVirusNotification : INotification
    {
        static string QueueName => "AntiVirusCheckQueue";
        public Guid JobId { get; set; }
        public QuarantineTypes QuarantineType { get; set; }
        public int AccountId { get; set; }
        public int DeviceId { get; set; }
        public int Options { get; set; }

        /// <summary>
        /// Each read builds a new empty dictionary, so entries added through this getter are gone
        /// on the next read.
        /// </summary>
        public Dictionary<string, object> Properties
        {
            get
            {
                var properties = new Dictionary<string, object>();

                return properties;
            }
        }
    }
}
