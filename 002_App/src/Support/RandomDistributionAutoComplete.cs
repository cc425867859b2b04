/*
 * Supplies a fixed catalogue of random distribution functions for expression autocomplete, through
 * one shared instance built by the static constructor. When tables are not requested, each call
 * appends the same twenty-one choices, all typed Function with priority 2 and flagged preferred.
 * Each label shows only the required arguments, while the insert text adds an optional trailing
 * stream argument. The provider never resolves a token to a nested provider.
 */
using Expressions2;
using Localization;
using Dorvetec;
using Storage;
using System.Collections.Generic;

namespace Support
{
    /// <summary>
    /// Provides autocomplete for random number distribution functions.
    /// </summary>
    internal sealed class RandomDistributionAutoComplete : IAutoCompleteProvider
    {
        /// <summary>
        /// Assigned once by the static constructor; the private constructor stops any other
        /// instance being made.
        /// </summary>
        private static readonly RandomDistributionAutoComplete _instance;

        public static RandomDistributionAutoComplete GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Runs before first use of the type, so GetInstance never returns null.
        /// </summary>
        static RandomDistributionAutoComplete()
        {
            _instance = new RandomDistributionAutoComplete();
        }

        private RandomDistributionAutoComplete()
        {
        }

        /// <summary>
        /// The fixed name "Random", returned whatever the options.
        /// </summary>
        public string GetName()
        {
            return "Random";
        }

        public string GetDescription()
        {
            return ResourceStrings.DescriptionForRandomNamespace;
        }

        /// <summary>
        /// Marks the choice preferred and returns that same instance so it can be added inline.
        /// </summary>
        private static AutoCompleteChoice Preferred(AutoCompleteChoice choice)
        {
            choice.SetPreferred(true);
            return choice;
        }

        /// <summary>
        /// Appends without clearing or de-duplicating, so calling twice on one list adds every
        /// entry twice.
        /// </summary>
        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition objectDefinition)
        {
          // HasFlag tests the bit, so any option combination that includes IncludeTables
          // suppresses the whole catalogue.
          if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
          {
            // Label and insert text differ only by " [, stream]", so the inserted call shows the
            // optional argument while the list shows the short form.
            choices.Add(Preferred(new AutoCompleteChoice("Bernoulli( probabilityOfOne )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomBernoulli(), "Bernoulli( probabilityOfOne [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Beta( alpha1 , alpha2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomBeta(), "Beta( alpha1 , alpha2 [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Binomial( probabilityOfSuccess , numberOfTrials )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomBinomial(), "Binomial( probabilityOfSuccess , numberOfTrials [, stream] )")));
            // The "..." marks a variable number of value pairs; the stream argument still comes
            // last in the insert text.
            choices.Add(Preferred(new AutoCompleteChoice("Continuous( v1, c1, v2, c2, ... )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomContinuous, "Continuous( v1, c1, v2, c2, ... [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Discrete( v1, c1, v2, c2, ... )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomDiscrete, "Discrete( v1, c1, v2, c2, ... [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Erlang( mean , k )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomErlang, "Erlang( mean , k [, stream] )")));
            // Every entry uses priority 2 and type Function, so IsPlainChoice returns false for
            // all of them.
            choices.Add(Preferred(new AutoCompleteChoice("Exponential( mean )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomExponential, "Exponential( mean [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Gamma( shape , scale )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomGamma, "Gamma( shape , scale [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Geometric( probabilityOfSuccess )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomGeometric, "Geometric( probabilityOfSuccess [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("JohnsonSB( alpha1 , alpha2 , min , max )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomJohnsonSB, "JohnsonSB( alpha1 , alpha2 , min , max [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("JohnsonSU( alpha1 , alpha2 , location , scale )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomJohnsonSU, "JohnsonSU( alpha1 , alpha2 , location , scale [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("LogLogistic( shape , scale )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomLogLogistic, "LogLogistic( shape , scale [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Lognormal( normalMean , normalStdDev )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomLognormal, "Lognormal( normalMean , normalStdDev [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("NegativeBinomial( probabilityOfSuccess , numberOfSuccesses )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomNegativeBinomial, "NegativeBinomial( probabilityOfSuccess , numberOfSuccesses [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Normal( mean , stdDev )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomNormal, "Normal( mean , stdDev [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("PearsonVI( shapeA , shapeB , scale )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomPearsonVI, "PearsonVI( shapeA , shapeB , scale [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Pert( min , mode , max )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomPert, "Pert( min , mode , max [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Poisson( mean )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomPoisson, "Poisson( mean [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Triangular( min , mode , max )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomTriangular, "Triangular( min , mode , max [, stream] )")));
            choices.Add(Preferred(new AutoCompleteChoice("Uniform( min , max )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomUniform, "Uniform( min , max [, stream] )")));
            // Weibull is the last of the twenty-one entries; each added choice is a new instance,
            // so flag changes made by callers do not carry over to the next call.
            choices.Add(Preferred(new AutoCompleteChoice("Weibull( shape , scale )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRandomWeibull, "Weibull( shape , scale [, stream] )")));
          }
        }

        /// <summary>
        /// Always null, so a composite provider moves on to its next child.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string tokenToMatch, AutoCompleteOptions options, ObjectDefinition objectDefinition)
        {
            return null;
        }
    }
}
