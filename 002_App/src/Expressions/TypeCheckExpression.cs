/*
 * Tests the element on top of the shared value stack against one stored element definition.
 * Evaluate asks DefinitionMatcher whether they match and overwrites that same slot with 1 or 0.
 * The reference members expose the definition only when it is a Storage.ObjectDefinition.
 * GetQualifiedName builds the infix name from ReferenceNames.IsKeyword and the definition's name.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers.Instructions;
using Expressions2;
using PropertyGrid;
using Properties;
using ModelHelpers;
using Calendars;
using Storage;
using LogExpressions;
using Constraints;
using ComponentExtensions;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;

namespace Expressions
{
	class TypeCheckExpression : Operation
	{
		readonly ElementDefinition definition;
		readonly IDefinitionLookup definitionLookup;

		public TypeCheckExpression(ElementDefinition input, Int32 level, IDefinitionLookup lookup)
		{
			SetArgumentCount(10 * level + 9);
			// The result count is zero because Evaluate replaces its operand in place, which
			// leaves the stack height unchanged.
			SetResultCount(0);
			definition = input;
			definitionLookup = lookup;
		}

		public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext instruction, ElementRunSpace associatedObject, ElementRunSpace associatedObjectRunSpace, ref Int32 vsptop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType aggUnit, Int32 aggCurrYear, Calendars.UnitConversions aggUnitDim, Boolean useParameterValues, IErrorReporter errorReporter)
		{
			Int32 value = vsptop - 1;
			ElementRunSpace target = valueStack[value].GetElement();
			String message = null;
			Boolean result = false;
			// The report text written into message is not read afterwards; only the boolean
			// outcome is kept.
			if (DefinitionMatcher.IsDefinitionMatchWithReport(target, definition, false, ref message))
			{
				result = true;
			}
			valueStack[value] = new ExpressionValue(result ? 1 : 0);
			return Token2.Zero;
		}
		#region Overrides
		public override Boolean MakesObjectDefinitionReference(Storage.ObjectDefinition objectDefinition)
		{
			// This compares by reference through the object cast, so an equal but distinct
			// definition does not count.
			return (object)definition == objectDefinition;
		}
		public override void CollectReferencedObjects(IReferenceCollector collector)
		{
			if (definition != null)
			{
				Storage.ObjectDefinition objectDefinition = definition as Storage.ObjectDefinition;
				if (objectDefinition != null)
				{
					collector.ObjectReferenced(objectDefinition);
				}
			}
		}
		public override Boolean RequiresRunSpaceToEvaluate()
		{
			return true;
		}
		public override String ToInfixString(Func<String> popFunc, Operation ins)
		{
			return JoinNames(popFunc, GetQualifiedName);
		}
		#endregion

		String GetQualifiedName()
		{
			String result = "{0}.{1}";
			String identifier = ReferenceNames.IsKeyword;
			Storage.ObjectDefinition objectDefinition = definition as Storage.ObjectDefinition;
			// Example: an object definition that the lookup names Widget yields IsKeyword followed
			// by ".Widget". Other definitions fall back to their ExpressionIdentifier.
			return String.Format(result, identifier, objectDefinition != null ? definitionLookup.GetReferenceNameForDefinition(objectDefinition) : definition.ExpressionIdentifier);
		}
	}
}
