/*
 * Sends each arriving token out one of two exits, either by a random draw against a probability or
 * by testing a numeric condition. BindToPropertyInstances finds the DecideType,
 * ConditionOrProbability and RandomNumberStream instances by name and caches them in fields.
 * Execute and the load hooks read those fields, so binding must run first. Two load overrides
 * adapt older saved files: one presets the decide type and one redirects a renamed property, both
 * keyed on the file version.
 */
using AllocationModel;
using ComponentExtensions;
using Constraints;
using Hosting;
using Localization;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Xml;
using Dorvetec.DorvetecEnums;
using LogExpressions;

namespace Steps
{
    /// <summary>
    /// The step's property definitions come from DecideStepDefinition through the generic base;
    /// this class only binds to the resulting instances and runs the decision.
    /// </summary>
    class DecideStep : Definitions.SeededDefinitionBase<DecideStepDefinition>
    {
        public DecideStep(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        private EnumGridProperty pDecideType;
        private NumericExpression pConditionOrProbability;
        private NumericExpression pRandomNumberStream;

        /// <summary>
        /// Each lookup matches on the exact property name and casts with as, so a missing or
        /// differently typed instance leaves the field null; the base call runs only after all
        /// three fields are set.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            SetDecideType(propertyGroup.Find((PropertyInstance y) => y.Name == "DecideType", FactoryFlag.Flag0) as EnumGridProperty);
            SetConditionOrProbability(propertyGroup.Find((PropertyInstance y) => y.Name == "ConditionOrProbability", FactoryFlag.Flag0) as NumericExpression);
            SetRandomNumberStream(propertyGroup.Find((PropertyInstance y) => y.Name == "RandomNumberStream", FactoryFlag.Flag0) as NumericExpression);
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetDecideType()
        {
            return pDecideType;
        }

        private void SetDecideType(EnumGridProperty value)
        {
            pDecideType = value;
        }

        public NumericExpression GetConditionOrProbability()
        {
            return pConditionOrProbability;
        }

        private void SetConditionOrProbability(NumericExpression value)
        {
            pConditionOrProbability = value;
        }

        public NumericExpression GetRandomNumberStream()
        {
            return pRandomNumberStream;
        }

        private void SetRandomNumberStream(NumericExpression value)
        {
            pRandomNumberStream = value;
        }

        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            {
                // Files older than version 70 get the raw DecideType value preset to
                // ProbabilityBased before the base class applies its own old defaults.
                if (context.GetFileVersion() < 70)
                {
                    this.GetDecideType().RawValue = DecideType.ProbabilityBased.ToString();
                }
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
        {
            {
                // In files older than version 113 the condition was stored under the name
                // Expression (compared with IsSameIgnoreCaseAlt), so that name is read into
                // ConditionOrProbability; newer files, and every other name, go to the base
                // lookup.
                if (context.GetFileVersion() < 113 && StringExtensions.IsSameIgnoreCaseAlt(name, "Expression"))
                {
                    return this.GetConditionOrProbability();
                }
            }
            return base.GetPropertyForLoad(name, context);
        }

        public override bool ShouldAlwaysWriteOutPropertyValue(PropertyInstance prop)
        {
            // This is a reference comparison against the cached DecideType instance. That property
            // alone is always written out, and every other property gets false from this override.
            if ((object)prop == (object)this.GetDecideType())
            {
                return true;
            }
            return false;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // Any DecideType other than ProbabilityBased takes the condition branch further down.
            if ((DecideType)this.GetDecideType().GetEnumValue(token, token.ParentRunSpace) == DecideType.ProbabilityBased)
            {
                // Probability
                double requiredProbability = (double)this.GetConditionOrProbability().Evaluate(token, token.ParentRunSpace);
                // Valid probabilities run from 0 through 1 inclusive; a value outside that range
                // is reported against the ConditionOrProbability property, with the value in the
                // message.
                if (requiredProbability < 0.0 || requiredProbability > 1)
                {
                    ErrorReporter.ReportPropertyError(token, this.GetConditionOrProbability(), string.Format(ResourceStrings.ErrorProbabilityValueOutOfRangeException(), requiredProbability.ToString()));
                }

                // Trace text is only formatted when tracing is on for this token, which keeps the
                // string work out of untraced runs.
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceDecideStepDecidingOnProbability(), requiredProbability.ToString());
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                // The stream expression is floored to pick a stream index, so 2.7 selects stream
                // 2, and -0.5 floors to -1, which is reported as a negative stream.
                int streamIndex = (int)System.Math.Floor((double)this.GetRandomNumberStream().Evaluate(token, token.ParentRunSpace));
                if (streamIndex < 0)
                {
                    ErrorReporter.ReportPropertyError(token, this.GetRandomNumberStream(), string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamIndex.ToString()));
                }

                // The draw comes from the chosen stream of the run's event registry, with the
                // run's randomness-disabled setting passed through to Uniform.
                double prob = ((ElementRunSpace)token).GetRunContext().EventRegistry().GetStream(streamIndex).Uniform(0, 1, ((ElementRunSpace)token).GetRunContext().RandomnessDisabled());
                // True needs a positive probability and a draw at or below it. With 0.3, a draw of
                // 0.25 takes PrimaryExit and a draw of 0.4 takes AlternateExit. A probability of 0
                // always goes to AlternateExit, even when the draw is 0.
                if (requiredProbability > 0 && prob <= requiredProbability)
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDecideStepDecisionIsTrue();
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    PrimaryExit.Execute(token, false);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDecideStepDecisionIsFalse();
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    AlternateExit.Execute(token, false);
                }
            }
            else
            {
                // Condition
                if (token.TraceFlag)
                {
                    // The trace shows the expression text rather than its value; the condition is
                    // evaluated separately just below.
                    string message = string.Format(ResourceStrings.TraceDecideStepDecidingOnCondition(), this.GetConditionOrProbability().GetExpressionText(token, token.ParentRunSpace));
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                // The condition counts as true only when it evaluates above zero, so 0.5 takes
                // PrimaryExit while 0 or any negative value takes AlternateExit.
                if ((double)this.GetConditionOrProbability().Evaluate(token, token.ParentRunSpace) > 0)
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDecideStepDecisionIsTrue();
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    PrimaryExit.Execute(token, false);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDecideStepDecisionIsFalse();
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    AlternateExit.Execute(token, false);
                }
            }
        }
    }
}
