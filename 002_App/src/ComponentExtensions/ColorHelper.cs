/*
 * Converts between text and System.Drawing.Color. Parse accepts a known colour name, "r,g,b" or
 * "RGB(r,g,b)", and Format writes a colour back as a known name when its ARGB value matches one,
 * otherwise as "RGB(r,g,b)". The static constructor fills a name set and an ARGB-to-Color map from
 * the names of DorvetecKnownColor, and Parse, Format and the lookup methods all read them. It also
 * picks a black or white contrast colour and blends two colours linearly.
 */
namespace ComponentExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;

    using Dorvetec.Utils; // This is needed for DorvetecKnownColor

    internal static class
    ColorHelper
    {
        private static readonly Dictionary<int, Color> knownColors;
        private static readonly HashSet<string>        knownNames;

        static ColorHelper()
        {
            knownColors = new Dictionary<int, Color>();
            // The case-insensitive set makes "red" and "Red" both count as known names.
            knownNames  = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var name in Enum.GetNames(typeof(DorvetecKnownColor)))
            {
                knownNames.Add(name);
                var color = Color.FromName(name);
                // The indexer overwrites without throwing, so when two names share an ARGB value
                // the later enum name is kept.
                knownColors[color.ToArgb()] = color;
            }
        }

        public static Color Parse(string value)
        {
            // r,g,b or name

            if (string.IsNullOrWhiteSpace(value))
            {
                return Color.Empty;
            }

            // Names are tried before numeric parsing, so a known name always wins.
            if (knownNames.Contains(value))
            {
                return Color.FromName(value);
            }

            if (value.StartsWith("RGB(", StringComparison.OrdinalIgnoreCase) && value.EndsWith(")"))
            {
                // Strips the four-character prefix and the closing parenthesis, so "rgb(10,20,30)"
                // becomes "10,20,30"; the prefix match ignores case.
                value = value.Substring(4, value.Length - 5);
            }

            var comps = value.Split(','); // "r,g,b"

            // Exactly three parts are required, and each must fit a byte, so "300,0,0" or "1,2"
            // falls through to Color.Empty.
            if (comps.Length == 3 &&
                byte.TryParse(comps[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) &&
                byte.TryParse(comps[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) &&
                byte.TryParse(comps[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b))
            {
                var color = Color.FromArgb(r, g, b);

                // A triple equal to a known colour returns the named colour, so Format later
                // writes the name rather than the numbers.
                if (TryGetKnownColor(color, out var known))
                {
                    return known;
                }

                return color;
            }

            return Color.Empty;
        }

        public static bool TryGetKnownColor(Color value, out Color known)
        {
            known = Color.Empty;

            // Matching is by ToArgb alone, so any colour with the same channel values counts as
            // known, whatever its name.
            if (knownColors.TryGetValue(value.ToArgb(), out known))
            {
                return true;
            }

            return false;
        }

        public static bool IsKnownColor(Color value)
        {
            return knownColors.ContainsKey(value.ToArgb());
        }

        public static string Format(Color value)
        {
            // RGB(r,g,b) or name.

            if (value.IsEmpty)
            {
                return string.Empty;
            }

            if (TryGetKnownColor(value, out var result))
            {
                return result.Name;
            }

            // Alpha is left out, and the text is in the form Parse accepts.
            return $"RGB({value.R},{value.G},{value.B})";
        }

        public static Color GetContrastColor(Color value)
        {
            // http://stackoverflow.com/a/24213420

            var luminance = 0.299 * value.R + 0.587 * value.G + 0.114 * value.B;
            // The weighted luminance runs from 0 to 255 and is scaled to 0..1; pure red gives
            // 76.245 / 255 ≈ 0.3, which is below 0.5, so the result is White.
            var ratio     = luminance / 255;

            return ratio < .5 ? Color.White : Color.Black;
        }

        public static Color Blend(Color from, Color to, float amount)
        {
            var r = to.R - from.R;
            var g = to.G - from.G;
            var b = to.B - from.B;

            // Each channel moves by amount times the difference, truncated toward zero, and alpha
            // is 255; black to (200,100,50) at 0.5 gives (100,50,25), while amount 2 would give
            // 400 and Color.FromArgb throws.
            return Color.FromArgb(from.R + (int)(amount * r), from.G + (int)(amount * g), from.B + (int)(amount * b));
        }
    }
}
