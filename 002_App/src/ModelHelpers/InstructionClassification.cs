namespace ModelHelpers
{
	/// <summary>
	/// What an operation's result depends on. Constant2 operations give the same result for the
	/// same operands; Dynamic ones read references resolved at run time, which makes the compiled
	/// expression report dynamic references.
	/// </summary>
	internal enum InstructionClassification
	{
		None = 0,
		Constant2,
		Reference,
		Distribution,
		Dynamic,
	}
}
