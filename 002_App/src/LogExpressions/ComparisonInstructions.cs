using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using System;

namespace LogExpressions
{
    /// <summary>
    /// An instruction used to check if two floating point numbers are within a tolerance of each other (e.g. 1.0E-09).
    /// </summary>
    /// <remarks>
    /// User can override this by specifying a third and fourth parameter.  The third parameter is equality tolerance
    /// and the fourth is margin (for huge numbers).
    /// </remarks>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "AlmostEqual" })]
    class AlmostEqualInstruction : ValueProviders.ParameterizedNode
    {
        // The two trailing arguments are optional: 2, 3 or 4 arguments are accepted.
        private const int MaxParameterCount = 4; // x, y, tolerance and margin.

        // Default maximum tolerances
        const double MaxRelativeDifference = 1e-9;

        // Absolute floor used near zero, where a relative tolerance alone would reject values that
        // differ only by rounding.
        const double MaxMargin = 1e-12;

        /// <summary>
        /// Constructs an AlmostEquals instruction.
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public AlmostEqualInstruction(int numPrecedingInstructions)
            : base(numPrecedingInstructions)
        {
            // Starts with x and y only; each extra argument counted raises the requirement.
            RequiredParameterCount = 2;
            // Two values in and one out gives a net stack change of -1.
            SetResultCount(-1);
        }

        public override string IncrementParameterCount()
        {
            CurrentParameterCount++;
            // A fifth argument is rejected with an error message rather than an exception.
            if (CurrentParameterCount > MaxParameterCount)
            {
                return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
            }

            if (CurrentParameterCount > RequiredParameterCount)
            {
                RequiredParameterCount = CurrentParameterCount;
                // The result count tracks the argument count: 3 arguments give -2 and 4 give -3,
                // since all are popped and one result stays.
                SetResultCount(1 - RequiredParameterCount);
            }

            return null;
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var maxMargin = MaxMargin;
            var maxDifference = MaxRelativeDifference;
            // Arguments come off the stack in reverse, so the margin, which is the fourth
            // argument, is popped first.
            if (CurrentParameterCount == MaxParameterCount)
            {
                maxMargin = valueStack[--stackIndex].GetNumber();
                // A negative or NaN tolerance is reported but still used; evaluation is not
                // stopped.
                if (Double.IsNaN(maxMargin) || maxMargin < 0)
                {
                    errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorMathAlmostEqualInvalidAbsoluteTolerance(), maxMargin), context, objectRunSpace, callerRunSpace);
                }
            }

            // With three or four arguments the relative tolerance sits just above x and y once the
            // margin is gone.
            if (CurrentParameterCount >= 3)
            {
                maxDifference = valueStack[--stackIndex].GetNumber();
                if (Double.IsNaN(maxDifference) || maxDifference < 0)
                {
                    errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorMathAlmostEqualInvalidRelativeTolerance(), maxDifference), context, objectRunSpace, callerRunSpace);
                }
            }

            var right = valueStack[--stackIndex].GetNumber();
            // The left operand is read in place and its slot takes the result, so the stack ends
            // one lower than after the right pop.
            var left = valueStack[stackIndex - 1].GetNumber();

            // The result is 1 or 0 rather than a boolean so it fits numeric expressions.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(Buffers.DoubleExtensions.IsApproximatelyEqual(left, right, maxDifference, maxMargin) ? 1 : 0); // value remains on the stack.
            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                // Classed the same as the other comparisons: the result depends only on its
                // arguments.
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }

    /// <summary>
    /// An instruction used to check if two floating point numbers are equals.
    /// </summary>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "Equal" })]
    class EqualInstruction : ValueProviders.ParameterizedNode
    {
        /// <summary>
        /// Constructs Equal
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public EqualInstruction(int numPrecedingInstructions) : base(numPrecedingInstructions)
        {
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var right = valueStack[--stackIndex].GetNumber();
            var left = valueStack[stackIndex - 1].GetNumber();

            // Exact comparison with no tolerance; NaN never equals itself here, and computed
            // values that differ only by rounding give 0.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(left == right ? 1 : 0); // value remains on the stack.

            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }

    /// <summary>
    /// An instruction used to check if two floating point numbers are greater than but not equals.
    /// </summary>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "GreaterThan" })]
    class GreaterThanInstruction : ValueProviders.ParameterizedNode
    {
        /// <summary>
        /// Constructs GreaterThan
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public GreaterThanInstruction(int numPrecedingInstructions) : base(numPrecedingInstructions)
        {
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var right = valueStack[--stackIndex].GetNumber();
            var left = valueStack[stackIndex - 1].GetNumber();

            // Any comparison against NaN gives 0.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(left > right ? 1 : 0); // value remains on the stack.

            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }

    /// <summary>
    /// An instruction used to check if two floating point numbers are greater than or equal
    /// </summary>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "GreaterThanOrEqual" })]
    class GreaterThanOrEqualInstruction : ValueProviders.ParameterizedNode
    {
        /// <summary>
        /// Constructs GreaterThanOrEqual instruction
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public GreaterThanOrEqualInstruction(int numPrecedingInstructions) : base(numPrecedingInstructions)
        {
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var right = valueStack[--stackIndex].GetNumber();
            var left = valueStack[stackIndex - 1].GetNumber();

            // Any comparison against NaN gives 0, even NaN against NaN.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(left >= right ? 1 : 0); // value remains on the stack.

            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }

    /// <summary>
    /// An instruction used to check if one double is less than but not equals the other double.
    /// </summary>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "LessThan" })]
    class LessThanInstruction : ValueProviders.ParameterizedNode
    {
        /// <summary>
        /// Constructs LessThan instruction
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public LessThanInstruction(int numPrecedingInstructions) : base(numPrecedingInstructions)
        {
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var right = valueStack[--stackIndex].GetNumber();
            var left = valueStack[stackIndex - 1].GetNumber();

            // Any comparison against NaN gives 0.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(left < right ? 1 : 0); // value remains on the stack.

            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }

    /// <summary>
    /// An instruction used to check if one double is less than or equal the other double.
    /// </summary>
    [ModelHelpers.Instruction(NamedInstructionNamespace.Math, new string[] { "LessThanOrEqual" })]
    class LessThanOrEqualInstruction : ValueProviders.ParameterizedNode
    {
        /// <summary>
        /// Constructs LessThanOrEqual Instruction.
        /// </summary>
        /// <param name="numPrecedingInstructions">The preceding instructions, usually two: x and y</param>
        public LessThanOrEqualInstruction(int numPrecedingInstructions) : base(numPrecedingInstructions)
        {
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext context, ElementRunSpace blockRunSpace, ElementRunSpace callerRunSpace, ref int stackIndex, Expressions2.ExpressionValue[] valueStack, UnitType unitType, int childIndex, Calendars.UnitConversions unitConversions, bool reviewing, Properties.IErrorReporter errorReporter)
        {
            var right = valueStack[--stackIndex].GetNumber();
            var left = valueStack[stackIndex - 1].GetNumber();

            // Any comparison against NaN gives 0.
            valueStack[stackIndex - 1] = (Expressions2.ExpressionValue)(left <= right ? 1 : 0); // value remains on the stack.

            return ModelHelpers.Token2.Zero;
        }

        public override ModelHelpers.InstructionClassification Classification
        {
            get
            {
                return ModelHelpers.InstructionClassification.Constant2;
            }
        }
    }
}
