/*
 * Replaces the element reference on top of the value stack with that element's name as a text
 * value. When the element is the root of the model, a runtime warning is raised through the
 * element's run context, but the name is still pushed. A null element is reported as a null
 * reference error and leaves the slot unchanged.
 */
using System;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Resources2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace Expressions
{
    internal class ModelNameExpression : Operation
    {
        public ModelNameExpression(int level)
        {
            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            int top = stackSize - 1;
            ElementRunSpace element = valueStack[top].GetElement();
            if (element != null)
            {
                if (element.IsRoot())
                {
                    // This is only a warning: evaluation does not stop, and the root's name is
                    // still returned below.
                    element.GetRunContext().runtimeWarningHandler(objectRunSpace, new RuntimeWarning("AskingForNameOfTopLevelModel"), (object)context as TokenRunSpace2, ResourceStrings.WarningAskingForNameOfTopLevelModelTitle(), ResourceStrings.WarningAskingForNameOfTopLevelModelContent(), string.Empty);
                }
                // The stack size does not change, because the name takes the element's slot.
                valueStack[top] = new ExpressionValue(element.Name);
            }
            else
            {
                errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
            }
            return Token2.Zero;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            return this.JoinNames(popFunc, () => ReferenceNames.NameKeyword);
        }
    }
}
