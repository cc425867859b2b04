using System.Collections.Generic;

namespace Properties {
	/// <summary>
	/// Case-insensitive comparison that ignores backticks
	/// </summary>
	class BacktickInsensitiveComparer: IComparer<string> {
		/// <summary>
		/// Backticks are removed from both strings before comparing them without regard to case;
		/// null inputs are not handled.
		/// </summary>
		public int Compare(string x, string y) {
			return string.Compare(x.Replace("`",""), y.Replace("`", ""), true);
		}
	}
}
