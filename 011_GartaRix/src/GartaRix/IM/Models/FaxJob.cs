using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using GartaRix.Client;

namespace GartaRix.IM.Models
{
	public class FaxJob
	{
		public DateTime ScheduledOn { get; set; }
		public FaxStatus Status { get; set; }
		public Queue Queue { get; set; }

		public IJobFormatter Formatter { get; set; }


		/// <summary>
		/// Counts failed status lookups. The scheduler drops the job at 5.
		/// </summary>
		public int StatusRetries { get; set; }


		public string DialNumber { get; set; }
		public string FileName { get; set; }
		public string LocalId { get; set; }
		public string CallerId { get; set; }
		public string UserId { get; set; }
		public string Tag { get; set; }
		public string JobFile { get; set; }
		/// <summary>
		/// The scheduler deletes FileName when this job is done and no other job still sends it.
		/// </summary>
		public bool DeleteWhenDone { get; set; }

		public int DialAttempts { get; set; }
		/// <summary>
		/// Non-null means the job waits for a busy redial. Null means its status is polled.
		/// </summary>
		public DateTime? NexDialAttempt { get; set; }
	}
}
