/*
 * Registers ATan as a one-argument math function that replaces the top stack value with its arc
 * tangent in radians, leaving stackTop unchanged.
 */
#region Using statements
using System;
using ModelHelpers;
using Expressions2;
using Localization;
using Storage;
using PeriodicStatistics;
using App.Experiments;
using LogExpressions;
using Calendars;
using Properties;
using Descriptors;
using ValueProviders;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine;
using Dorvetec.Engine.Expressions.Instructions;
using Dorvetec;
using ExecutionContext = Calendars.ExecutionContext;
#endregion
namespace Instructions
{
    #region Run instruction
    /// <summary>
    /// The attribute ties this class to the name "ATan" in the Math instruction namespace.
    /// </summary>
    [InstructionAttribute(Dorvetec.Containers.Instructions.NamedInstructionNamespace.Math, new string[] { "ATan" })]
    internal class ATanInstruction : ParameterizedNode
    {
        public ATanInstruction(int entryNum) : base(entryNum)
        {
            // Exactly one argument is required; with a result count of 0 the result overwrites
            // that argument in place.
            RequiredParameterCount = 1;
            SetResultCount(0);
        }
        /// \brief Perform the Atan operation
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext executionContext, ElementRunSpace currObject, ElementRunSpace viewerObject, ref int stackTop, ExpressionValue[] valueStack, UnitType defaultTimeConstant, int defaultPrecision, UnitConversions unitConversions, bool checkPrecision, IErrorReporter errorReporter)
        {
            // num indexes the top value, since stackTop points one past it.
            int num = stackTop - 1;
            // Any input is accepted and results lie in [-π/2, π/2]. 1 gives π/4, infinities map to
            // ±π/2 and NaN stays NaN.
            valueStack[num] = Math.Atan(valueStack[num]);
            return Token2.Zero;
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
