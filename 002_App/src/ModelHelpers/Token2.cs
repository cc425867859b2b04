/*
 * Immutable wrapper around one int that Evaluate returns; Zero holds 0.
 */
namespace ModelHelpers
{
	internal struct Token2
	{
		readonly int pvalue;

		public Token2(int value)
		{
			this.pvalue = value;
		}

		public int GetValue()
		{
			return this.pvalue;
		}

		public static readonly Token2 Zero = new Token2(0);
	}
}
