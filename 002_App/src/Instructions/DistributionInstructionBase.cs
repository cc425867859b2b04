/*
 * Defines expression instructions that draw random samples from named distributions, plus three
 * string functions, all working on a shared value stack that Evaluate reads and writes through
 * stackIndex. Each distribution class derives from one base class, which counts arguments as a
 * call is parsed and accepts one extra trailing argument as a stream number. The base keeps the
 * declared result count equal to the net stack change that Evaluate makes. IncrementParameterCount
 * must run once per argument before Evaluate, because Evaluate relies on RequiredParameterCount to
 * know whether a stream number sits on top of the stack. At evaluation an instruction pops the
 * optional stream, gets a ModelRun through RandomStreamLocator, samples from
 * EventRegistry().GetStream(n), and writes the result into the first argument's slot; any
 * SystemException is reported rather than rethrown.
 */
#nullable enable

using System;
using Dorvetec;
using Dorvetec.Containers.Instructions;
using Dorvetec.DorvetecEnums;
using Expressions2;
using Localization;
using Properties;
using ModelHelpers;
using App.Experiments;
using Calendars;
using ValueProviders;
using Hosting;
using Instructions;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

// ReSharper disable once CheckNamespace
namespace Instructions
{
    #region DistributionInstructionBase

    /// <summary>
    /// Class representing the distribution instructions. This includes X = Normal(Mean, StdDev).
    /// </summary>
    internal abstract class DistributionInstructionBase : ParameterizedNode
    {
        /// <summary>
        /// The parameter count including the optional trailing stream argument, fixed at
        /// construction as the distribution's own count plus one. IncrementParameterCount compares
        /// against it to detect that a stream number was supplied.
        /// </summary>
        private readonly int parameterCountWithStream;

        /// <summary>
        /// Contructor for a REAL distribution
        /// </summary>
        public DistributionInstructionBase(int id, int parameterCount)
            : base(id)
        {
            // Starts out assuming there is no stream argument. IncrementParameterCount raises it
            // by one when the extra argument appears, and each Evaluate checks it to decide
            // whether to pop a stream number.
            RequiredParameterCount = parameterCount;
            parameterCountWithStream = parameterCount + 1;
            // The result count equals the net change Evaluate makes to stackIndex: it pops
            // parameterCount values and leaves one result. For Normal, with 2 parameters, that is
            // 1 - 2 = -1.
            SetResultCount(1 - parameterCount);
        }

        /// <summary>
        /// Called once for each argument as the call is parsed. Trace for a two-parameter
        /// distribution: calls 1 and 2 return null; call 3 equals parameterCountWithStream, so the
        /// stream is accepted and the result count becomes -2; call 4 exceeds the new required
        /// count of 3 and returns the error text. Null means the argument was accepted, and having
        /// too few arguments is not reported here.
        /// </summary>
        public override string? IncrementParameterCount()
        {
            ++CurrentParameterCount;
            if (CurrentParameterCount == parameterCountWithStream)
            {
                // Switching the required count here is what later makes Evaluate treat the top of
                // the stack as a stream number.
                RequiredParameterCount = parameterCountWithStream;
                // Keeps the result count in step with the extra value that is popped, so the
                // stack-depth bookkeeping matches Evaluate.
                SetResultCount(1 - parameterCountWithStream);
                return null;
            }

            // Before the stream is accepted the count cannot exceed RequiredParameterCount,
            // because reaching parameterCountWithStream is caught above. An error is therefore
            // returned only for arguments after the stream number.
            return CurrentParameterCount > RequiredParameterCount ? ResourceStrings.ErrorInvalidNumberOfParameters() : null;
        }

        /*
         * The distributions are inherently RunSpace dependent because of the captive
         * random variate streams they reference.
         */
        public override bool RequiresRunSpaceToEvaluate()
        {
            // Returning true for every subclass fits Evaluate, which always resolves its ModelRun
            // from objectRunSpace and context.
            return true;
        }

        /// <summary>
        /// Puts every subclass under the distribution classification. The string instructions at
        /// the end of this file derive from ParameterizedNode directly and do not inherit it.
        /// </summary>
        public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Distribution;
    }

