/*
 * Tests whether the element reference on top of the expression value stack has a given model
 * element definition. The reference is replaced with 1.0 for a match and 0.0 otherwise. The same
 * stored definition is what MakesElementReference compares against and what names the operator in
 * infix text.
 */
namespace Expressions
{
	using System;

	using ComponentExtensions;
	using Localization;
	using LogExpressions;
	using Expressions2;
	using Calendars;
	using Properties;
	using Storage;
	using ModelHelpers;

	class ElementIdentityOperator : Operation
	{

		private readonly ModelElement element;
		public ElementIdentityOperator(ModelElement definition, int position)
		{
			this.SetArgumentCount(10 * position + 9);
			SetResultCount(0);
			element = definition;
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext attachedExecutionEngine, ElementRunSpace thisStep,
			ElementRunSpace nextStep, ref int base1, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitContext,
			int unitContextTopIndex, Calendars.UnitConversions unitConversions, bool isForExpressionEvaluation,
			IErrorReporter errorReporter)
		{

			int i = base1 - 1;
			ElementRunSpace value = valueStack[i].GetElement();
			bool result = false;
			// A null element reference gives 0.0.
			if (value != null) result = value.ElementDefinition == element;
			valueStack[i] = result ? 1.0 : 0.0;
			return Token2.Zero;

		}

		public override bool MakesElementReference(ModelElement definition) { return definition == element; }
		public override bool RequiresRunSpaceToEvaluate() { return true; }
		public override string ToInfixString(Func<string> popFunc, Operation parentOperation)
		{
			return this.JoinNames(popFunc, GetDisplayName);
		}
		private string GetDisplayName()
		{
			// The display text is ReferenceNames.IsKeyword, a dot, then the element's instance
			// name.
			return $"{ReferenceNames.IsKeyword}.{element.InstanceName}";
		}

	}

}
