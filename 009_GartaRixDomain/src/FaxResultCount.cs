/*
 * One row of result statistics: a result code, its description, a count and a percentage held as
 * text.
 */
using GartaRix.Core;

namespace GartaRix.Domain
{
    public class FaxResultCount
    {
        public GartaRixResult FaxResult { get; set; }
        public string Description { get; set; }
        public int Count { get; set; }
        public string Percent { get; set; }
    }
}