    #endregion
}

// ReSharper disable once CheckNamespace
namespace Resources2
{
    #region ExponentialInstruction

    /*
    Parameter 1: Mean
    Parameter 2 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for exponential random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Exponential"])]
    internal class ExponentialInstruction(int id) : DistributionInstructionBase(id, 1)
    {
        /// <summary>
        /// Stack layout on entry: the mean is at stackIndex - 1, with the stream number above it
        /// when one was parsed. The sample replaces the mean in place, so with no stream stackIndex
        /// is unchanged, matching the result count of 0.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            // Stream 0 is used when the call has no stream argument.
            int streamNumber = 0;
            // RandomStreamLocator tries the run context of the object run space first, then that
            // of the execution context's parent object run space, then the execution context
            // itself as a TokenRunSpace2. It returns null if none of these yields a run context.
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            // True only after IncrementParameterCount saw a second argument, so the top of the
            // stack is the stream number rather than the mean.
            if (RequiredParameterCount == 2)
            {
                // Pops the stream number. The double is truncated toward zero, so 2.9 selects
                // stream 2, and -0.5 becomes 0 and passes the check below.
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    // Evaluation continues after the report, with the same stream number.
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // After any stream pop, the single argument sits directly below stackIndex.
            int firstArgument = stackIndex - 1;
            try
            {
                // The sample overwrites the argument's slot, which becomes the instruction's
                // result on the stack.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Exponential((double)valueStack[firstArgument], disableRandomness);
            }
            catch (SystemException systemException)
            {
                // On a SystemException the message is reported and the slot still holds the mean,
                // so the expression goes on with that value instead of a sample.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            return Token2.Zero;
        }
    }

    #endregion
}

// ReSharper disable once CheckNamespace
namespace Textures
{
    #region PoissonInstruction

    /*
    Parameter 1: Mean
    Parameter 2 (optional): Stream number.
     */

    /// <summary>
    /// Provides support for Poisson random variate generation and the probability mass function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Poisson"])]
    internal class PoissonInstruction(int id) : DistributionInstructionBase(id, 1)
    {
        /// <summary>
        /// Uses the same stack protocol as the exponential instruction: one argument, the mean, is
        /// replaced in place by a Poisson sample, and an optional stream number is popped from
        /// above it.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 2)
            {
                // Popped only when the parsed call had two arguments; otherwise the top of the
                // stack is the mean itself.
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // The index of the mean. For example, with stackIndex at 4 after the stream pop, the
            // mean is read from and written to slot 3.
            int firstArgument = stackIndex - 1;
            try
            {
                // The stream's Poisson result is cast back to an ExpressionValue before it is
                // stored.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Poisson((double)valueStack[firstArgument], disableRandomness);
            }
            catch (SystemException systemException)
            {
                // The slot keeps the original mean when sampling fails.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            return Token2.Zero;
        }
    }

    #endregion

    #region GeometricInstruction

