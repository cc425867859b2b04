/*
 * Extension helpers for text: trimming affixes, splitting camel case, stripping characters, CSV
 * quoting, word wrapping, regex replacement under a shared timeout, building S3 object keys and
 * marking highlighted spans. ToS3Key escapes disallowed characters as bang-delimited hex, and
 * UnescapeBangHex turns them back.
 */
namespace Support 
{ 
    using System; 
    using System.CodeDom.Compiler; 
    using System.Collections.Generic; 
    using System.Diagnostics.CodeAnalysis; 
    using System.Text.RegularExpressions; 
    internal static class StringExtensions 
    { 
        private const int MaxS3KeyLength = 1022; 
        /// <summary>
        /// Both affix helpers return the input unchanged when the affix is absent, so they can be
        /// applied without checking first.
        /// </summary>
        public static string RemoveSuffix(this string y, string z) 
        { 
            if (!y.EndsWith(z)) 
            { 
                return y; 
            } 

            return y[..^z.Length]; 
        } 

        public static string RemovePrefix(this string y, string z) 
        { 
            if (!y.StartsWith(z)) 
            { 
                return y; 
            } 

            return y[z.Length..]; 
        } 

        public static string SplitCamelCase(this string y) 
        { 
            if (string.IsNullOrEmpty(y)) 
            { 
                return string.Empty; 
            } 

            // First a space goes between a lowercase letter and a following uppercase one, then
            // between an acronym and a capitalised word: parseHTMLResponse becomes parse
            // HTMLResponse, then parse HTML Response.
            y = LowerUpperRegex.Replace(y, "$1 $2"); 
            y = AcronymRegex.Replace(y, "$1 $2"); 
            return y; 
        } 

        public static string RemoveWhitespace(this string y) 
        { 
            return Regex.Replace(y, @"\s", string.Empty, RegexOptions.None, TimeSpan.FromSeconds(5)); 
        } 

        public static string RemoveUnderscores(this string y) 
        { 
            return y.Replace("_", string.Empty); 
        } 

        public static bool HasWhitespace(this string y) 
        { 
            // True when removing every whitespace character changes the string, so any whitespace
            // at all counts.
            return y.RemoveWhitespace() != y; 
        } 

        public static string RemoveControlChars(this string y) 
        { 
            // The index advances only when a character is kept, because Remove shifts the next
            // character into the current slot; tab, newline and carriage return survive.
            for (var i = 0; i < y.Length;) 
            { 
                if (char.IsControl(y[i]) && y[i] != '\t' && y[i] != '\n' && y[i] != '\r') 
                { 
                    y = y.Remove(i, 1); 
                } 
                else 
                { 
                    i++; 
                } 
            } 

            return y; 
        } 

        public static string RemoveSpaces(this string str) 
        { 
            if (string.IsNullOrWhiteSpace(str)) 
            { 
                return string.Empty; 
            } 

            if (str.IndexOf(' ') == -1) 
            { 
                return str; 
            } 

            var arr = str.ToCharArray(); 

            var ii = 0; 
            // Compacts in place: kept characters are copied forward over removed ones, and only
            // the first ii characters form the result.
            foreach (var c in arr) 
            { 
                if (c != ' ') 
                { 
                    arr[ii++] = c; 
                } 
            } 

            return new string(arr, 0, ii); 
        } 

        public static string ToCsvField(this string y, char separator) 
        { 
            if (string.IsNullOrEmpty(y)) 
            { 
                return string.Empty; 
            } 

            var mustQuote = false; 

            ReadOnlySpan<char> s = y.AsSpan(); 
            // A field needs quoting if it holds a quote, a line break or the separator; embedded
            // quotes are then doubled, so a"b with a comma separator becomes "a""b".
            ReadOnlySpan<char> charsToCheck = ['\"', '\n', '\r', separator]; 

            if (s.IndexOfAny(charsToCheck) >= 0) 
            { 
                mustQuote = true; 
            } 

            if (y.Contains('\"')) 
            { 
                y = y.Replace("\"", "\"\""); 
            } 

            return mustQuote ? "\"" + y + "\"" : y; 
        } 

        public static List<string> WrapToLines(this string y, int z) 
        { 
            var lines = new List<string>(); 
            const string lineGrp = "Line"; 
            if (!string.IsNullOrEmpty(y)) 
            { 
                // Text that already fits is returned as a single line without running the regex;
                // null or empty text gives an empty list.
                if (y.Length <= z) 
                { 
                    lines.Add(y); 
                    return lines; 
                } 

                // Each match greedily takes up to z characters, then needs one following character
                // that is neither a word character nor one of = > < \ ; & #, or the end of a line.
                // That break character is consumed and dropped, so hello world foo with z of 8
                // gives hello, world and foo.
                var rgx = $"(?<{lineGrp}>.{{1,{z}}})(?:[^\\w=><\\\\;&#]|$)"; 
                const RegexOptions rgxOpts = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant; 
                var rgxResult = Regex.Matches(y, rgx, rgxOpts, TimeSpan.FromSeconds(5)); 
                if (rgxResult is { Count: > 0 }) 
                { 
                    foreach (Match m in rgxResult) 
                    { 
                        lines.Add(m.Groups[lineGrp].Value); 
                    } 
                } 
            } 

            return lines; 
        } 

        public static string WrapInBackticks(this string y) 
        { 
            y = y.Replace("`", "``"); 
            y = "`" + y + "`"; 
            return y; 
        } 

        public static string ApplyTransform(this string y, ComponentExtensions.ConversionContext z) 
        { 
            // A null context leaves the string untouched; otherwise the result is whatever the
            // context's Intern returns.
            return z != null ? z.Intern(y) : y; 
        } 

