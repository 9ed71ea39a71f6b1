using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Counts outbox rows made from the same job file.
    /// </summary>
    public class OutboxJobCountQuery : CountQuery<Outbox>
    {
        public string JobFile { get; set; }
        protected override string Where => "JobFile = @JobFile";
        public override object CommandParameters => new { JobFile };
    }
}
