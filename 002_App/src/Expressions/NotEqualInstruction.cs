/*
 * Evaluates left != right on the two topmost stack values and leaves 1 or 0 in the left slot.
 * Number pairs use the object definition's comparison mode. That mode is exact, or approximate,
 * where values within IsApproximatelyEqual's tolerance count as equal and so not unequal. In Warn
 * mode the exact answer is stored and ComparisonWarnings reports whenever the approximate answer
 * differs. No type check is made, so every pair reaches a comparison.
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
    internal class NotEqualInstruction : Operation
    {
        public NotEqualInstruction(int entryNum)
        {
            base.SetArgumentCount(10 * entryNum + 3);
            // -1 because two values are consumed and one flag is left.
            base.SetResultCount(-1);
        }
        /// \brief Perform the NotEqual Run Operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // With stackTop 5 the operands are slots 3 and 4, and the flag lands in slot 3.
            stackTop = stackTop - 1;
            int num = stackTop - 1;
            ExpressionValue leftValue = valueStack[num];
            ExpressionValue rightValue = valueStack[stackTop];
            if (leftValue.ResultType == Dorvetec.ExpressionResultType.Number && rightValue.ResultType == Dorvetec.ExpressionResultType.Number)
            {
                double left = leftValue.GetNumber();
                double right = rightValue.GetNumber();
                // The mode comes from the object definition behind objectRunSpace and is read only
                // when both operands are numbers.
                ObjectDefinition definition = (ObjectDefinition) objectRunSpace.ElementDefinition.Definition;
                switch (definition.GetComparisonMode())
                {
                    case FloatingPointComparisonMode.Exact:
                        valueStack[num] = ((left != right) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Approximate:
                        // This is the inverse of EqualInstruction's approximate test: 0.1 + 0.2
                        // against 0.3 gives 0 here if the pair is within tolerance.
                        valueStack[num] = (!DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY()) ? 1 : 0);
                        break;
                    case FloatingPointComparisonMode.Warn:
                        {
                            bool flag = left != right;
                            bool flag2 = !DoubleExtensions.IsApproximatelyEqual(left, right, definition.GetPivotX(), definition.GetPivotY());
                            // A disagreement, such as exact true but approximate false for a near
                            // pair, is reported, and the exact result is stored.
                            if (flag != flag2)
                            {
                                ComparisonWarnings.ReportComparison(objectRunSpace, executionContext, FloatingPointComparisonOperatorType.NotEqual, left, right, flag, this, errorReporter);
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
                // Mixed or non-number pairs use ExpressionValue's != operator.
                valueStack[num] = ((leftValue != rightValue) ? 1 : 0);
            }
            return Token2.Zero;
        }
        /// \brief Perform the InfixString expression translation
        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            string text = popFunc.Invoke();
            string text2 = popFunc.Invoke();
            // The right operand pops first, hence text2 leads in "a != b".
            return string.Format("{0} != {1}", text2, text);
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
