/*
 * Splits a line into tokens on separator characters, treating a double-quoted run as one token
 * with its quotes removed. A three-state loop tracks whether it is between tokens, inside a bare
 * word or inside quotes, and records where the current token starts.
 */
using System.Collections.Generic;

namespace GartaRix.Integration.Service;

public class LineParser
{
    public static IEnumerable<string> Parse(string text)
    {
        const int NONE = 0;
        const int WORD = 1;
        const int QUOTE = 2;
        int state = NONE;
        int offset = 0;

        for (int i = 0; i < text.Length; i++)
        {
            switch (state)
            {
                case NONE:
                    // char.IsSeparator is true only for Unicode space, line and paragraph
                    // separators, not tab or newline, so a tab stays inside a word.
                    if (!char.IsSeparator(text[i]))
                    {
                        if (text[i] == '"')
                        {
                            state = QUOTE;
                            offset = i + 1;
                        }
                        else
                        {
                            state = WORD;
                            offset = i;
                        }
                    }

                    break;
                case WORD:
                    if (char.IsSeparator(text[i]))
                    {
                        yield return text.Substring(offset, i - offset);
                        state = NONE;
                    }

                    break;
                case QUOTE:
                    if (text[i] == '"')
                    {
                        // A quote closes the token even when no separator follows, so a "b c"d
                        // gives "a", "b c" and "d"; an empty pair "" gives an empty string.
                        yield return text.Substring(offset, i - offset);
                        state = NONE;
                    }

                    break;
            }
        }

        // A trailing word or an unclosed quote runs to the end of the text and is still returned.
        if (state != NONE)
        {
            yield return text.Substring(offset, text.Length - offset);
        }
    }
}
