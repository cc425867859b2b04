/*
 * Tests the two topmost stack values for equality and leaves 1 or 0 in the left operand's slot.
 * Two numbers are compared under the comparison mode of the object definition behind
 * objectRunSpace. That mode compares exactly, approximately with IsApproximatelyEqual and the
 * definition's pivot values, or exactly with a warning through ComparisonWarnings when the two
 * methods disagree. Other type pairs use ExpressionValue's own == operator.
 */
#region Using statements
using System;
using ModelHelpers;
using Expressions2;
using Storage;
using Localization;
using PeriodicStatistics;
using Buffers;
using App.Experiments;
using LogExpressions;
using Calendars;
using Properties;
using Descriptors;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine;
using Dorvetec.Engine.Expressions.Instructions;
using ExecutionContext = Calendars.ExecutionContext;
#endregion

namespace Expressions
{
    #region Run instruction
    internal class EqualInstruction : Operation
    {
        public EqualInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 3);
            // -1 matches Evaluate, which pops two values and leaves one flag.
            base.SetResultCount(-1);
        }
        /// \brief Perform the Equal Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            ExpressionValue leftValue = valueStack[num];
            ExpressionValue rightValue = valueStack[stackTop];
            // The ordering comparisons demand identical types, but equality only needs types that
            // ExpressionValue.CanConvert accepts, so convertible mismatches are not reported.
            if (!ExpressionValue.CanConvert(leftValue.ResultType, rightValue.ResultType))
            {
                errorReporter.ReportError(ResourceStrings.ErrorInvalidTypes(), executionContext, objectRunSpace, viewerObject);
            }
            if (leftValue.ResultType == Dorvetec.ExpressionResultType.Number && rightValue.ResultType == Dorvetec.ExpressionResultType.Number)
            {
                double left = leftValue.GetNumber();
                double right = rightValue.GetNumber();
                // The definition is read only for number pairs, so the comparison mode can differ
                // from one object definition to another.
                ObjectDefinition definition = (ObjectDefinition) objectRunSpace.ElementDefinition.Definition;
                switch (definition.GetComparisonMode())
                {
                    case FloatingPointComparisonMode.Exact:
                        valueStack[num] = ((left == right) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Approximate:
                        // Numbers within the tolerance set by the pivots count as equal, so 0.1 +
                        // 0.2 against 0.3, unequal bit for bit, can yield 1 here.
                        valueStack[num] = (DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY()) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Warn:
                        {
                            bool flag = left == right;
                            bool flag2 = DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY());
                            // A warning is raised only when the exact and approximate answers
                            // differ. For 0.1 + 0.2 against 0.3 the exact answer is false; if the
                            // approximate answer is true, the comparison is reported, and the
                            // exact result is still the one stored.
                            if (flag != flag2)
                            {
                                ComparisonWarnings.ReportComparison(objectRunSpace, executionContext, FloatingPointComparisonOperatorType.Equal, left, right, flag, this, errorReporter);
                            }
                            valueStack[num] = (flag ? 1 : 0);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                // Strings and other non-number pairs, including a number against a non-number,
                // fall through to ExpressionValue's == operator.
                valueStack[num] = ((leftValue == rightValue) ? 1 : 0);
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The right operand pops first, hence text2 before text in "a == b".
            return string.Format("{0} == {1}", text2, text);
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return InstructionClassification.Constant2;
            }
        }
    }
    #endregion
}
