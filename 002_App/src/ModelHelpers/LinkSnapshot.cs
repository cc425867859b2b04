/*
 * Immutable pair of a symbol instance and a text label; Empty is the default value, with both
 * fields null.
 */
using System;

namespace ModelHelpers
{
	internal struct LinkSnapshot
	{
		public readonly Visuals.SymbolInstance Element;

		public readonly String Label;

		public LinkSnapshot(Visuals.SymbolInstance __CurrentDorvetecParent, String __ErrMessage)
		{
			Element = __CurrentDorvetecParent;
			Label = __ErrMessage;
		}

		public readonly static LinkSnapshot Empty;
	}
}
