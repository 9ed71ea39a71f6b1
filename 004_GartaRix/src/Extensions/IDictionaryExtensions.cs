/*
 * Parses a URL query string into a StringDictionary, decoding percent escapes in names and values.
 */
using System;
using System.Collections.Specialized;

namespace GartaRix.Extensions
{
    public static class IDictionaryExtensions
    {
        public static StringDictionary AddFromQueryString(this StringDictionary dictionary, string queryString)
        {
            ReadOnlySpan<char> query = queryString.AsSpan();
            // A null string gives a default span, which compares equal to null, so a null query
            // throws here.
            if (query == null) { throw new ArgumentNullException("query"); }

            int prefix = 0;
            int count = query.Length;
            // A leading '?' is skipped, so both "" and "?" return the dictionary unchanged.
            if (count > 0 && query[0] == '?') { prefix = 1; }
            if (count == prefix)
            {
                return dictionary;
            }

            int _pointer = prefix;
            while (_pointer < count)
            {
                int ampersandOrSemicolon = -1;
                int equals = -1;

                // Scans one segment up to the next '&', noting the position just after its first
                // '='; only '&' separates pairs, so ';' stays part of a value.
                for (int scan = _pointer; scan < count; scan++)
                {
                    if (equals == -1 && query[scan] == '=')
                    {
                        equals = scan + 1;
                    }
                    else if (query[scan] == '&')
                    {
                        ampersandOrSemicolon = scan;
                        break;
                    }
                }

                string name;
                // A segment without '=' gets a null name, and its value is parsed but never added:
                // "flag&a=1" adds only a=1.
                if (equals == -1)
                {
                    name = null;
                    equals = _pointer;
                }
                else
                {
                    // equals points one past '=', hence the minus one. For "?a=1&b=x%20y", the
                    // first pass finds equals 3 and '&' at 4, giving name "a" and value "1"; the
                    // second gives "b" and "x y".
                    var range = query.Slice(_pointer, equals - _pointer - 1).ToArray();

                    name = Uri.UnescapeDataString(new string(range));
                }

                if (ampersandOrSemicolon < 0)
                {
                    ampersandOrSemicolon = query.Length;
                }

                // Moving past '&' starts the next segment; a trailing '&' ends the loop without an
                // empty pair.
                _pointer = ampersandOrSemicolon + 1;
                var valueRange = query.Slice(equals, ampersandOrSemicolon - equals).ToArray();
                // UnescapeDataString decodes %XX sequences but leaves '+' as it is.
                string value = Uri.UnescapeDataString(new string(valueRange));

                if (name != null)
                {
                    // StringDictionary keys are case-insensitive and Add throws on a duplicate, so
                    // "a=1&A=2" throws.
                    dictionary.Add(name, value);
                }
            }

            return dictionary;
        }
    }
}
