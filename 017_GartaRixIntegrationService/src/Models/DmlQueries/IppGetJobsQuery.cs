/*
 * Selects Outbox rows whose Processor is 'Ipp', oldest ScheduledOn first. When User is set, it
 * also keeps only rows whose ServiceProperties text contains that user name.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class IppGetJobsQuery : SelectQuery<Outbox>
    {
        public string User { get; set; }

        protected override string Where
        {
            get
            {
                if (User != null)
                {
                    return "Processor = 'Ipp' AND ServiceProperties LIKE @UserPattern";
                }

                return "Processor = 'Ipp'";
            }
        }

        protected override string[] OrderBy => new[] { "ScheduledOn asc" };
        /// <summary>
        /// UserPattern wraps User in a JSON-like fragment. For example, User "bob" gives
        /// %"user-name":"bob"%. It is still bound when User is null, but then Where does not use
        /// it.
        /// </summary>
        public override object CommandParameters => new { User, UserPattern = $"%\"user-name\":\"{User}\"%" };
    }
}
