/*
 * Event arguments carrying a single Enabled flag that starts as true.
 */
using System;

namespace Localization
{
	internal class EnabledEventArgs : EventArgs
	{
		public bool Enabled = true;
	}
}
