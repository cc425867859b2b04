/*
 * Supplies the completion entries for the Math namespace of expressions: thirty-two functions and
 * constants. They cover arithmetic and trigonometry, rounding, logarithms, conditional selection,
 * extremes, comparisons and sampling of random expressions. The static constructor builds a single
 * shared instance, which GetInstance returns. Unlike its sibling providers, GetAutoCompleteChoices
 * ignores its options and definition entirely, so these entries are offered even when
 * IncludeTables is requested. Every entry is preferred, uses the Function choice type and a
 * localized description, and none opens a nested level of completion.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Dorvetec;
using Expressions2;
using ComponentExtensions;
using Storage;
namespace Support;
internal sealed class MathCompletionProvider : IAutoCompleteProvider
{
	/// <summary>
	/// Created once by the static constructor before the first use of the type. The private
	/// constructor makes this the only instance, so GetInstance returns the same object on every
	/// call.
	/// </summary>
	private static readonly MathCompletionProvider instance;

	static MathCompletionProvider()
	{
		instance = new MathCompletionProvider();
	}

	private MathCompletionProvider()
	{
	}

	[SpecialName]
	public static MathCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "Math";
	}

	[SpecialName]
	public string HelpTopic()
	{
		return ResourceStrings.DescriptionForMathNamespace();
	}

	/// <summary>
	/// Appends all thirty-two entries in the fixed order below, after whatever the list already
	/// holds, with no check of options. Nothing looks for duplicates, so calling it twice on one
	/// list adds every entry twice.
	/// </summary>
	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// The first argument spells the call with parameter names, as in Abs( value ), and the
		// fourth is the localized description.
		List<AutoCompleteChoice> list = choices;
		AutoCompleteChoice aC = new AutoCompleteChoice("Abs( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathAbs(), null);
		aC.SetPreferred(true);
		list.Add(aC);
		List<AutoCompleteChoice> list2 = choices;
		AutoCompleteChoice aC2 = new AutoCompleteChoice("Sin( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathSin(), null);
		aC2.SetPreferred(true);
		list2.Add(aC2);
		List<AutoCompleteChoice> list3 = choices;
		AutoCompleteChoice aC3 = new AutoCompleteChoice("Cos( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathCos(), null);
		aC3.SetPreferred(true);
		list3.Add(aC3);
		List<AutoCompleteChoice> list4 = choices;
		AutoCompleteChoice aC4 = new AutoCompleteChoice("Tan( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathTan(), null);
		aC4.SetPreferred(true);
		list4.Add(aC4);
		List<AutoCompleteChoice> list5 = choices;
		AutoCompleteChoice aC5 = new AutoCompleteChoice("Asin( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathAsin(), null);
		aC5.SetPreferred(true);
		list5.Add(aC5);
		List<AutoCompleteChoice> list6 = choices;
		AutoCompleteChoice aC6 = new AutoCompleteChoice("Acos( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathAcos(), null);
		aC6.SetPreferred(true);
		list6.Add(aC6);
		List<AutoCompleteChoice> list7 = choices;
		AutoCompleteChoice aC7 = new AutoCompleteChoice("Atan( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathAtan(), null);
		aC7.SetPreferred(true);
		list7.Add(aC7);
		List<AutoCompleteChoice> list8 = choices;
		// Round passes a fifth argument with the fuller signature, showing digits as optional in
		// brackets. Entries with nothing optional pass null there.
		AutoCompleteChoice aC8 = new AutoCompleteChoice("Round( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathRound(), "Round( value [, digits ] )");
		aC8.SetPreferred(true);
		list8.Add(aC8);
		List<AutoCompleteChoice> list9 = choices;
		AutoCompleteChoice aC9 = new AutoCompleteChoice("Sqrt( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathSqrt(), null);
		aC9.SetPreferred(true);
		list9.Add(aC9);
		List<AutoCompleteChoice> list10 = choices;
		AutoCompleteChoice aC10 = new AutoCompleteChoice("Log( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathLog(), null);
		aC10.SetPreferred(true);
		list10.Add(aC10);
		List<AutoCompleteChoice> list11 = choices;
		AutoCompleteChoice aC11 = new AutoCompleteChoice("Log10( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathLog10(), null);
		aC11.SetPreferred(true);
		list11.Add(aC11);
		List<AutoCompleteChoice> list12 = choices;
		AutoCompleteChoice aC12 = new AutoCompleteChoice("Exp( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathExp(), null);
		aC12.SetPreferred(true);
		list12.Add(aC12);
		List<AutoCompleteChoice> list13 = choices;
		AutoCompleteChoice aC13 = new AutoCompleteChoice("Floor( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathFloor(), null);
		aC13.SetPreferred(true);
		list13.Add(aC13);
		List<AutoCompleteChoice> list14 = choices;
		AutoCompleteChoice aC14 = new AutoCompleteChoice("Ceiling( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathCeiling(), null);
		aC14.SetPreferred(true);
		list14.Add(aC14);
		List<AutoCompleteChoice> list15 = choices;
		AutoCompleteChoice aC15 = new AutoCompleteChoice("Pow( value , power )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathPow(), null);
		aC15.SetPreferred(true);
		list15.Add(aC15);
		List<AutoCompleteChoice> list16 = choices;
		// The signature text shows a variable number of condition and value pairs ending in one
		// else value. Max and Min below likewise show open-ended argument lists with an ellipsis.
		AutoCompleteChoice aC16 = new AutoCompleteChoice("If( cond1, value1, cond2, value2, ... , elseValue )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathIf(), null);
		aC16.SetPreferred(true);
		list16.Add(aC16);
		List<AutoCompleteChoice> list17 = choices;
		AutoCompleteChoice aC17 = new AutoCompleteChoice("Max( value1 , value2 , ... )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathMax(), null);
		aC17.SetPreferred(true);
		list17.Add(aC17);
		List<AutoCompleteChoice> list18 = choices;
		AutoCompleteChoice aC18 = new AutoCompleteChoice("Min( value1 , value2 , ... )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathMin(), null);
		aC18.SetPreferred(true);
		list18.Add(aC18);
		List<AutoCompleteChoice> list19 = choices;
		AutoCompleteChoice aC19 = new AutoCompleteChoice("IsNaN( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathIsNaN(), null);
		aC19.SetPreferred(true);
		list19.Add(aC19);
		List<AutoCompleteChoice> list20 = choices;
		// E, PI, Epsilon and NaN are constants listed without parentheses, yet they use the same
		// Function choice type as the calls.
		AutoCompleteChoice aC20 = new AutoCompleteChoice("E", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathE(), null);
		aC20.SetPreferred(true);
		list20.Add(aC20);
		List<AutoCompleteChoice> list21 = choices;
		AutoCompleteChoice aC21 = new AutoCompleteChoice("PI", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathPI(), null);
		aC21.SetPreferred(true);
		list21.Add(aC21);
		List<AutoCompleteChoice> list22 = choices;
		AutoCompleteChoice aC22 = new AutoCompleteChoice("Epsilon", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathEpsilon(), null);
		aC22.SetPreferred(true);
		list22.Add(aC22);
		List<AutoCompleteChoice> list23 = choices;
		AutoCompleteChoice aC23 = new AutoCompleteChoice("NaN", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathNaN(), null);
		aC23.SetPreferred(true);
		list23.Add(aC23);
		List<AutoCompleteChoice> list24 = choices;
		AutoCompleteChoice aC24 = new AutoCompleteChoice("Remainder( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathRemainder(), null);
		aC24.SetPreferred(true);
		list24.Add(aC24);
		List<AutoCompleteChoice> list25 = choices;
		// Per their signature text, SumOfSamples and ExpectedValue take a random expression as
		// their first argument. SumOfSamples also takes a sample count.
		AutoCompleteChoice aC25 = new AutoCompleteChoice("SumOfSamples( randomExpression, numberOfSamples )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathSumOfSamples(), null);
		aC25.SetPreferred(true);
		list25.Add(aC25);
		List<AutoCompleteChoice> list26 = choices;
		AutoCompleteChoice aC26 = new AutoCompleteChoice("ExpectedValue( randomExpression )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathExpectedValue(), null);
		aC26.SetPreferred(true);
		list26.Add(aC26);
		List<AutoCompleteChoice> list27 = choices;
		// AlmostEqual is the only Math entry whose fuller signature carries default values: a
		// relative tolerance of 1E-09 and an absolute one of 1E-12, both shown as optional.
		AutoCompleteChoice aC27 = new AutoCompleteChoice("AlmostEqual( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathAlmostEqual(), "AlmostEqual( value1, value2 [, relativeTolerance=1E-09, absoluteTolerance=1E-12 ] )");
		aC27.SetPreferred(true);
		list27.Add(aC27);
		List<AutoCompleteChoice> list28 = choices;
		// The five comparison functions, from Equal to GreaterThanOrEqual, each take two values
		// and have no optional arguments.
		AutoCompleteChoice aC28 = new AutoCompleteChoice("Equal( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathEqual(), null);
		aC28.SetPreferred(true);
		list28.Add(aC28);
		List<AutoCompleteChoice> list29 = choices;
		AutoCompleteChoice aC29 = new AutoCompleteChoice("LessThan( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathLessThan(), null);
		aC29.SetPreferred(true);
		list29.Add(aC29);
		List<AutoCompleteChoice> list30 = choices;
		AutoCompleteChoice aC30 = new AutoCompleteChoice("GreaterThan( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathGreaterThan(), null);
		aC30.SetPreferred(true);
		list30.Add(aC30);
		List<AutoCompleteChoice> list31 = choices;
		AutoCompleteChoice aC31 = new AutoCompleteChoice("LessThanOrEqual( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathLessThanOrEqual(), null);
		aC31.SetPreferred(true);
		list31.Add(aC31);
		List<AutoCompleteChoice> list32 = choices;
		AutoCompleteChoice aC32 = new AutoCompleteChoice("GreaterThanOrEqual( value1, value2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForMathGreaterThanOrEqual(), null);
		aC32.SetPreferred(true);
		list32.Add(aC32);
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for every name, so no Math member opens a further level of completion.
		return null;
	}
}