    /*
    Parameter 1: Probability
    Parameter 2 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for geometric random variate generation and the probability mass function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Geometric"])]
    internal class GeometricInstruction(int id) : DistributionInstructionBase(id, 1)
    {
        /// <summary>
        /// Takes a probability as its only argument, and the sample is stored where the probability
        /// was.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 2)
            {
                // The stream number is truncated to int in the same way as for the other
                // distributions.
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 1;
            try
            {
                // The probability is passed on unchanged. No range check is made here, and any
                // SystemException that the stream's Geometric method throws is reported below.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Geometric((double)valueStack[firstArgument], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            return Token2.Zero;
        }
    }

    #endregion

    #region LogLogisticInstruction

    /*
    Parameter 1: Scale
    Parameter 2: Shape
    Parameter 3 (optional): Stream number.
     */
    /// <summary>
    /// Provides support for loglogistic random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["LogLogistic"])]
    internal class LogLogisticInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Two arguments, scale then shape, occupy the two slots below stackIndex after any stream
        /// pop. The first parameter is the deepest because it was pushed first.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // Worked example: with stackIndex 7 after popping the stream, scale is at 5 and shape
            // is at 6.
            int firstArgument = stackIndex - 2;
            try
            {
                // The result is written over the scale slot; the shape slot is released by the
                // decrement below.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).LogLogistic((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Lowers the stack by one so that the result in the first slot is the top. Together
            // with a stream pop this gives the result count of -2.
            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region BinomialInstruction

    /*
    Parameter 1: Probability
    Parameter 2: Number of trials
    Parameter 3 (optional): Stream number. 
    */
    /// <summary>
    /// Provides support for binomial random variate generation, the probability mass function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Binomial"])]
    internal class BinomialInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Takes the probability first, the number of trials second, and an optional stream number
        /// third.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // The trial count is floored before conversion to int, so 3.9 trials becomes 3 and
                // -2.5 becomes -3. The probability is passed as it is.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Binomial((double)valueStack[firstArgument], (int)Math.Floor((double)valueStack[firstArgument + 1]), disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Drops the trials slot, leaving the result in the probability slot.
            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region NegativeBinomialInstruction

    /*
    Parameter 1: Probability
    Parameter 2: Successes.
    Parameter 3 (optional): Stream number.
    */
    /// <summary>
    /// Provides support for negative binomial random variate generation and the probability mass function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["NegativeBinomial"])]
    internal class NegativeBinomialInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Follows the binomial layout: probability, then number of successes, then an optional
        /// stream number.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // Successes are floored to an integer in the same way as binomial trials.
                valueStack[firstArgument] =
                    (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).NegativeBinomial((double)valueStack[firstArgument], (int)Math.Floor((double)valueStack[firstArgument + 1]), disableRandomness);
            }
            catch (SystemException systemException)
            {
                // On failure the slot keeps the probability, while stackIndex is still lowered
                // below, so the stack depth matches the declared result count either way.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region PearsonVIInstruction

    /*
    Parameter 1: Shape 1
    Parameter 2: Shape 2
    Parameter 3: Scale
    Parameter 4 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for Pearson VI random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["PearsonVI"])]
    internal class PearsonVIInstruction(int id) : DistributionInstructionBase(id, 3)
    {
        /// <summary>
        /// Three arguments, two shapes and a scale, are read upward starting from stackIndex - 3.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 4)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // With stackIndex 9 after any stream pop, the arguments are at 6, 7 and 8, and the
            // result goes to 6.
            int firstArgument = stackIndex - 3;
            try
            {
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).PearsonVI((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], (double)valueStack[firstArgument + 2], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Removes the two remaining argument slots, matching the result count of 1 - 3 = -2,
            // or -3 once the stream pop is counted.
            stackIndex -= 2;
            return Token2.Zero;
        }
    }

    #endregion

    #region UniformInstruction

    /*
    Parameter 1: Min
    Parameter 2: Max
    Parameter 3 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for uniform random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Uniform"])]
    internal class UniformInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// The two arguments are the minimum and the maximum, in that order.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // Min and max are passed in stack order; no check that min is below max is made
                // here.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Uniform((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Releases the max slot so that the sample in the min slot becomes the top.
            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region GammaInstruction

    /*
    Parameter 1: Shape
    Parameter 2: Scale (Rate = 1 / Scale)
    Parameter 3 (optional): Stream number.
    */
    /// <summary>
    /// Provides support for gamma random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Gamma"])]
    internal class GammaInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Takes shape first and scale second; the parameter note above gives the rate as 1 /
        /// scale.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // The values are passed to the stream's Gamma method in stack order.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Gamma((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region NormalInstruction

    /*
    Parameter 1: Mean
    Parameter 2: StdDevn
    Parameter 3 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for Normal random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Normal"])]
    internal class NormalInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// The two arguments are the mean and the standard deviation. The result follows the same
        /// in-place layout as the other two-parameter distributions.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // Example: Normal(10, 2, 3) leaves 3 on top, which is popped as stream 3; then 10 is
            // at firstArgument and 2 is just above it.
            int firstArgument = stackIndex - 2;
            try
            {
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Normal((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // With the stream pop and this decrement, stackIndex falls by 2, in line with the
            // result count of 1 - 3.
            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region LogNormalInstruction

    /*
    Parameter 1: Mean
    Parameter 2: Std dev
    Parameter 3 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for lognormal random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["LogNormal"])]
    internal class LogNormalInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// The mean and standard deviation arguments are forwarded unchanged to the stream's
        /// LogNormal method.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).LogNormal((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                // The first argument stays in the result slot when the call throws.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region WeibullInstruction

    /*
    Parameter 1: Scale
    Parameter 2: Shape
    Parameter 3 (optional): Stream number.
     */

    /// <summary>
    /// Provides support for weibull random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Weibull"])]
    internal class WeibullInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Scale is the first argument and shape the second, the same order as in the loglogistic
        /// instruction.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // Arguments are read from firstArgument and the slot above it, the sample then
                // replacing the scale.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Weibull((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region BetaInstruction

    /*
    Parameter 1: Alpha
    Parameter 2: Beta
    Parameter 3 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for beta random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Beta"])]
    internal class BetaInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// The two arguments are the alpha and beta shape values.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // Alpha comes from the deeper slot and beta from the one above it.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Beta((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region ErlangInstruction

    /*
    Parameter 1: Proportion
    Parameter 2: Integer shape (Number of exponential terms to sum)
    Parameter 3 (optional):  Stream number.
    */

    /// <summary>
    /// Provides support for Erlang random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Erlang"])]
    internal class ErlangInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Takes the proportion first and the shape second. The shape is passed as a double, with
        /// none of the flooring that the binomial instruction applies.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 3)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 2;
            try
            {
                // Both values reach the stream's Erlang method exactly as they were on the stack.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Erlang((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            --stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region TriangularInstruction

    /*
    Parameter 1: Min
    Parameter 2: Max
    Parameter 3: Peak
    Parameter 4 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for triangular random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Triangular"])]
    internal class TriangularInstruction(int id) : DistributionInstructionBase(id, 3)
    {
        /// <summary>
        /// The three arguments are minimum, maximum and peak, in that order, so the peak comes
        /// after the maximum.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 4)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 3;
            try
            {
                // Arguments go to Triangular in the order min, max, peak, exactly as they were
                // pushed.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Triangular((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], (double)valueStack[firstArgument + 2], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Drops the max and peak slots so that the sample in the min slot is the top.
            stackIndex -= 2;
            return Token2.Zero;
        }
    }

    #endregion

    #region PertInstruction

    /*
    Parameter 1: Min
    Parameter 2: Max
    Parameter 3: Peak
    Parameter 4 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for PERT random variate generation, the probability density function, and the cumulative distribution function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Pert"])]
    internal class PertInstruction(int id) : DistributionInstructionBase(id, 3)
    {
        /// <summary>
        /// Uses the same argument layout as the triangular instruction: min, max, peak, then an
        /// optional stream number.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 4)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 3;
            try
            {
                // The three values are forwarded in push order to the stream's Pert method.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Pert((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], (double)valueStack[firstArgument + 2], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            stackIndex -= 2;
            return Token2.Zero;
        }
    }

    #endregion

    #region JohnsonSBInstruction

    /*
    Parameter 1: Gamma
    Parameter 2: Delta
    Parameter 3: Xi
    Parameter 4: Lambda
    Parameter 5 (optional): Stream number
    */

    /// <summary>
    /// Provides support for Johnsons SB random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["JohnsonSB"])]
    internal class JohnsonSBInstruction(int id) : DistributionInstructionBase(id, 4)
    {
        /// <summary>
        /// Four arguments, gamma, delta, xi and lambda, sit at stackIndex - 4 through stackIndex -
        /// 1.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 5)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            // Worked example: JohnsonSB with a stream and stackIndex 12 on entry pops the stream,
            // leaving 11, so the arguments are at 7, 8, 9 and 10.
            int firstArgument = stackIndex - 4;
            try
            {
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).JohnsonSB((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], (double)valueStack[firstArgument + 2],
                    (double)valueStack[firstArgument + 3], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Removes three argument slots, for a result count of -3, or -4 with the stream.
            stackIndex -= 3;
            return Token2.Zero;
        }
    }

    #endregion

    #region JohnsonSUInstruction

    /*
    Parameter 1: Gamma
    Parameter 2: Delta
    Parameter 3: Xi
    Parameter 4: Lambda
    Parameter 5 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for Johnsons SU random variate generation and the probability density function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["JohnsonSU"])]
    internal class JohnsonSUInstruction(int id) : DistributionInstructionBase(id, 4)
    {
        /// <summary>
        /// Uses the same four-argument layout as the SB instruction, sampled by the stream's
        /// JohnsonSU method.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 5)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 4;
            try
            {
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).JohnsonSU((double)valueStack[firstArgument], (double)valueStack[firstArgument + 1], (double)valueStack[firstArgument + 2],
                    (double)valueStack[firstArgument + 3], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // The sample remains in the gamma slot, now the top.
            stackIndex -= 3;
            return Token2.Zero;
        }
    }

    #endregion

    #region BernoulliInstruction

    /*
    Parameter 1: p = Probability of success. 
    Parameter 2 (optional): Stream number.
    */

    /// <summary>
    /// Provides support for Bernoulli random variate generation and the probability mass function.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Bernoulli", "Boolean"])]
    internal class BernoulliInstruction(int id) : DistributionInstructionBase(id, 1)
    {
        /// <summary>
        /// Registered under two names. Both take a success probability and replace it with the
        /// sample.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int streamNumber = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            if (RequiredParameterCount == 2)
            {
                streamNumber = (int)(double)valueStack[--stackIndex];
                if (streamNumber < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamNumber), context, objectRunSpace, ownerRunSpace);
                }
            }

            int firstArgument = stackIndex - 1;
            try
            {
                // The sample from the stream's Bernoulli method overwrites the probability slot.
                valueStack[firstArgument] = (ExpressionValue)modelRun.EventRegistry().GetStream(streamNumber).Bernoulli((double)valueStack[firstArgument], disableRandomness);
            }
            catch (SystemException systemException)
            {
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            return Token2.Zero;
        }
    }

