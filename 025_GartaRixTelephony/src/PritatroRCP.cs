/*
 * Holds per-country dialing data and orders it so entries with longer Digits come first, with ties
 * going to the lower CountryCode.
 */
using System.Collections.Generic;

namespace GartaRix.Telephony
{
    public class CountryInfo
    {
        public int CountryCode;
        public string Digits;
        public string Name;
        public string InternationalDialPrefix;
        public string LocalPrefix;
        public string Regex;
        public string RegexFormat;
    }

    public class CountryInfoComparer : IComparer<CountryInfo>
    {
        public int Compare(CountryInfo p1, CountryInfo p2)
        {
            // For example, p1.Digits "44" against p2.Digits "1" returns -1, so the two-digit entry
            // sorts first, while equal lengths sort by ascending CountryCode.
            if (p2.Digits.Length > p1.Digits.Length)
                return 1;
            else if (p2.Digits.Length < p1.Digits.Length)
                return -1;
            else return p1.CountryCode - p2.CountryCode;
        }
    }
}
