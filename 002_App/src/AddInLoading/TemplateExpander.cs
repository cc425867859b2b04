/*
 * Replaces ${...} placeholders by first cutting the string into text, open and close tokens. It
 * then repeatedly resolves the first open token that is directly followed by one text token and a
 * close token. Each resolved placeholder becomes a text token merged into its neighbours, and the
 * scan restarts from the start, so nested placeholders resolve innermost first. Unmatched braces
 * survive as tokens and are written back unchanged when the list is joined into the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Diagnostics;

namespace AddInLoading
{
    /// <summary>
    /// Expands ${prefix:arg[:more]} placeholders. Supported prefixes: property (value, with an
    /// optional DateTime format), datetimeregionnow (current time with an hour offset), and env
    /// (only DORVETEC_VAR_ variables). Any placeholder it cannot resolve is left as written.
    /// </summary>
    internal static class TemplateExpander
    {
        private const string OpenToken = "${";
        private const string PropertyPrefix = "property";
        private const string DateTimeRegionNowPrefix = "datetimeregionnow";
        /// <summary>
        /// Every '}' becomes a close token and every "${" an open token, and non-empty text between
        /// them is kept as text tokens; empty segments add nothing. Example: "a${property:x}b"
        /// gives Text a, Open, Text property:x, Close, Text b, and "}}" gives two closes.
        /// </summary>
        private static List<TemplateToken> Tokenize(string stringToConvert)
        {
            List<TemplateToken> statements = new List<TemplateToken>();

            string[] delimitedStringToConvert = stringToConvert.Split('}');
            for (int delimitedIndex = 0; delimitedIndex < delimitedStringToConvert.Length; delimitedIndex++)
            {
                if (delimitedStringToConvert[delimitedIndex].Length != 0)
                {
                    string[] element = delimitedStringToConvert[delimitedIndex].Split(new string[] { OpenToken }, StringSplitOptions.None);

                    for (int i = 0; i < element.Length; i++)
                    {
                        if (element[i] != "")
                        {
                            // is a constant element
                            statements.Add(new TemplateToken
                            {
                                Kind = TokenKind.Text,
                                Text = element[i]
                            });

                        }
                        if (i != element.Length - 1)
                        {
                            statements.Add(new TemplateToken() { Kind = TokenKind.Open });
                        }

                    }
                }

                if (delimitedIndex != delimitedStringToConvert.Length - 1)
                {
                    statements.Add(new TemplateToken { Kind = TokenKind.Close });
                }
            }
            return statements;

        }
        /// <summary>
        /// The clock is read once, so every time placeholder in one call uses the same instant; a
        /// null input string throws at the Contains check.
        /// </summary>
        public static string Expand(string stringToConvert, Func<string, string> actionProcessor, string timezone, Func<DateTime> getDateTimeUTCFunc = null)
        {
            if (!stringToConvert.Contains(OpenToken))
            {
                return stringToConvert;
            }

            List<TemplateToken> statements = Tokenize(stringToConvert);

            DateTime currentDateTimeInUTC = (getDateTimeUTCFunc != null) ? getDateTimeUTCFunc() : DateTime.UtcNow;


            bool replacedVariable;

            do
            {
                replacedVariable = false;

                // Each pass handles at most one placeholder and then restarts. The loop ends once
                // a full scan finds no open token followed by text and close, which must happen
                // because each replacement removes one open token.
                int openStatementIndex = statements.FindIndex(token => token.Kind == TokenKind.Open);

                while (openStatementIndex != -1)
                {
                    // open bracket must be followed by constant which is followed by close bracket
                    if (openStatementIndex + 1 < statements.Count && openStatementIndex + 2 < statements.Count && statements[openStatementIndex + 1].Kind == TokenKind.Text && statements[openStatementIndex + 2].Kind == TokenKind.Close)
                    {
                        // Nesting example: "${property:${env:X}}" tokenizes as Open, Text
                        // property:, Open, Text env:X, Close, Close. The outer open fails the
                        // pattern and the inner one resolves. Its value merges into "property:",
                        // and the next pass resolves the outer placeholder.
                        string statementText = statements[openStatementIndex + 1].Text;

                        string[] subStatement = statementText.Split(':');

                        string replacementString = null;
                        string formatString = null;

                        // Text with no colon, such as "${abc}", skips every case and is written
                        // back as it was.
                        if (subStatement.Length >= 2)
                        {
                            switch (subStatement[0])
                            {
                                case PropertyPrefix:
                                    try
                                    {
                                        replacementString = (actionProcessor != null) ? actionProcessor(subStatement[1]) : null;

                                        // All parts after the second colon are rejoined so formats
                                        // containing colons survive: "property:Start:HH:mm" gives
                                        // name Start and format HH:mm. Without a format the
                                        // processor's value is used as is.
                                        formatString = (subStatement.Length > 2) ? String.Join(":", subStatement.Skip(2)) : null;

                                        if (formatString != null)
                                        {
                                            // A null value from the processor makes Parse throw,
                                            // which lands in the catch and keeps the placeholder
                                            // literal.
                                            replacementString = DateTime.Parse(replacementString).ToString(formatString);
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Trace.TraceError("Problem converting '" + replacementString + "' to DateTime or applying format string '" + formatString + "'. Message: " + e.Message);

                                        replacementString = null;
                                    }
                                    break;

                                case DateTimeRegionNowPrefix:

                                    // Only the second part is the format, so a format here cannot
                                    // contain a colon; "datetimeregionnow:HH:mm" uses format HH
                                    // and reads mm as the offset.
                                    string dateFormatString = subStatement[1];

                                    double hoursToAdd = 0;

                                    double output;

                                    // The optional third part is an hour offset parsed with the
                                    // current culture; anything unparsable leaves it at zero.
                                    if (subStatement.Length > 2 && Double.TryParse(subStatement[2], out output)) {
                                        hoursToAdd = output;
                                    }

                                    // Example: UTC 10:00 with offset 2 in a zone at UTC+1 gives
                                    // 13:00. The injected clock must return a UTC or
                                    // unspecified-kind time, otherwise ConvertTimeFromUtc throws
                                    // and the placeholder stays literal.
                                    DateTime convertTime = currentDateTimeInUTC + TimeSpan.FromHours(hoursToAdd);

                                    if (String.IsNullOrWhiteSpace(timezone))
                                    {
                                        // This overwrites the parameter, so later placeholders in
                                        // the same call reuse the local zone id.
                                        timezone = TimeZoneInfo.Local.Id;
                                    }

                                    try
                                    {


                                        // An unknown zone id throws rather than returning null, so
                                        // the catch below keeps the placeholder literal.
                                        System.TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                                        if (timeZone != null)
                                        {
                                            replacementString = TimeZoneInfo.ConvertTimeFromUtc(convertTime, timeZone).ToString(dateFormatString);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.TraceError("Problem converting '" + statementText + "' into a valid date time replace. Message: " + e.Message);
                                        replacementString = null;
                                    }
                                    break;
                                case "env":
                                    // Unlike the other cases, a name without the required prefix
                                    // (compared case-sensitively) or an unset or empty value
                                    // yields an empty string, so the placeholder is removed rather
                                    // than kept.
                                    string environmentVariableName = subStatement[1];
                                    string environmentVariableValue = Environment.GetEnvironmentVariable(environmentVariableName);

                                    //Only allow specific environment variables to be accessed.
                                    if (environmentVariableName.StartsWith("DORVETEC_VAR_", StringComparison.Ordinal) && !String.IsNullOrEmpty(environmentVariableValue))
                                    {
                                        replacementString = environmentVariableValue;
                                    }
                                    else
                                    {
                                        replacementString = "";
                                        Trace.TraceError("Invalid environment variable specified: " + environmentVariableName);
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }

                        if (replacementString == null)
                        {
                            // Unresolved placeholders are reinserted as plain text, not as tokens,
                            // so they are never matched again and cannot cause an endless loop.
                            replacementString = OpenToken + statementText + "}";
                        }

                        // Removing at the same index three times drops the open, text and close
                        // tokens in turn as the list shifts left.
                        statements.RemoveAt(openStatementIndex);  //remove open bracket
                        statements.RemoveAt(openStatementIndex);  //remove constant
                        statements.RemoveAt(openStatementIndex);  //remove close bracket

                        statements.Insert(openStatementIndex, new TemplateToken()
                        {
                            Kind = TokenKind.Text,
                            Text = replacementString
                        });

                        // Now merge constant elements if adjacent
                        if (openStatementIndex - 1 >= 0 && statements[openStatementIndex - 1].Kind == TokenKind.Text)
                        {
                            // Merging keeps adjacent text in one token so an enclosing placeholder
                            // again sees the Open, Text, Close pattern. Example: Text a, Text V,
                            // Text b becomes Text aVb.
                            statements.RemoveAt(openStatementIndex);

                            statements[openStatementIndex - 1].Text = statements[openStatementIndex - 1].Text + replacementString;
                            // The index moves back to the merged token so the right-hand merge
                            // below appends to it.
                            openStatementIndex--;
                        }

                        if (openStatementIndex + 1 < statements.Count && statements[openStatementIndex + 1].Kind == TokenKind.Text)
                        {
                            string otherConstant = statements[openStatementIndex + 1].Text;

                            statements.RemoveAt(openStatementIndex + 1);

                            statements[openStatementIndex].Text = statements[openStatementIndex].Text + otherConstant;
                        }

                        replacedVariable = true;

                        break;

                    }


                    // Only reached when the pattern did not match; the search continues after this
                    // open token.
                    openStatementIndex = statements.FindIndex(openStatementIndex + 1, token => token.Kind == TokenKind.Open);

                }
            }
            while (replacedVariable);


            StringBuilder returnString = new StringBuilder();

            // Leftover open and close tokens are written back as their original characters, so
            // unmatched braces in the input come out unchanged.
            foreach (var statementElement in statements)
            {
                switch (statementElement.Kind)
                {
                    case TokenKind.Open:
                        returnString.Append(OpenToken);
                        break;
                    case TokenKind.Close:
                        returnString.Append("}");
                        break;
                    case TokenKind.Text:
                        returnString.Append(statementElement.Text);
                        break;
                    default:
                        break;
                }

            }



            return returnString.ToString();


        }

        /// <summary>
        /// Uses the same test as the early return in Expand, so false means Expand would return the
        /// input unchanged.
        /// </summary>
        public static bool ContainsToken(string stringToConvert)
        {
            return stringToConvert.Contains(OpenToken);
        }

        private enum TokenKind
        {
            Text,
            Open,
            Close
        }

        /// <summary>
        /// A class rather than a struct, so assigning Text through the list indexer updates the
        /// stored token in place.
        /// </summary>
        private class TemplateToken
        {
            public TokenKind Kind { get; set; }
            public string Text { get; set; }
        }
    }
}
