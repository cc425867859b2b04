/*
 * Checks at run time that the element reference on top of the value stack matches a fixed element
 * definition, and reports an error through the error reporter when it does not. The stack is left
 * unchanged, so the element stays in its slot for the next operation. The same definition is used
 * for reference queries, for the operand scope and for the infix text.
 */
using System;
using Calendars;
using Constraints;
using Expressions2;
using Hosting;
using ModelHelpers;
using Properties;
using PropertyGrid;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Expressions
{
    internal class DefinitionCheckExpression : Operation
    {
        private readonly ElementDefinition definition;

        private readonly IDefinitionLookup definitionLookup;

        public DefinitionCheckExpression(ElementDefinition definition, IDefinitionLookup definitionLookup, int level)
        {
            this.definition = definition;
            this.definitionLookup = definitionLookup;
            SetArgumentCount(10 * level + 9);
            SetResultCount(0);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            int top = stackSize - 1;
            ElementRunSpace element = valueStack[top].GetElement();
            string message = null;
            // The first call passes false, so a successful match builds no message. Only on
            // failure is the check run again with true to fill the message before it is reported.
            if (!DefinitionMatcher.IsDefinitionMatchWithReport(element, definition, false, ref message))
            {
                DefinitionMatcher.IsDefinitionMatchWithReport(element, definition, true, ref message);
                errorReporter.ReportError(message, context, objectRunSpace, callerRunSpace);
            }
            // Evaluation goes on after a reported mismatch, and nothing is popped or pushed either
            // way.
            return Token2.Zero;
        }

        public override bool MakesObjectDefinitionReference(ObjectDefinition objectDefinition)
        {
            return definition as ObjectDefinition == objectDefinition;
        }

        public override void CollectReferencedObjects(IReferenceCollector collector)
        {
            ObjectDefinition objectDefinition = definition as ObjectDefinition;
            // A definition that is not an ObjectDefinition registers nothing with the collector.
            if (objectDefinition != null) collector.ObjectReferenced(objectDefinition);
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override Operand Scope => Operand.FromSource(this.definition);

        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            return this.JoinNames(popFunc, new Func<string>(this.GetReferenceName));
        }

        private string GetReferenceName()
        {
            ObjectDefinition objectDefinition = this.definition as ObjectDefinition;
            // Object definitions are named through the lookup, while any other definition uses its
            // own expression identifier.
            if (objectDefinition == null) return this.definition.ExpressionIdentifier;
            return this.definitionLookup.GetReferenceNameForDefinition(objectDefinition);
        }
    }
}
