/*
 * Evaluates left >= right on the two topmost stack values and leaves 1 or 0 in the left slot.
 * Number pairs follow the object definition's comparison mode. In approximate mode, values within
 * IsApproximatelyEqual's tolerance count as equal, so >= holds for a left value slightly below the
 * right. Warn mode stores the exact answer and reports through ComparisonWarnings whenever the
 * approximate answer differs.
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
    internal class GreaterOrEqualInstruction : Operation
    {
        public GreaterOrEqualInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 4);
            // -1 because two operands are popped and one flag is pushed back.
            base.SetResultCount(-1);
        }
        /// \brief Perform the GreaterOrEqual Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // After the decrement, num indexes the left operand and stackTop the right; stackTop 5
            // compares slots 3 and 4 and writes slot 3.
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            ExpressionValue leftValue = valueStack[num];
            ExpressionValue rightValue = valueStack[stackTop];
            // Ordering comparisons require identical result types, which is stricter than the
            // CanConvert test EqualInstruction uses.
            if (leftValue.ResultType != rightValue.ResultType)
            {
                errorReporter.ReportError(ResourceStrings.ErrorInvalidTypes(), executionContext, objectRunSpace, viewerObject);
            }
            if (leftValue.ResultType == Dorvetec.ExpressionResultType.Number && rightValue.ResultType == Dorvetec.ExpressionResultType.Number)
            {
                double left = leftValue.GetNumber();
                double right = rightValue.GetNumber();
                ObjectDefinition definition = (ObjectDefinition) objectRunSpace.ElementDefinition.Definition;
                switch (definition.GetComparisonMode())
                {
                    case FloatingPointComparisonMode.Exact:
                        valueStack[num] = ((left >= right) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Approximate:
                        // The result is 1 when left is strictly greater or equal within tolerance.
                        // Left 2.9999999999 against 3 gives 0 exactly, but 1 here if the gap is
                        // within tolerance.
                        valueStack[num] = ((left > right || DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY())) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Warn:
                        {
                            bool flag = left >= right;
                            bool flag2 = left > right || DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY());
                            // The answers disagree, for example, when left is just below right but
                            // within tolerance. The exact answer is false and the approximate one
                            // true, so the comparison is reported and 0 is stored.
                            if (flag != flag2)
                            {
                                ComparisonWarnings.ReportComparison(objectRunSpace, executionContext, FloatingPointComparisonOperatorType.GreaterThanOrEqual, left, right, flag, this, errorReporter);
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
                // Non-number pairs, such as strings, use ExpressionValue's >= operator.
                valueStack[num] = ((leftValue >= rightValue) ? 1 : 0);
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The right operand pops first, so text2 leads, giving "a >= b".
            return string.Format("{0} >= {1}", text2, text);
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
