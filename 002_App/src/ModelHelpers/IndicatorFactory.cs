using System.Drawing;

namespace ModelHelpers
{
	internal static class IndicatorFactory
	{
		private static Bitmap enabledIcon;
		private static Bitmap disabledIcon;
		/// <summary>
		/// Both icons are created on the first call and reused afterwards. A null item throws.
		/// </summary>
		internal static Bitmap SelectIcon(Properties2.BreakpointItem controlToCheck)
		{
			if (enabledIcon == null) { enabledIcon = Localization.Messages.D(); }
			if (disabledIcon == null) { disabledIcon = Localization.Messages.d(); }
			if (!(controlToCheck.Enabled)) { return disabledIcon; }
			return enabledIcon;
		}
	}
}
