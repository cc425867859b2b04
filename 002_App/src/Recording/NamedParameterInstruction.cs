/*
 * An expression operation that pushes the current element run space when it matches a given
 * definition; otherwise it reports an error and pushes a null element. Evaluate always pushes
 * exactly one value, matching the result count of one set in the constructor. ToInfixString
 * renders the reference as name.DefinitionName without popping any operands.
 */
using System;
using Calendars;
using Expressions2;
using Localization;
using LogExpressions;
using ModelHelpers;
using Properties;
using Storage;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;

namespace Recording
{
    class NamedParameterInstruction : Operation
    {
        readonly ElementDefinition definition;
        readonly string name;

        public NamedParameterInstruction(ElementDefinition definition, string name, int level)
        {
            this.definition = definition;
            this.name = name;
            this.SetArgumentCount(10 * level);
            this.SetResultCount(1);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, ElementRunSpace scopeRunSpace, ElementRunSpace elementRunSpace, ref int stackIndex, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int depth, UnitConversions unitConversions, bool strictValueTypes, IErrorReporter errorReporter)
        {
            // A missing element run space is reported with the parameter name and still gets a
            // null placeholder, so the stack grows by one on every path.
            if (elementRunSpace == null)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.ErrorRuntimeReferenceNullOrInvalidKeywordReferenceException(), name), context, objectRunSpace, elementRunSpace);
                valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace)null);
            }
            else
            {
                string errorText = null;
                // The match check fills errorText when it fails, and that text is what gets
                // reported.
                if (DefinitionMatcher.IsDefinitionMatchWithReport(elementRunSpace, definition, true, ref errorText))
                {
                    valueStack[stackIndex++] = new ExpressionValue(elementRunSpace);
                }
                else
                {
                    errorReporter.ReportError(errorText, context, objectRunSpace, elementRunSpace);
                    valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace)null);
                }
            }
            return Token2.Zero;
        }

        /// <summary>
        /// Evaluate reads elementRunSpace, so this instruction is always flagged as needing a run
        /// space.
        /// </summary>
        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override Operand Scope => Operand.FromSource(definition);

        /// <summary>
        /// For example, name p with definition Pump prints p.Pump.
        /// </summary>
        public override string ToInfixString(Func<string> popFunc, Operation instruction)
        {
            return string.Format("{0}.{1}", name, definition.Name);
        }
    }
}
