/*
 * Maps a string to one of a fixed set of named colors. The static constructor builds the list once
 * from a known-color enum, keeping only fairly saturated, mid-brightness colors. PickColor then
 * indexes that list by the string's hash, so equal strings get the same color within a process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Dorvetec.Utils;

namespace Scheduling {
    internal static class ColorPalette {
        public static Color PickColor(string propertyDefiner) => _colorsThatColorPaletteWillReturn[Math.Abs(propertyDefiner.GetHashCode()) % _colorsThatColorPaletteWillReturn.Count];

        #region Data
        private static readonly List<Color> _colorsThatColorPaletteWillReturn = new();
        #endregion

        #region Constructor
        static ColorPalette() => _colorsThatColorPaletteWillReturn =
                                    Enum.GetValues(typeof(DorvetecKnownColor)).Cast<DorvetecKnownColor>().Select((x) => Color.FromName(x.ToString())).Where(IsSuitableColor).ToList();
        #endregion

        #region Helpers
        private static bool IsSuitableColor(Color x) {
            const double minSaturation = .4;
            const double minBrightness = .4;
            const double maxBrightness = .65;
            var hslColorSaturation = x.GetSaturation();
            var hslColorBrightness = x.GetBrightness();
            // Saturation must exceed 0.4 and brightness must fall in (0.4, 0.65]. For example, Red
            // (saturation 1, brightness 0.5) is kept, while White (brightness 1) and Gray
            // (saturation 0) are dropped.
            return hslColorSaturation > minSaturation && hslColorBrightness > minBrightness && hslColorBrightness <= maxBrightness;
        }
        #endregion
    }
}
