/*
 * Pairs an int with a StatisticsOption. Plain ints convert implicitly with Option0, while
 * CreateWithMarker sets Option1, which RowSetFence turns into StatisticsLevel.Level1 table
 * lookups.
 */
using System.Runtime.CompilerServices;

namespace Descriptors
{
	internal struct FenceToken
	{
		private readonly int value;
		private readonly StatisticsOption kind;
		public FenceToken(int value, StatisticsOption kind = StatisticsOption.Option0)
		{
			this.value = value;
			this.kind = kind;
		}
		public static implicit operator FenceToken(int value)
		{
			return new FenceToken(value);
		}
		public static FenceToken CreateWithMarker(int value)
		{
			return new FenceToken(value, StatisticsOption.Option1);
		}

		[SpecialName]
		public readonly int Value()
		{
			return value;
		}

		[SpecialName]
		public readonly StatisticsOption Kind()
		{
			return kind;
		}
	}
}
