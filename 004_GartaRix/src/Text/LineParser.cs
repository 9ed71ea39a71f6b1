/*
 * Splits a line into tokens separated by Unicode separator characters and treats a double-quoted
 * run as one token with the quotes removed; tokens are produced lazily as the caller enumerates.
 */
using System.Collections.Generic;

namespace GartaRix.Text
{
    public static class LineParser
    {
        /// <summary>
        /// Parses the line into separator-delimited tokens, honoring double-quoted tokens.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// A collection of string.
        /// </returns>
        public static IEnumerable<string> Parse(string text)
        {
            // Init skips separators, InToken runs until a separator, and InEscape runs until the
            // next quote, so 'a "b c" d' yields a, b c and d.
            const int Init = 0, InToken = 1, InEscape = 2;
            int state = Init;
            int start = 0;
            
            for (int i = 0; i < text.Length; i++)
            {
                switch (state)
                {
                    case Init:
                        // char.IsSeparator matches space-category characters but not tabs or line
                        // feeds, which stay inside tokens.
                        if (!char.IsSeparator(text[i]))
                        {
                            if (text[i] == '"')
                            {
                                state = InEscape;
                                start = i + 1;
                            }
                            else
                            {
                                state = InToken;
                                start = i;
                            }
                        }
                        break;
                    case InToken:
                        if (char.IsSeparator(text[i]))
                        {
                            yield return text.Substring(start, i - start);
                            state = Init;
                        }
                        break;
                    case InEscape:
                        if (text[i] == '"')
                        {
                            yield return text.Substring(start, i - start);
                            // The character after a closing quote is read in Init, so '"ab"cd'
                            // yields ab and then cd, and '""' yields an empty string.
                            state = Init;
                        }
                        break;
                }
            }
            
            // An unterminated quote or a final unquoted token runs to the end of the text.
            if (state != Init)
            {
                yield return text.Substring(start, text.Length - start);
            }
        }
    }
}