        public static string Truncate(this string y, int z) 
        { 
            return y.Length <= z ? y : y[..z]; 
        } 

        public static string ReplaceRegex(this string y, [StringSyntax("Regex")] string rgx, string z) 
        { 
            // All regex helpers share the five-second timeout and throw RegexMatchTimeoutException
            // when a match runs longer.
            return Regex.Replace(y, rgx, z, RegexOptions.Compiled, RegexTimeout); 
        } 

        public static string ReplaceRegexWith(this string y, [StringSyntax("Regex")] string rgx, Func<Match, string> z) 
        { 
            return Regex.Replace(y, rgx, z.Invoke, RegexOptions.Compiled, RegexTimeout); 
        } 

        public static string ReplaceRegexWith(this string y, [StringSyntax("Regex")] string rgx, Func<string, string> z) 
        { 
            return y.ReplaceRegexWith(rgx, m => z.Invoke(m.Value)); 
        } 

        public static string RemoveRegexMatches(this string y, [StringSyntax("Regex")] string rgx) 
        { 
            return y.ReplaceRegex(rgx, string.Empty); 
        } 

        public static string ToS3Key(this string y, bool z = false, bool aa = true) 
        { 
            var s3cKey = y. 
                Replace("\\", "/"); 

            // Every character outside letters, digits and _ . * ' ( ) / - becomes its uppercase
            // hex code between exclamation marks, so a b becomes a!20!b. The exclamation mark is
            // itself outside the set and gets escaped too, which keeps UnescapeBangHex
            // unambiguous.
            if (aa) 
            { 
                s3cKey = s3cKey. 
                    ReplaceRegexWith("[^a-zA-Z0-9_.*'\\)\\(/-]", g
                        => "!" + ((int)g[0]).ToString("X") + "!" 
                    ); 
            } 

            s3cKey = s3cKey. 
                // Consecutive slashes are not permitted and can cause unexpected behavior 
                ReplaceRegex("/+", "/"). 
                // Object key names must not start with slashes and can cause unexpected behavior 
                TrimStart('/'); 

            // Key name length, including prefixes, cannot exceed 1,024 bytes 
            if (s3cKey.Length >= MaxS3KeyLength) 
            { 
                // Length is counted in UTF-16 characters; with escaping on, every remaining
                // character is ASCII, so this equals the byte count.
                throw new InvalidOperationException($"S3 key '{s3cKey}' is longer than {MaxS3KeyLength} characters"); 
            } 

            /* 
            See AWS S3 naming conventions: 
                - https://docs.amazonaws.cn/en_us/AmazonS3/latest/userguide/object-keys.html 
                - https://docs.amazonaws.cn/en_us/AmazonS3/latest/userguide/optimizing-performance.html 
                - https://aws.amazon.com/premiumsupport/knowledge-center/s3-object-key-naming-pattern/ 
             */ 

            if (z) 
            { 
                // Folder keys get exactly one trailing slash, but an empty key stays empty; other
                // keys lose all trailing slashes, so dir\sub becomes dir/sub/ or dir/sub.
                if (!s3cKey.EndsWith("/") && s3cKey != string.Empty) 
                { 
                    s3cKey += "/"; 
                } 
            } 
            else 
            { 
                s3cKey = s3cKey.TrimEnd('/'); 
            } 
            return s3cKey; 
        } 

        public static string UnescapeBangHex(this string y) 
        { 
            // Any bang-delimited hex run becomes the character with that code, whether or not
            // ToS3Key produced it; a!20!b becomes a b.
            return y.ReplaceRegexWith("![a-fA-F0-9]+!",
                g => ((char)int.Parse(
                    g.Substring(1, g.Length - 2), 
                    System.Globalization.NumberStyles.HexNumber)).ToString()
            ); 
        } 

        public static string Between(this string y, string z, string aa) 
        { 
            if (string.IsNullOrEmpty(y) || string.IsNullOrEmpty(z) || string.IsNullOrEmpty(aa)) 
            { 
                return string.Empty; 
            } 

            var startIndex = y.IndexOf(z); 
            if (startIndex == -1) 
            { 
                return string.Empty; 
            } 

            // The end marker is searched only after the start marker, so [a]b] with [ and ] yields
            // a.
            startIndex += z.Length; 
            var endIndex = y.IndexOf(aa, startIndex); 
            if (endIndex == -1) 
            { 
                return string.Empty; 
            } 

            return y.Substring(startIndex, endIndex - startIndex); 
        } 

        public static string WrapHighlight(string y) 
        { 
            return "&nbsp;<b><color=#8B0000>" + y + "</color></b>"; 
        } 

        public static string ReplaceHighlight(string y, string z) 
        { 
            // The lazy pattern replaces each span built by WrapHighlight separately, including its
            // leading non-breaking space, even across line breaks.
            return Regex.Replace(y, "&nbsp;<b><color=#8B0000>[\\s\\S]*?</color></b>", z, RegexOptions.None, TimeSpan.FromSeconds(5)); 
        } 

        /// <summary>
        /// Static fields initialise in textual order, so this timeout must stay above the two
        /// regexes that use it, or they would get a zero timeout and fail to construct.
        /// </summary>
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(5); 
        private static readonly Regex LowerUpperRegex = new Regex(@"(\p{Ll})(\p{Lu})", RegexOptions.Compiled, RegexTimeout); 
        private static readonly Regex AcronymRegex = new Regex(@"(\p{Lu}{2})(\p{Lu}\p{Ll}{2})", RegexOptions.Compiled, RegexTimeout); 
    } 
} 
