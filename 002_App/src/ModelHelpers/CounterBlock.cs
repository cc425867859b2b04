/*
 * Holds eight plain integer counters with no behaviour, all starting at zero.
 */
namespace ModelHelpers
{
	internal class CounterBlock
	{
		public int FirstValue;
		public int SecondValue;
		public int ThirdValue;
		public int FourthValue;
		public int FifthValue;
		public int SixthValue;
		public int SeventhValue;
		public int EighthValue;

		public CounterBlock()
		{
		}
	}
}
