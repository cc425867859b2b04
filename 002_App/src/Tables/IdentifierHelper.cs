using System.Collections.Generic;
using System.Text;
using GalteZa.Extensions;

namespace Tables
{
    /// <summary>
    /// Names of imported columns as table column names: imported names may hold any text, a
    /// column name is an identifier (a letter or '_' first, then letters, digits and '_').
    /// </summary>
    internal static class IdentifierHelper
    {
        /// <summary>
        /// The text as an identifier: every other character becomes '_', and a name that would
        /// start with a digit gets a leading '_'. Empty text gives "_".
        /// </summary>
        public static string ToValidIdentifier(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "_";
            }
            StringBuilder identifier = new StringBuilder(text.Length + 1);
            foreach (char c in text.Trim())
            {
                identifier.Append(char.IsLetterOrDigit(c) ? c : '_');
            }
            if (identifier.Length == 0 || char.IsDigit(identifier[0]))
            {
                identifier.Insert(0, '_');
            }
            return identifier.ToString();
        }

        /// <summary>
        /// The index of the imported column whose name, taken as an identifier, is the column
        /// name (ignoring case); -1 when none is.
        /// </summary>
        public static int FindColumnIndex(List<GridDataColumnInfo> columns, string columnName)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                string name = columns[i]?.Name;
                if (name == null)
                {
                    continue;
                }
                if (string.Equals(name, columnName, System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(ToValidIdentifier(name), columnName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