    #endregion

    #region DiscreteInstruction

    /*
    Parameter 1: Value1
    Parameter 2: Probability of value 1
    Parameter 3: Value2
    Parameter 4: Probability of value 2
    ...
    Parameter 2n - 1: Value n
    Parameter 2n: Probability of value n
    Last parameter (optional): Stream number.
    */
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Discrete"])]
    internal class DiscreteInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Overrides the base counting, so any number of arguments is accepted and no error is
        /// returned. From the third argument on, each call sets the required count to the current
        /// count and lowers the result count by one. Trace for five arguments: the constructor
        /// gives required 2 and result -1; calls 3, 4 and 5 move these to 3 and -2, 4 and -3, then
        /// 5 and -4, the net effect of popping five values and pushing one.
        /// </summary>
        public override string? IncrementParameterCount()
        {
            ++CurrentParameterCount;
            if (CurrentParameterCount > 2)
            {
                // Keeping RequiredParameterCount equal to the argument count lets Evaluate tell
                // from its parity whether a stream number was supplied.
                RequiredParameterCount = CurrentParameterCount;
                int i = ResultCount;
                SetResultCount(i - 1);
            }

            return null;
        }

        /// <summary>
        /// Arguments arrive as value/weight pairs, optionally followed by a stream number. The
        /// pairs are read from the top down into arrays indexed from zero. The sample is written
        /// into the first value's slot, and stackIndex ends one above it.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int size = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            // num is the number of pairs, and an odd required count means the last argument is a
            // stream number. With five arguments num is 2 and 2 * 2 < 5, so the stream is popped;
            // with four arguments no stream is read.
            int num = RequiredParameterCount / 2;
            if (2 * num < RequiredParameterCount)
            {
                // The value held in size is the stream number later passed to GetStream. It is
                // truncated to int like the other stream arguments.
                size = (int)(double)valueStack[--stackIndex];
                if (size < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), size), context, objectRunSpace, ownerRunSpace);
                }
            }

            ExpressionValue[] source;
            // A buffer rented from the ModelRun is used when one was resolved, and it is handed
            // back after sampling. Without a ModelRun a fresh array is allocated, though that path
            // only reports an error below.
            if (modelRun != null)
            {
                source = modelRun.RentValueArray(num);
            }
            else
            {
                source = new ExpressionValue[num];
            }

            // Numeric copies of the values, and the weights. Entries for values whose ResultType
            // is not the default stay 0.0 in valArray.
            double[] valArray = new double[num];
            double[] weightArray = new double[num];
            // Walks the pairs from last to first because the last pair is on top; each step pops
            // the weight, then the value beneath it. With stackIndex 9 after the stream pop, pair
            // 1 comes from 8 and 7 and pair 0 from 6 and 5, leaving stackIndex at 5.
            for (int index = num - 1; index >= 0; --index)
            {
                weightArray[index] = (double)valueStack[--stackIndex];
                source[index] = valueStack[--stackIndex];
                // Values whose ResultType is the default are also stored as doubles for the
                // numeric overload.
                if (source[index].ResultType == default)
                {
                    valArray[index] = (double)source[index];
                }
            }

            try
            {
                // Without a ModelRun no stream can be fetched, so after the error is reported the
                // result slot gets NaN.
                if (modelRun == null)
                {
                    errorReporter.ReportError("Could not resolve random variate streams", context, objectRunSpace, ownerRunSpace);
                    valueStack[stackIndex] = (ExpressionValue)double.NaN;
                }
                else if (source[0].ResultType != default)
                {
                    // Only the first value's ResultType selects the overload. When it is not the
                    // default, the ExpressionValue array is sampled and the result is stored
                    // without a cast.
                    valueStack[stackIndex] = modelRun.EventRegistry().GetStream(size)
                        .Discrete(source, weightArray, disableRandomness);
                }
                else
                {
                    // When the first value has the default ResultType, the double overload is used
                    // and its result is converted back.
                    valueStack[stackIndex] = (ExpressionValue)modelRun.EventRegistry().GetStream(size)
                        .Discrete(valArray, weightArray, disableRandomness);
                }
            }
            catch (SystemException systemException)
            {
                // After a caught exception the slot still holds the first value.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // The rented array is returned after the try block, so it also goes back after a
            // SystemException has been caught.
            if (modelRun != null)
            {
                modelRun.ReturnValueArray(source);
            }

            // Moves the top past the result. In the five-argument trace stackIndex goes from 5 to
            // 6, a net change of -4.
            ++stackIndex;
            return Token2.Zero;
        }
    }

    #endregion

    #region ContinuousInstruction

    /*
    Usage: {<vals>} ~ Continuous(prob1, prob2, ..., probn-1)
    where vals are obtained from an empirical distribution represented
    by a CDF, which is specified by parameters in various ways.
    */

    /// <summary>
    /// Provides support for continuous random variate generation according to a user-supplied empirical cumulative distribution.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.Random, ["Continuous"])]
    internal class ContinuousInstruction(int id) : DistributionInstructionBase(id, 2)
    {
        /// <summary>
        /// Counts arguments the same way as the discrete instruction: any number is accepted, and
        /// from the third argument on RequiredParameterCount tracks the count, so its parity shows
        /// whether a stream number trails.
        /// </summary>
        public override string? IncrementParameterCount()
        {
            ++CurrentParameterCount;
            if (CurrentParameterCount > 2)
            {
                RequiredParameterCount = CurrentParameterCount;
                int i = ResultCount;
                SetResultCount(i - 1);
            }

            return null;
        }

        /// <summary>
        /// Arguments are probability/value pairs, with the probability pushed first in each pair,
        /// plus an optional stream number. The sample lands in the first probability's slot.
        /// </summary>
        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int size = 0;
            ModelRun modelRun = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
            // Three arguments give num 1 plus a stream; four arguments give two pairs and stream
            // 0.
            int num = RequiredParameterCount / 2;
            if (2 * num < RequiredParameterCount)
            {
                size = (int)(double)valueStack[--stackIndex];
                if (size < 0)
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), size), context, objectRunSpace, ownerRunSpace);
                }
            }

            double[] probabilities = new double[num];
            double[] values = new double[num];
            // Pops from the top, so each pair yields its value first and then its probability;
            // index num - 1 receives the last pair.
            for (int index = num - 1; index >= 0; --index)
            {
                values[index] = (double)valueStack[--stackIndex];
                probabilities[index] = (double)valueStack[--stackIndex];
            }

            try
            {
                // The probabilities and values are passed as two parallel arrays of equal length
                // num. Any SystemException from resolving the stream or sampling is reported
                // below.
                valueStack[stackIndex] = (ExpressionValue)modelRun.EventRegistry().GetStream(size)
                    .Continuous(probabilities, values, disableRandomness);
            }
            catch (SystemException systemException)
            {
                // The slot then keeps the first probability, and stackIndex is still raised below.
                errorReporter.ReportError(systemException.Message, context, objectRunSpace, ownerRunSpace);
            }

            // Makes the result slot the top, for a net change of one minus the argument count.
            ++stackIndex;
            return Token2.Zero;
        }
    }

    #endregion
}

