/*
 * Picks the breakpoint icon for an item from its Enabled flag. Both bitmaps are loaded from
 * resources on the first call and the cached pair is reused afterwards.
 */
using System.Drawing;

namespace ModelHelpers
{
	internal static class IndicatorFactory
	{
		private static Bitmap enabledIcon;
		private static Bitmap disabledIcon;
		internal static Bitmap SelectIcon(Properties2.BreakpointItem controlToCheck)
		{
			if (enabledIcon == null) { enabledIcon = global::Localization.ResourceStrings.BreakpointEnabledImage(); }
			if (disabledIcon == null) { disabledIcon = global::Localization.ResourceStrings.BreakpointDisabledImage(); }
			if (!(controlToCheck.Enabled)) { return disabledIcon; }
			return enabledIcon;
		}
	}
}
