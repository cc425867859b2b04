/*
 * Removes spaces from an expression string but leaves quoted runs as they are. StripSpaces returns
 * empty or space-free input at once. Otherwise it walks the text and uses FindClosingQuote to find
 * where each double-quoted or backtick-quoted run ends, so that the run is copied unchanged.
 * Inside a run, a doubled quote character stands for one literal quote and does not close the run.
 */
namespace AllocationModel;

internal class SpaceStripper
{
    /// <summary>
    /// Result of a closing-quote search: either an error message with index -1, or the closing
    /// quote's index with a null error.
    /// </summary>
    public struct QuoteMatch
    {
        public readonly string error;

        public readonly int index;

        public QuoteMatch(string error)
        {
            this.error = error;
            this.index = -1;
        }

        public QuoteMatch(int index)
        {
            this.error = null;
            this.index = index;
        }
    }

    public static string StripSpaces(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        if (text.IndexOf(' ') == -1)
        {
            return text;
        }

        return SpaceStripper.StripSpacesOutsideQuotes(text);
    }

    /// <summary>
    /// Compacts in place: the write position never passes the read position, so the char array
    /// copied from text can be reused. For example, a "b c" d becomes a"b c"d. An opening quote
    /// with no match is copied like any other character and the scan goes on, so spaces after it
    /// are still removed.
    /// </summary>
    private static string StripSpacesOutsideQuotes(string text)
    {
        char[] array = text.ToCharArray();
        int length = 0;
        for (int i = 0; i < text.Length; i++)
        {
            char character = text[i];
            bool copied = false;
            if (character == '"' || character == '`')
            {
                QuoteMatch match = SpaceStripper.FindClosingQuote(text, i, character);
                if (match.error == null)
                {
                    for (int j = i; j <= match.index; j++)
                    {
                        array[length++] = text[j];
                    }

                    // Jumps to the closing quote; the loop's increment then resumes just after it.
                    i = match.index;
                    copied = true;
                }
            }

            if (!copied && character != ' ')
            {
                array[length++] = character;
            }
        }

        return new string(array, 0, length);
    }

    /// <summary>
    /// start must be the index of the opening quote. From start + 1, a quote followed by the same
    /// quote is skipped as a pair, and the first lone quote ends the search. For "a""b" the pair at
    /// 2–3 is skipped and 5 is returned. For "a"" the pair uses up the last character, position
    /// runs past the end, and the error is returned.
    /// </summary>
    public static QuoteMatch FindClosingQuote(string text, int start, char quote)
    {
        int last = text.Length - 1;
        // A quote in the last position cannot be closed; the message depends on which quote
        // character opened the run.
        if (start == last)
        {
            return new QuoteMatch((quote == '"') ? global::Localization.ResourceStrings.ErrorInvalidStringLiteral() : global::Localization.ResourceStrings.ErrorInvalidNonStandardIdentifierUsedInExpression());
        }

        int position;
        for (position = start + 1; position <= last; position++)
        {
            if (text[position] == quote)
            {
                if (position + 1 > last || text[position + 1] != quote)
                {
                    break;
                }

                position++;
            }
        }

        if (position <= last && text[position] == quote)
        {
            return new QuoteMatch(position);
        }

        return new QuoteMatch((quote == '"') ? global::Localization.ResourceStrings.ErrorInvalidStringLiteral() : global::Localization.ResourceStrings.ErrorInvalidNonStandardIdentifierUsedInExpression());
    }
}
