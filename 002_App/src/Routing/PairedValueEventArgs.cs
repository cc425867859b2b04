/*
 * Immutable event data carrying two doubles, set once by the constructor and read through First
 * and Second.
 */
using System;

namespace Routing
{
	internal class PairedValueEventArgs : EventArgs
	{
		private readonly double second;

		private readonly double first;

		public double First()
		{
			return first;
		}

		public double Second()
		{
			return second;
		}

		public PairedValueEventArgs(double first, double second)
		{
			this.first = first;
			this.second = second;
		}
	}
}
