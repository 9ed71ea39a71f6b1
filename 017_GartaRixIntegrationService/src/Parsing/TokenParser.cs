using System.Text.RegularExpressions;

namespace GartaRix.Integration.Service.Parsing;

public static class TokenParser
{
    /// <summary>
    /// Returns tokens in the order they appear. Duplicate names are kept, and text with no tokens
    /// gives an empty list. A name cannot contain ':' or '&gt;', so "&lt;To:a:b&gt;" yields name
    /// "To" and value "a:b".
    /// </summary>
    public static List<KeyValuePair<string, string>> ParseTokens(string input)
    {
        var tokens = new List<KeyValuePair<string, string>>();

        // This regex finds patterns like <Name:Value>
        // Explanation:
        // < : matches the literal "<"
        // ([^:>]+) : captures one or more characters that aren't ':' or '>' -> Name
        // : : matches a colon
        // ([^>]+) : captures one or more characters that aren't '>' -> Value
        // > : matches the literal ">"
        MatchCollection matches = Regex.Matches(input, @"<([^:>]+):([^>]+)>");

        foreach (Match match in matches)
        {
            // match.Groups[0] is the entire match, e.g., "<Name:Joe>"
            // match.Groups[1] is the first capturing group -> "Name"
            // match.Groups[2] is the second capturing group -> "Joe"
            if (match.Groups.Count == 3)
            {
                // Both parts are trimmed, so "< Name : Joe >" yields "Name" and "Joe". A value of
                // only spaces ends up empty.
                string key = match.Groups[1].Value.Trim();   // e.g. "Name"
                string value = match.Groups[2].Value.Trim(); // e.g. "Joe"

                tokens.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        return tokens;
    }

    /// <summary>
    /// Names match case-insensitively and the first match wins, so with duplicate names the
    /// earliest token is returned. Returns null when no name matches.
    /// </summary>
    public static string Search(this List<KeyValuePair<string, string>> tokens, string searchName)
    {
        return tokens
            .Where(token => string.Equals(token.Key, searchName, StringComparison.OrdinalIgnoreCase))
            .Select(token => token.Value)
            .FirstOrDefault();
    }

    /// <summary>
    /// The keyword is found anywhere, even inside another word: with keyword "To", "Total 5"
    /// returns "tal". Returns null when nothing but whitespace follows the keyword.
    /// </summary>
    public static string GetWordAfterKeyword(string input, string keyword, bool ignoreCase = true)
    {
        if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(keyword))
        {
            return null;
        }

        // Find the index of the keyword, ignoring case
        var keywordIndex = input.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);

        if (keywordIndex == -1)
        {
            // The keyword was not found
            return null;
        }

        // Move past the keyword
        var startIndex = keywordIndex + keyword.Length;

        // Skip any whitespace following the keyword
        while (startIndex < input.Length && char.IsWhiteSpace(input[startIndex]))
        {
            startIndex++;
        }

        // Validate that there's something after the keyword
        if (startIndex >= input.Length)
        {
            return null;
        }

        // Find the end of the word by scanning until we hit whitespace or the end of the string
        var endIndex = startIndex;
        // The word ends only at whitespace, so punctuation stays in it: after "To", the text "To:
        // 555" gives ":".
        while (endIndex < input.Length && !char.IsWhiteSpace(input[endIndex]))
        {
            endIndex++;
        }

        // Extract the substring from startIndex to endIndex
        return input.Substring(startIndex, endIndex - startIndex);
    }

    /// <summary>
    /// Unlike the scan above, the keyword must stand as a whole word and only word characters are
    /// captured. "Fax 555-1234" gives "555", while "Fax: 555" gives null because ':' is neither
    /// whitespace nor a word character.
    /// </summary>
    public static string GetWordAfterKeywordRegex(string input, string keyword, bool ignoreCase = true)
    {
        if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(keyword))
        {
            return null;
        }

        // Build the regex pattern:
        // \b<Keyword>\b\s*  matches the keyword (with word boundaries) plus optional whitespace
        // (\w+)             captures the next sequence of word characters
        var pattern = $@"\b{Regex.Escape(keyword)}\b\s*(\w+)";
        var result = Regex.Match(input, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);

        if (!result.Success)
        {
            // No match found
            return null;
        }

        // The first capturing group has our resulting word
        return result.Groups[1].Value;
    }

}
