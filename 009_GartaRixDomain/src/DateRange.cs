/*
 * Two non-nullable dates plus a separate flag marking whether a range was given.
 */
using System;

namespace GartaRix.Domain
{
    public class DateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsRangeSpecified { get; set; }
    }
}
