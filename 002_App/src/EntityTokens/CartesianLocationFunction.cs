/*
 * Combines the top three numbers on the expression value stack into one three-part value. It
 * consumes three slots and leaves one.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using ValueProviders;
	using ModelHelpers;
	using Properties;
	using Storage;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.LocationAt, "Cartesian")]
	internal class CartesianLocationFunction : ParameterizedNode
	{

		public CartesianLocationFunction(int position) : base(position)
		{
			RequiredParameterCount = 3;
			// The result count is -2 because three inputs go in and one output comes out.
			SetResultCount(-2);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			var x = valueStack[base1 - 3].GetNumber();
			var y = valueStack[base1 - 2].GetNumber();
			var z = valueStack[base1 - 1].GetNumber();
			// Example: with base1 at 5, the inputs sit in slots 2, 3 and 4. base1 becomes 3, so
			// the result overwrites slot 2, which held x.
			base1 = base1 - 2;
			valueStack[base1 - 1] = new ExpressionValue(x, y, z);
			return Token2.Zero;

		}
		public override Operand Scope => Operand.FailedState;

	}

}