// ReSharper disable once CheckNamespace
namespace Instructions
{
    #region StringLengthInstruction

    /// <summary>
    /// Provides support for length of a string constant.
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.String, ["Length"])]
    internal class StringLengthInstruction : ParameterizedNode
    {
        public StringLengthInstruction(int id)
            : base(id)
        {
            // One operand is replaced by one result, so the stack depth is unchanged and the
            // result count is 0.
            RequiredParameterCount = 1;
            SetResultCount(0);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            int index = stackIndex - 1;
            // The operand's string is replaced by its length as a double, for example "abc" gives
            // 3.0 and an empty string gives 0.0.
            valueStack[index] = (ExpressionValue)(double)valueStack[index].GetString().Length;
            return Token2.Zero;
        }
    }

    #endregion

    #region StringContainsInstruction

    /// <summary>
    /// Provides support for the string contains method. 
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.String, ["Contains"])]
    internal class StringContainsInstruction : ParameterizedNode
    {
        public StringContainsInstruction(int id)
            : base(id)
        {
            // Two operands go in and one result comes out, hence a result count of -1.
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            // Pops the search text first. After this, stackIndex indexes the search text and index
            // indexes the string being searched.
            --stackIndex;
            int index = stackIndex - 1;
            // string.Contains(string) is an ordinal, case-sensitive test. The boolean is encoded
            // as 1.0 or 0.0, and an empty search text yields 1.0.
            valueStack[index] = (ExpressionValue)(valueStack[index].GetString().Contains(valueStack[stackIndex].GetString()) ? 1.0 : 0.0);
            return Token2.Zero;
        }
    }

    #endregion

    #region StringIndexOfInstruction

    /// <summary>
    /// Provides support for the 1-based index of function. 
    /// </summary>
    [InstructionAttribute(NamedInstructionNamespace.String, ["IndexOf"])]
    internal class StringIndexOfInstruction : ParameterizedNode
    {
        public StringIndexOfInstruction(int id)
            : base(id)
        {
            // Like Contains, the instruction takes two operands and leaves one number.
            RequiredParameterCount = 2;
            SetResultCount(-1);
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace elementRunSpace,
            LogExpressions.ElementRunSpace ownerRunSpace, ref int stackIndex, ExpressionValue[] valueStack, UnitType unitType, int unitIndex,
            UnitConversions unitConversions, bool disableRandomness, IErrorReporter errorReporter)
        {
            // Same operand layout as Contains: the string to search is below and the text to find
            // is on top.
            --stackIndex;
            int index = stackIndex - 1;
            // Adds one to the zero-based position to make it 1-based, so a miss (-1) becomes 0;
            // finding "l" in "hello" gives 2 + 1 = 3. string.IndexOf(string) compares using the
            // current culture, and an empty search text gives 0 + 1 = 1.
            valueStack[index] = (ExpressionValue)(double)(valueStack[index].GetString().IndexOf(valueStack[stackIndex].GetString()) + 1);
            return Token2.Zero;
        }
    }

    #endregion
}
