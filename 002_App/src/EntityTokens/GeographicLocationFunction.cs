/*
 * Turns a latitude and longitude from the expression value stack into a world position through the
 * run context's expression tracker. It consumes two slots and leaves one three-part value.
 */
namespace EntityTokens
{
	using System;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using ValueProviders;
	using ModelHelpers;
	using Properties;
	using Storage;

	[Instruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.LocationAt, "Geographic")]
	internal class GeographicLocationFunction : ParameterizedNode
	{

		public GeographicLocationFunction(int position) : base(position)
		{
			RequiredParameterCount = 2;
			SetResultCount(-1);
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{
			// The result stays all NaN when no tracker is reachable or the coordinates are out of
			// range.
			DorvetecTypes.Vector3 location = new DorvetecTypes.Vector3(
			   double.NaN,
			   double.NaN,
			   double.NaN);
			// Without a run context or tracker the arguments are never read, but they are still
			// popped below.
			if (((ElementRunSpace)objectRunSpace)?.GetRunContext()?.ExpressionTracker() != null)
			{
				double latitude = valueStack[base1 - 2].GetNumber();
				double longitude = valueStack[base1 - 1].GetNumber();
				// The bounds are inclusive: latitude from -90 to 90 and longitude from -180 to
				// 180. NaN inputs fail both comparisons.
				if (Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180)
				{
					location = ((ElementRunSpace)objectRunSpace).GetRunContext().ExpressionTracker().ToWorldPosition(new DorvetecTypes.GeographicPoint(latitude, longitude));
				}
			}
			// Example: with base1 at 4, latitude comes from slot 2 and longitude from slot 3.
			// base1 drops to 3 and the position is written into slot 2.
			valueStack[--base1 - 1] = new ExpressionValue(location.x, location.y, location.z);
			return Token2.Zero;

		}
		public override Operand Scope => Operand.FailedState;

	}

}
