/*
 * Models an input parameter whose value is drawn from one of eighteen probability distributions.
 * It stores the parameters of every distribution side by side and uses only those the selected
 * type needs. Most setters clamp or reject their input, then ask the owning definition to
 * revalidate and raise a Summary change, which keeps the grid, the summary text and validation in
 * step. At run time GetSampleValueCore either picks a recorded data point or calls
 * SampleDistribution, which converts unit-bearing parameters to base units before drawing from a
 * random stream. CalculateMoments supplies the central moments of the selected distribution, and
 * WriteXmlBody and ReadMembers round-trip the state through one inner Distribution element.
 */
using ComponentExtensions;
using Expressions2;
using Localization;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Routing;
using Scheduling;
using Dorvetec;
using Storage;
using LogExpressions;
using Xml;
using System;
using System.Reflection;
using System.Xml;
using S = Dorvetec.DorvetecEnums;

namespace ModelElements
{
	/// <summary>
	/// Defines a distribution object.
	/// </summary>
	internal class DistributionParameter : InputParameter
	{
		/// <summary>
		/// This enum is used to tell a distribution which type it
		/// should be.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public enum DistributionType
		{
			/// <summary>
			/// Beta distribution
			/// </summary>
			Beta,

			/// <summary>
			/// Binomial distribution
			/// </summary>
			Binomial,

			/// <summary>
			/// Erlang distribution
			/// </summary>
			Erlang,

			/// <summary>
			/// Exponential distribution
			/// </summary>
			Exponential,

			/// <summary>
			/// Gamma distribution
			/// </summary>
			Gamma,

			/// <summary>
			/// Geometric distribution
			/// </summary>
			Geometric,

			/// <summary>
			/// JohnsonSB distribution
			/// </summary>
			JohnsonSB,

			/// <summary>
			/// JohnsonSU distribution
			/// </summary>
			JohnsonSU,

			/// <summary>
			/// LogLogistic distribution
			/// </summary>
			LogLogistic,

			/// <summary>
			/// Lognormal distribution
			/// </summary>
			LogNormal,

			/// <summary>
			/// NegativeBinomial distribution
			/// </summary>
			NegativeBinomial,

			/// <summary>
			/// Normal distribution
			/// </summary>
			Normal,

			/// <summary>
			/// PearsonVI distribution
			/// </summary>
			PearsonVI,

			/// <summary>
			/// Pert distribution
			/// </summary>
			Pert,

			/// <summary>
			/// Poisson distribution
			/// </summary>
			Poisson,

			/// <summary>
			/// Triangular distribution
			/// </summary>
			Triangular,

			/// <summary>
			/// Uniform distribution
			/// </summary>
			Uniform,

			/// <summary>
			/// Weibull distribution
			/// </summary>
			Weibull
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="modelContainer"></param>
		public DistributionParameter(ObjectDefinition modelContainer) : base(modelContainer) { }

		/// <summary>
		/// Returns the same constant that names the inner XML element written by WriteXmlBody.
		/// </summary>
		protected override string NamePrefix { get { return DistributionElement; } }

		public override string ObjectType => ResourceStrings.InputParameterDistributionClassName();

		public override int IconIndex => 18;

		public override string GetGridObjectClassName() => ResourceStrings.InputParameterDistributionClassName();

		/// <summary>
		/// Builds a one-line text such as Normal(5,1) from the selected type and only the
		/// parameters that type uses. Unit-bearing values go through FormatWithUnits, so each one
		/// carries its own unit name when the unit type has units. A value outside the enum matches
		/// no case and gives null.
		/// </summary>
		public override string Summary
		{
			get
			{
				switch (selectedDistribution)
				{
					case DistributionType.Beta:
						return string.Format("Beta({0},{1})", GetAlpha1(), GetAlpha2());

					case DistributionType.Binomial:
						return string.Format("Binomial({0},{1})", GetProbabilityOfSuccess(), GetNumberOfTrials());

					case DistributionType.Erlang:
						return string.Format("Erlang({0},{1})", FormatWithUnits(GetMean(), GetMeanUnits()), GetK());

					case DistributionType.Exponential:
						return string.Format("Exponential({0})", FormatWithUnits(GetMean(), GetMeanUnits()));

					case DistributionType.Gamma:
						return string.Format("Gamma({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));

					case DistributionType.Geometric:
						return string.Format("Geometric({0})", GetProbabilityOfSuccess());

					// JohnsonSB shows the unrestricted alpha1 value rather than the positive-only
					// one Beta uses, plus both bounds with their units.
					case DistributionType.JohnsonSB:
						return string.Format("JohnsonSB({0},{1},{2},{3})", GetAlpha1AnyValue(), GetAlpha2(), FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));

					case DistributionType.JohnsonSU:
						return string.Format("JohnsonSU({0},{1},{2},{3})", GetAlpha1AnyValue(), GetAlpha2(), GetLocation(), FormatWithUnits(GetScale(), GetScaleUnits()));

					case DistributionType.LogLogistic:
						return string.Format("LogLogistic({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));

					// Lognormal parameters are log-scale numbers, so they are shown bare and the
					// single distribution unit name follows the parentheses.
					case DistributionType.LogNormal:
						return string.Format("Lognormal({0},{1}) {2}", GetNormalMean(), GetNormalStandardDeviation(), UnitConversions.UnitName(UnitType, GetDistributionUnits()));

					case DistributionType.NegativeBinomial:
						return string.Format("NegativeBinomial({0},{1})", GetProbabilityOfSuccess(), GetNumberOfSuccesses());

					case DistributionType.Normal:
						return string.Format("Normal({0},{1})", FormatWithUnits(GetMean(), GetMeanUnits()), FormatWithUnits(GetStandardDeviation(), GetStandardDeviationUnits()));

					case DistributionType.PearsonVI:
						return string.Format("PearsonVI({0},{1},{2})", GetShapeA(), GetShapeB(), FormatWithUnits(GetScale(), GetScaleUnits()));

					case DistributionType.Pert:
						return string.Format("Pert({0},{1},{2})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMode(), GetModeUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));

					case DistributionType.Poisson:
						return string.Format("Poisson({0})", FormatWithUnits(GetMean(), GetMeanUnits()));

					case DistributionType.Triangular:
						return string.Format("Triangular({0},{1},{2})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMode(), GetModeUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));

					case DistributionType.Uniform:
						return string.Format("Uniform({0},{1})", FormatWithUnits(GetMinimum(), GetMinimumUnits()), FormatWithUnits(GetMaximum(), GetMaximumUnits()));

					case DistributionType.Weibull:
						return string.Format("Weibull({0},{1})", GetShape(), FormatWithUnits(GetScale(), GetScaleUnits()));
				}

				return null;
			}
		}

		/// <summary>
		/// For Unitless types only the number is returned; otherwise the number, a space and the
		/// name UnitName gives for the unit index, so 5 becomes "5" followed by that name.
		/// </summary>
		private string FormatWithUnits(double Value, int UnitsSetting)
		{
			return UnitType == S.UnitType.Unitless ? Value.ToString() : $"{Value} {UnitConversions.UnitName(UnitType, UnitsSetting)}";
		}

		/// <summary>
		/// The distribution type for this distribution
		/// </summary>
		public DistributionType GetSelectedDistribution()
		{
			return selectedDistribution;
		}

		/// <summary>
		/// The distribution type for this distribution
		/// </summary>
		public void SetSelectedDistribution(DistributionType value)
		{
			// Comparing first means that re-selecting the current type triggers no revalidation
			// and no change notification.
			if (selectedDistribution != value)
			{
				selectedDistribution = value;
				// The owner is asked for a validation pass before listeners hear of the change.
				// The same pattern appears in every setter below.
				GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);

				// Summary is rebuilt from the new type, so bound views are told it changed. The
				// property name comes from the Summary member of IItemDescriptor instead of a
				// typed string.
				OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
			}
		}

		// RandomStream
		/// <summary>
		/// Gets the RandomStream of this object.
		/// </summary>
		public int GetRandomStream()
		{
			return randomStream;
		}

		/// <summary>
		/// Sets the RandomStream of this object.
		/// </summary>
		/// <remarks>
		/// The value must not be a negative value.
		/// </remarks>
		public void SetSampleIndex(int value)
		{
			// The input is clamped at zero before the comparison, so passing -3 when the stream is
			// already 0 does nothing. This setter writes randomStream, the value GetRandomStream
			// returns and sampling uses to pick its stream.
			if (randomStream == Math.Max(0, (double)value))
				return;

			randomStream = Math.Max(0, value);
			// No Summary change is raised, because the stream number is not part of the summary
			// text.
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
		}


		/// <summary>
		/// Gets the number of data samples used for bootstrapping this object.
		/// </summary>
		public int GetNumberOfDataSamples()
		{
			return numberOfDataSamples;
		}

		/// <summary>
		/// Sets the number of data samples used for bootstrapping this object.
		/// </summary>
		/// <remarks>
		/// The value must not be a negative value.
		/// </remarks>
		public void SetNumberOfDataSamples(int value)
		{
			// Negative counts are clamped to zero, so -5 stores 0.
			// GetNumberOfDataSamplesForBootstrap reports this count unchanged.
			if (numberOfDataSamples == Math.Max(0, (double)value))
				return;

			numberOfDataSamples = Math.Max(0, value);
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
		}


		/// <summary>
		/// Name of the inner element that holds all distribution attributes.
		/// </summary>
		private const string DistributionElement = "Distribution";
		/// <summary>
		/// Name of the outer element that CreateFromXml expects and XmlElementName reports.
		/// </summary>
		private const string InputParameterDistributionElement = "InputParameterDistribution";
		/// <summary>
		/// New parameters start as Normal, which matches the default value given to the type row in
		/// the grid.
		/// </summary>
		private DistributionType selectedDistribution = DistributionType.Normal;
		/// <summary>
		/// Stream number handed to the event registry's GetStream when sampling. SetSampleIndex
		/// keeps it non-negative.
		/// </summary>
		private int randomStream;
		private int numberOfDataSamples;
		/// <summary>
		/// Unit fields hold indexes interpreted against the current UnitType. Index 0 is the
		/// default unit: OnUnitTypeSet restores it, and WriteUnitsAttribute never writes it.
		/// </summary>
		private int meanUnits;
		private int standardDeviationUnits;
		private int scaleUnits;
		/// <summary>
		/// Minimum defaults to 0 and maximum to 1, so choosing Uniform without edits gives
		/// Uniform(0,1).
		/// </summary>
		private double minimum;
		private int minimumUnits;
		private int maximumUnits;
		private int locationUnits;
		private int distributionUnits;
		private int modeUnits;
		/// <summary>
		/// Positive-only parameters default to 1. Their setters reject zero and negative input, so
		/// the starting values must already be valid.
		/// </summary>
		private double mean = 1;
		private double standardDeviation = 1;
		private double scale = 1;
		private double shapeA = 1;
		private double shapeB = 1;
		private double shape = 1;
		/// <summary>
		/// alpha1AnyValue serves the Johnson types and may take any value, while alpha1 serves Beta
		/// and must stay positive. Both are kept and saved, so switching types loses neither.
		/// </summary>
		private double alpha1AnyValue = 1;
		private double alpha1 = 1;
		private double alpha2 = 1;
		/// <summary>
		/// Discrete defaults: p = 0.5 with 100 trials gives a binomial mean of 50.
		/// </summary>
		private double probabilityOfSuccess = 0.5;
		private int numberOfTrials = 100;
		private double k = 1;
		private double maximum = 1;
		private double location = 1;
		/// <summary>
		/// Log-scale mean and standard deviation for LogNormal. They carry no units; only the drawn
		/// value is converted.
		/// </summary>
		private double normalMean = 1;
		private double normalStandardDeviation = 1;
		private int numberOfSuccesses = 50;
		/// <summary>
		/// Mode starts at 0.5, inside the default range of 0 to 1 used by Pert and Triangular.
		/// </summary>
		private double mode = 0.5;

		/// <summary>
		/// Determines if the unit type should be shown on this object.
		/// </summary>
		protected override bool ShowUnitType => selectedDistribution != DistributionType.Beta && selectedDistribution != DistributionType.Binomial && selectedDistribution != DistributionType.Geometric && selectedDistribution != DistributionType.NegativeBinomial && base.ShowUnitType;


		// We need this method to set some of the other bits to their default settings
		protected override void OnUnitTypeSet()
		{
			// Unit indexes are interpreted per unit type, so an index chosen under the old type
			// could name a different unit under the new one. Every unit field therefore returns to
			// 0 before listeners are told that the summary changed.
			meanUnits = 0;
			standardDeviationUnits = 0;
			scaleUnits = 0;
			modeUnits = 0;
			maximumUnits = 0;
			minimumUnits = 0;
			distributionUnits = 0;
			locationUnits = 0;

			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
			// The base handler runs last, after the unit fields have been reset.
			base.OnUnitTypeSet();
		}

		/// <summary>
		/// Returns null when the owner has no coordinator, and the ToBaseUnits helpers then receive
		/// that null as their conversion table.
		/// </summary>
		private Calendars.UnitConversions GetUnitConversions()
		{
			if (GetOwner().Coordinator == null)
				return null;

			return GetOwner().Coordinator.UnitConversions;
		}

		// Mean
		/// <summary>
		/// The mean for this distribution.
		/// </summary>
		public double GetMean()
		{
			return mean;
		}

		/// <summary>
		/// The mean for this distribution.
		/// </summary>
		public void SetMean(double value)
		{
			// Mean takes any value. It is converted to base units with meanUnits only when
			// sampling or computing moments.
			if (mean == value)
				return;

			mean = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		// UnitsOfMean
		/// <summary>
		/// The units for the mean for this distribution.
		/// </summary>
		public int GetMeanUnits()
		{
			return meanUnits;
		}

		/// <summary>
		/// The units for the mean for this distribution.
		/// </summary>
		public void SetMeanUnits(int value)
		{
			if (meanUnits == value)
				return;

			meanUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Converts the stored mean from its chosen unit to base units using the coordinator's
		/// conversions. Erlang, Exponential, Normal and Poisson all use this value.
		/// </summary>
		private double GetMeanInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, meanUnits, GetUnitConversions(), GetMean()); }

		// StandardDeviation
		/// <summary>
		/// The standard deviation for this distribution.
		/// </summary>
		public double GetStandardDeviation()
		{
			return standardDeviation;
		}

		/// <summary>
		/// The standard deviation for this distribution.
		/// </summary>
		public void SetStandardDeviation(double value)
		{
			// Negative input is clamped to zero rather than rejected, so SetStandardDeviation(-2)
			// stores 0. Zero itself is allowed.
			if (standardDeviation == Math.Max(0, value))
				return;

			standardDeviation = Math.Max(0, value);
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		// UnitsOf StandardDeviation
		/// <summary>
		/// The units for the standard deviation for this distribution.
		/// </summary>
		public int GetStandardDeviationUnits()
		{
			return standardDeviationUnits;
		}

		/// <summary>
		/// The units for the standard deviation for this distribution.
		/// </summary>
		public void SetStandardDeviationUnits(int value)
		{
			if (standardDeviationUnits == value)
				return;

			standardDeviationUnits = value;

			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// The standard deviation is converted with its own unit index, which may differ from the
		/// mean's. Normal sampling and Normal moments use this value.
		/// </summary>
		private double GetStandardDeviationInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, standardDeviationUnits, GetUnitConversions(), GetStandardDeviation()); }

		// Scale
		/// <summary>
		/// The Scale for this distribution.
		/// </summary>
		public double GetScale()
		{
			return scale;
		}

		/// <summary>
		/// The Scale for this distribution.
		/// </summary>
		public void SetScale(double value)
		{
			// Zero and negative values are ignored and the previous scale is kept, whereas the
			// standard deviation is clamped.
			if (scale == value || value <= 0)
				return;

			scale = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		/// <summary>
		/// The units for the scale for this distribution.
		/// </summary>
		public int GetScaleUnits()
		{
			return scaleUnits;
		}

		/// <summary>
		/// The units for the scale for this distribution.
		/// </summary>
		public void SetScaleUnits(int value)
		{
			if (scaleUnits == value)
				return;

			scaleUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Gamma, JohnsonSU, LogLogistic, PearsonVI and Weibull all read the scale through this
		/// base-unit conversion.
		/// </summary>
		private double GetScaleInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, scaleUnits, GetUnitConversions(), GetScale()); }

		// ShapeA
		/// <summary>
		/// ShapeA is used for the Pearson VI distribution.
		/// </summary>
		public double GetShapeA()
		{
			return shapeA;
		}

		/// <summary>
		/// ShapeA is used for the Pearson VI distribution.
		/// </summary>
		public void SetShapeA(double value)
		{
			// Values at or below zero are rejected and the old shape A stays. Shape B, shape,
			// alpha1, alpha2 and K follow the same rule.
			if (shapeA == value || value <= 0)
				return;

			shapeA = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		/// <summary>
		/// ShapeB is used for the Pearson VI distribution.
		/// </summary>
		public double GetShapeB()
		{
			return shapeB;
		}

		/// <summary>
		/// ShapeB is used for the Pearson VI distribution.
		/// </summary>
		public void SetShapeB(double value)
		{
			// Shape B must stay positive. A value of 4 or less also switches GetSumOfSamplesAddend
			// and CalculateMoments to their transformed forms.
			if (shapeB == value || value <= 0)
				return;

			shapeB = value;

			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// Shape
		/// <summary>
		/// Shape is used for Gamma, LogLogistic, and Weibull distributions.
		/// </summary>
		public double GetShape()
		{
			return shape;
		}

		public void SetShape(double value)
		{
			// Shape has no unit. A shape of 4 or less also changes how LogLogistic samples are
			// summed and how their moments are computed.
			if (shape == value || value <= 0)
				return;

			shape = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// Alpha1AnyValue
		/// <summary>
		/// Alpha1 is used for the JohnsonSB and JohnsonSU distributions.
		/// </summary>
		public double GetAlpha1AnyValue()
		{
			return alpha1AnyValue;
		}

		/// <summary>
		/// Alpha1 is used for the JohnsonSB and JohnsonSU distributions.
		/// </summary>
		public void SetAlpha1AnyValue(double value)
		{
			// There is no range check, because the Johnson types accept a negative alpha1.
			// JohnsonSbMoments handles the negative case by mirroring.
			if (alpha1AnyValue == value)
				return;

			alpha1AnyValue = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// Alpha1
		/// <summary>
		/// Alpha1 is used for the Beta distribution.
		/// </summary>
		public double GetAlpha1()
		{
			return alpha1;
		}

		/// <summary>
		/// Alpha1 is used for the Beta distribution.
		/// </summary>
		public void SetAlpha1(double value)
		{
			// Beta's first parameter must be positive; nonpositive input leaves the stored value
			// unchanged.
			if (alpha1 == value || value <= 0)
				return;

			alpha1 = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// Alpha2
		/// <summary>
		/// Alpha2 is used for the Beta, JohnsonSB and JohnsonSU distributions.
		/// </summary>
		public double GetAlpha2()
		{
			return alpha2;
		}

		/// <summary>
		/// Alpha2 is used for the Beta, JohnsonSB and JohnsonSU distributions.
		/// </summary>
		public void SetAlpha2(double value)
		{
			// Alpha2 is shared by Beta and both Johnson types, so the positive-only rule applies
			// to all three. JohnsonSbMoments and the JohnsonSU moments also divide by it.
			if (alpha2 == value || value <= 0)
				return;

			alpha2 = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// ProbabilityOfSuccess
		/// <summary>
		/// Probability of success used in the binomial, geometric, and negative
		/// binomial distributions
		/// </summary>
		public double GetProbabilityOfSuccess()
		{
			return probabilityOfSuccess;
		}

		public void SetProbabilityOfSuccess(double value)
		{
			// The input is clamped to the interval 0 to 1 before both the comparison and the
			// store, so 1.7 stores 1 and -0.2 stores 0.
			if (probabilityOfSuccess == Math.Min(1, Math.Max(0, value)))
				return;

			probabilityOfSuccess = Math.Min(1, Math.Max(0, value));
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// NumberOfTrials
		/// <summary>
		/// Number of trials used in Binomial distribution
		/// </summary>
		public int GetNumberOfTrials()
		{
			return numberOfTrials;
		}

		public void SetNumberOfTrials(int value)
		{
			// Negative trial counts become 0.
			if (numberOfTrials == Math.Max(0, value))
				return;

			numberOfTrials = Math.Max(0, value);
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		// K
		/// <summary>
		/// K is used for the Erlang distribution.
		/// </summary>
		public double GetK()
		{
			return k;
		}

		/// <summary>
		/// K is used for the Erlang distribution.
		/// </summary>
		public void SetK(double value)
		{
			// K must be positive, because the Erlang moments divide by it.
			if (k == value || value <= 0)
				return;

			k = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		//Minimum
		/// <summary>
		/// Minimum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public double GetMinimum()
		{
			return minimum;
		}

		/// <summary>
		/// Minimum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public void SetMinimum(double value)
		{
			// Minimum takes any value. With JohnsonSB the sampled range is maximum minus minimum,
			// both in base units.
			if (minimum == value)
				return;

			minimum = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		/// <summary>
		/// Units of the Minimum is used for the JohnsonSB, Pert, Triangular and
		/// Uniform distributions.
		/// </summary>
		public int GetMinimumUnits()
		{
			return minimumUnits;
		}

		/// <summary>
		/// Units of the Minimum is used for the JohnsonSB, Pert, Triangular and
		/// Uniform distributions.
		/// </summary>
		public void SetMinimumUnits(int value)
		{
			if (minimumUnits == value)
				return;

			minimumUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Minimum and maximum convert with separate unit indexes, so bounds entered in different
		/// units are combined only after conversion.
		/// </summary>
		private double GetMinimumInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, minimumUnits, GetUnitConversions(), GetMinimum()); }

		// Maximum
		/// <summary>
		/// Maximum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public double GetMaximum()
		{
			return maximum;
		}

		/// <summary>
		/// Maximum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public void SetMaximum(double value)
		{
			if (maximum == value)
				return;

			maximum = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		/// <summary>
		/// Units of the maximum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public int GetMaximumUnits()
		{
			return maximumUnits;
		}

		/// <summary>
		/// Units of the maximum is used for the JohnsonSB, Pert, Triangular and Uniform distributions.
		/// </summary>
		public void SetMaximumUnits(int value)
		{
			if (maximumUnits == value)
				return;

			maximumUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Uniform, Triangular, Pert and JohnsonSB read the upper bound through this conversion.
		/// </summary>
		private double GetMaximumInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, maximumUnits, GetUnitConversions(), GetMaximum()); }

		// Location
		/// <summary>
		/// Location is used for the JohnsonSU distribution.
		/// </summary>
		public double GetLocation()
		{
			return location;
		}

		/// <summary>
		/// Location is used for the JohnsonSU distribution.
		/// </summary>
		public void SetLocation(double value)
		{
			if (location == value)
				return;

			location = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}


		/// <summary>
		/// Units of location is used for the JohnsonSU distribution.
		/// </summary>
		public int GetLocationUnits() { return locationUnits; }
		/// <summary>
		/// Units of location is used for the JohnsonSU distribution.
		/// </summary>
		public void SetLocationUnits(int value)
		{
			if (locationUnits == value)
				return;

			locationUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Location in base units; only JohnsonSU sampling passes it.
		/// </summary>
		private double GetLocationInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, locationUnits, GetUnitConversions(), GetLocation()); }

		/// <summary>
		/// Log-scale mean for LogNormal, stored without units.
		/// </summary>
		public double GetNormalMean()
		{
			return normalMean;
		}

		public void SetNormalMean(double value)
		{
			if (normalMean == value)
				return;

			normalMean = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// Log-scale standard deviation for LogNormal. ReadMembers loads it from
		/// NormalStandardDeviationUnitless or, after conversion, from the unit-bearing attributes.
		/// </summary>
		public double GetNormalStandardDeviation()
		{
			return normalStandardDeviation;
		}

		public void SetNormalStandardDeviation(double value)
		{
			if (normalStandardDeviation == value)
				return;

			normalStandardDeviation = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		/// <summary>
		/// The units of the lognormal distribution.
		/// </summary>
		public int GetDistributionUnits()
		{
			return distributionUnits;
		}

		/// <summary>
		/// Unit index for LogNormal results. SampleDistribution applies it to each drawn value and
		/// CalculateMoments applies it to the moments, never to the log-scale parameters.
		/// </summary>
		public void SetDistributionUnits(int value)
		{
			if (distributionUnits == value) return;
			distributionUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged("Summary");
		}

		public int GetNumberOfSuccesses()
		{
			return numberOfSuccesses;
		}

		public void SetNumberOfSuccesses(int value)
		{
			// Negative success counts become 0.
			if (numberOfSuccesses == Math.Max(0, value))
				return;

			numberOfSuccesses = Math.Max(0, value);
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}

		public double GetMode()
		{
			return mode;
		}

		public void SetMode(double value)
		{
			if (mode == value)
				return;

			mode = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}
		public int GetModeUnits()
		{
			return modeUnits;
		}

		public void SetModeUnits(int value)
		{
			if (modeUnits == value)
				return;

			modeUnits = value;
			GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
			OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
		}
		/// <summary>
		/// Mode in base units. It is passed after maximum to the Pert and Triangular samplers.
		/// </summary>
		private double GetModeInBaseUnits() { return UnitConversions.ToBaseUnits(UnitType, modeUnits, GetUnitConversions(), GetMode()); }

		/// <summary>
		/// Description is the enum name alone, such as Normal, without any parameter values.
		/// </summary>
		public override string Description => selectedDistribution.ToString();

		/// <summary>
		/// Adds the grid rows for this parameter. The type row comes first, and every distribution
		/// parameter row takes it as parent; units, random stream and sample count sit directly in
		/// the Value category. Each parameter row has a visibility delegate keyed on the selected
		/// type. All rows are built once, and the grid shows only those the current distribution
		/// uses.
		/// </summary>
		protected override void AddAdditionalProperties(TreeItemList properties)
		{
			var DistributionCategory = properties.FindOrAdd(ResourceStrings.CategoryName_Value);

			var spDistributionType = new TreeItem(ResourceStrings.InputParameterDistributionDistributionTypeDisplayName(), DistributionCategory, GetSelectedDistribution(),
				DistributionType.Normal, PropertyGridFeel.list, ResourceStrings.InputParameterDistributionDistributionTypeDescription(),
				new DelegatedProperty<DistributionType>(GetDistributionTypeValue, SetDistributionTypeValue, null, null, null, null, null, null, null));
			spDistributionType.SetVisible(true);
			// Inserting at index 0 instead of adding keeps the type selector above any rows
			// already in the list.
			properties.Insert(0, spDistributionType);

			// Lognormal units get a plain list row of unit names, visible only for LogNormal with
			// a unit type that has units. Choosing a name maps back to an index through
			// FindUnitId.
			properties.Add(new TreeItem(ResourceStrings.Units(), DistributionCategory, UnitConversions.UnitName(UnitType, GetDistributionUnits()),
				UnitConversions.UnitName(UnitType, 0), PropertyGridFeel.list,
				ResourceStrings.UnitsDescription(), new DelegatedProperty<string>(GetDistributionUnitsName, SetDistributionUnitsName, null, GetDistributionUnitChoices, null, IsDistributionUnitsVisible, null, null, null)));
			var spRandomStream = new TreeItem(ResourceStrings.InputParameterDistributionRandomStreamDisplayName(), DistributionCategory, GetRandomStream(), 0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionRandomStreamDescription(), new DelegatedProperty<int>(GetRandomStreamValue, SetRandomStreamValue, null, null, null, null, null, null, null));
			properties.Add(spRandomStream);

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionNumberOfDataSamplesDisplayName(), DistributionCategory, GetNumberOfDataSamples(), 0,
				PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionNumberOfDataSamplesDescription(), new DelegatedProperty<int>(GetNumberOfDataSamplesValue, SetNumberOfDataSamplesValue, null, null, null, null, null, null, null)));

			// UnitAwareProperty lets the mean row carry its own Units sub-row, wired to
			// GetMeanUnitsValue and SetMeanUnitsValue.
			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionMeanDisplayName(), spDistributionType, GetMean(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionMeanDescription(), new UnitAwareProperty<double>(GetMeanValue, SetMeanValue, null, null, null, IsMeanVisible, null, GetMeanUnitsValue, SetMeanUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionStandardDeviationDisplayName(), spDistributionType, GetStandardDeviation(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionStandardDeviationDescription(), new UnitAwareProperty<double>(GetStandardDeviationValue, SetStandardDeviationValue, null, null, null, IsStandardDeviationVisible, null, GetStandardDeviationUnitsValue, SetStandardDeviationUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionScaleDisplayName(), spDistributionType, GetScale(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionScaleDescription(), new UnitAwareProperty<double>(GetScaleValue, SetScaleValue, null, null, null, IsScaleVisible, null, GetScaleUnitsValue, SetScaleUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionShapeDisplayName(), spDistributionType, GetShape(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionShapeDescription(), new DelegatedProperty<double>(GetShapeValue, SetShapeValue, null, null, null, IsShapeVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionShapeADisplayName(), spDistributionType, GetShapeA(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionShapeADescription(), new DelegatedProperty<double>(GetShapeAValue, SetShapeAValue, null, null, null, IsShapeAVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionShapeBDisplayName(), spDistributionType, GetShapeB(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionShapeBDescription(), new DelegatedProperty<double>(GetShapeBValue, SetShapeBValue, null, null, null, IsShapeBVisible, null, null, null)));

			// The Alpha1 row shows the unrestricted value for the Johnson types and the
			// positive-only Beta value otherwise. GetAlpha1Value and SetAlpha1Value make the same
			// choice when the row is edited.
			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionAlpha1DisplayName(), spDistributionType,
				selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.JohnsonSU ? GetAlpha1AnyValue() : GetAlpha1(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionAlpha1Description(), new DelegatedProperty<double>(GetAlpha1Value, SetAlpha1Value, null, null, null, IsAlpha1Visible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionAlpha2DisplayName(), spDistributionType, GetAlpha2(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionAlpha2Description(), new DelegatedProperty<double>(GetAlpha2Value, SetAlpha2Value, null, null, null, IsAlpha2Visible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionProbabilityOfSuccessDisplayName(), spDistributionType, GetProbabilityOfSuccess(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionProbabilityOfSuccessDescription(), new DelegatedProperty<double>(GetProbabilityOfSuccessValue, SetProbabilityOfSuccessValue, null, null, null, IsProbabilityOfSuccessVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionNumberOfTrialsDisplayName(), spDistributionType, GetNumberOfTrials(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionNumberOfTrialsDescription(), new DelegatedProperty<int>(GetNumberOfTrialsValue, SetNumberOfTrialsValue, null, null, null, IsNumberOfTrialsVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionKDisplayName(), spDistributionType, GetK(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionKDescription(), new DelegatedProperty<double>(GetKValue, SetKValue, null, null, null, IsKVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionMinimumDisplayName(), spDistributionType, GetMinimum(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionMinimumDescription(), new UnitAwareProperty<double>(GetMinimumValue, SetMinimumValue, null, null, null, IsMinimumVisible, null, GetMinimumUnitsValue, SetMinimumUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionModeDisplayName(), spDistributionType, GetMode(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionModeDescription(), new UnitAwareProperty<double>(GetModeValue, SetModeValue, null, null, null, IsModeVisible, null, GetModeUnitsValue, SetModeUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionMaximumDisplayName(), spDistributionType, GetMaximum(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionMaximumDescription(), new UnitAwareProperty<double>(GetMaximumValue, SetMaximumValue, null, null, null, IsMaximumVisible, null, GetMaximumUnitsValue, SetMaximumUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionLocationDisplayName(), spDistributionType, GetLocation(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionLocationDescription(), new UnitAwareProperty<double>(GetLocationValue, SetLocationValue, null, null, null, IsLocationVisible, null, GetLocationUnitsValue, SetLocationUnitsValue, this)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionNormalMeanDisplayName(), spDistributionType, GetNormalMean(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionNormalMeanDescription(), new DelegatedProperty<double>(GetNormalMeanValue, SetNormalMeanValue, null, null, null, IsNormalMeanVisible, null, null, null)));

			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionNormalStandardDeviationDisplayName(), spDistributionType, GetNormalStandardDeviation(), 0.0,
				PropertyGridFeel.edit, ResourceStrings.InputParameterDistributionNormalStandardDeviationDescription(), new DelegatedProperty<double>(GetNormalStandardDeviationValue, SetNormalStandardDeviationValue, null, null, null, IsNormalStandardDeviationVisible, null, null, null)));
			properties.Add(new TreeItem(ResourceStrings.InputParameterDistributionNumberOfSuccessesDisplayName(), spDistributionType, GetNumberOfSuccesses(), 0.0, PropertyGridFeel.edit,
				ResourceStrings.InputParameterDistributionNumberOfSuccessesDescription(), new DelegatedProperty<int>(GetNumberOfSuccessesValue, SetNumberOfSuccessesValue, null, null, null, IsNumberOfSuccessesVisible, null, null, null)));
		}

		/// <summary>
		/// Returns null without reading anything when the reader is not on the outer element. The
		/// new object is registered with the container's index helper before ReadXml fills in its
		/// state.
		/// </summary>
		internal static DistributionParameter CreateFromXml(XmlReader Reader, XmlReadContext DataBag, ObjectDefinition ModelEntityContainer)
		{
			if (Reader.Name != InputParameterDistributionElement) return null;
			DistributionParameter inputParameterDistribution = new DistributionParameter(ModelEntityContainer);
			ModelEntityContainer.GetIndexHelper().Add(inputParameterDistribution);
			inputParameterDistribution.ReadXml(Reader, DataBag);
			return inputParameterDistribution;
		}

		/// <summary>
		/// Draws one value for a run. If the sample space has a command source with recorded
		/// samples under this parameter's name, one of those points is chosen with equal chance per
		/// index using this parameter's stream. Otherwise the configured distribution is sampled.
		/// </summary>
		protected override ExpressionValue GetSampleValueCore(Calendars.ExecutionContext item, ObjectRunSpace objectRunSpace, ElementRunSpace trigger, ElementRunSpace parent, bool calc, Calendars.UnitConversions systemUnits, IErrorReporter errorReporter)
		{
			var objDistStateInfo = GetSampleSpace(objectRunSpace, item);
			if (objDistStateInfo.CommandSource() != null)
			{
				double[] objDataPoints = objDistStateInfo.CommandSource().GetSamples(Name);
				if (objDataPoints != null)
				{
					// Scales the stream's next sample to an index: with 4 points, a draw of 0.6
					// gives 2.4, which truncates to 2.
					var intDPIndex = (int) (objDistStateInfo.EventRegistry().GetStream(GetRandomStream()).NextSample() * objDataPoints.Length);
					// Guards the top end, so a product that reaches the array length is pulled
					// back to the last element.
					intDPIndex = Math.Min(intDPIndex, objDataPoints.Length - 1);
					return objDataPoints[intDPIndex];
				}
			}

			// Both branches take their stream from the event registry by this parameter's random
			// stream number.
			global::Routing.RecordCell objCheckChangesRandom = objDistStateInfo.EventRegistry().GetStream(GetRandomStream());
			return SampleDistribution(objCheckChangesRandom, calc);
		}

		/// <summary>
		/// Dispatches on the selected type and draws one value from the given stream. Each
		/// unit-bearing parameter is passed in base units, so the result is in base units too,
		/// while shapes, probabilities and counts are passed as stored. The calc flag is forwarded
		/// to every sampler; the LogLogistic and Weibull calls show through their argument names
		/// that it is the disableRandomness switch.
		/// </summary>
		public double SampleDistribution(global::Routing.RecordCell random, bool calc)
		{
			switch (selectedDistribution)
			{
				case DistributionType.Beta:
					return random.Beta(GetAlpha1(), GetAlpha2(), calc);

				case DistributionType.Binomial:
					return random.Binomial(GetProbabilityOfSuccess(), GetNumberOfTrials(), calc);

				case DistributionType.Erlang:
					return random.Erlang(GetMeanInBaseUnits(), GetK(), calc);

				case DistributionType.Exponential:
					return random.Exponential(GetMeanInBaseUnits(), calc);

				case DistributionType.Gamma:
					return random.Gamma(GetShape(), GetScaleInBaseUnits(), calc);

				case DistributionType.Geometric:
					return random.Geometric(GetProbabilityOfSuccess(), calc);

				case DistributionType.JohnsonSB:
					// JohnsonSB takes the lower bound and the width of the range, so minimum 2 and
					// maximum 10 pass 2 and 8.
					return random.JohnsonSB(GetAlpha1AnyValue(), GetAlpha2(), GetMinimumInBaseUnits(), GetMaximumInBaseUnits() - GetMinimumInBaseUnits(), calc);

				case DistributionType.JohnsonSU:
					return random.JohnsonSU(GetAlpha1AnyValue(), GetAlpha2(), GetLocationInBaseUnits(), GetScaleInBaseUnits(), calc);

				case DistributionType.LogLogistic:
					return random.LogLogistic(shape: GetShape(), scale: GetScaleInBaseUnits(), disableRandomness: calc);

				case DistributionType.LogNormal:
					// LogNormal draws with the log-scale parameters, then converts the drawn value
					// from the distribution unit to base units.
					return UnitConversions.ToBaseUnits(UnitType, GetDistributionUnits(), GetUnitConversions(), random.LogNormal(GetNormalMean(), GetNormalStandardDeviation(), calc));

				case DistributionType.NegativeBinomial:
					return random.NegativeBinomial(GetProbabilityOfSuccess(), GetNumberOfSuccesses(), calc);

				case DistributionType.Normal:
					return random.Normal(GetMeanInBaseUnits(), GetStandardDeviationInBaseUnits(), calc);

				case DistributionType.PearsonVI:
					return random.PearsonVI(GetShapeA(), GetShapeB(), GetScaleInBaseUnits(), calc);

				case DistributionType.Pert:
					// Pert and Triangular take minimum, maximum, then mode.
					return random.Pert(GetMinimumInBaseUnits(), GetMaximumInBaseUnits(), GetModeInBaseUnits(), calc);

				case DistributionType.Poisson:
					return random.Poisson(GetMeanInBaseUnits(), calc);

				case DistributionType.Triangular:
					return random.Triangular(GetMinimumInBaseUnits(), GetMaximumInBaseUnits(), GetModeInBaseUnits(), calc);

				case DistributionType.Uniform:
					return random.Uniform(GetMinimumInBaseUnits(), GetMaximumInBaseUnits(), calc);

				case DistributionType.Weibull:
					return random.Weibull(shape: GetShape(), scale: GetScaleInBaseUnits(), disableRandomness: calc);

				default:
					// Reached only for a value outside the enum.
					return double.NaN;
			}
		}

		/// <summary>
		/// Bootstrapping uses the stored sample count unchanged; pStep is not consulted.
		/// </summary>
		public override int GetNumberOfDataSamplesForBootstrap(Bindings.ObjectInstance pStep)
		{
			return GetNumberOfDataSamples();
		}

		/// <summary>
		/// Bootstrap draws always pass false for calc and use the supplied stream instead of this
		/// parameter's own.
		/// </summary>
		public override ExpressionValue GetBootstrapSample(Bindings.ObjectInstance pStep, global::Routing.RecordCell pRandom)
		{
			return SampleDistribution(pRandom, false);
		}

		/// <summary>
		/// Maps a sample to the quantity that is summed. For LogLogistic with shape at most 4 this
		/// is the log of the sample, and for PearsonVI with shape B at most 4 it is sample /
		/// (sample + scale); otherwise it is the sample itself. CalculateMoments switches to the
		/// moments of the same transformed quantities at the same thresholds, because the raw
		/// fourth moment of these laws is finite only above them.
		/// </summary>
		public override double GetSumOfSamplesAddend(double Sample)
		{
			switch (selectedDistribution)
			{
				case DistributionType.LogLogistic:
					if (GetShape() <= 4) return Math.Log(Sample);

					break;
				case DistributionType.PearsonVI:
					// With scale 2, a sample of 6 gives 6 / 8 = 0.75. For positive samples the
					// result lies between 0 and 1.
					if (GetShapeB() <= 4) return Sample / (Sample + GetScaleInBaseUnits());

					break;
			}

			return Sample;
		}

		/// <summary>
		/// Returns the second, third and fourth central moments of the selected distribution, in
		/// that order, using the same base-unit parameters as SampleDistribution. Most cases use
		/// closed forms. Weibull, and LogLogistic and PearsonVI above their thresholds, first build
		/// raw moments and then convert them. JohnsonSB is computed numerically, and unknown types
		/// give default(SampleMoments).
		/// </summary>
		public override SampleMoments CalculateMoments(Bindings.ObjectInstance pStep)
		{
			DistributionType distributionType = selectedDistribution;

			switch (distributionType)
			{
				case DistributionType.Beta:
				{
					double A = GetAlpha1();
					double B = GetAlpha2();

					// Example: Beta(2,2) gives u2 = 4 / (16 * 5) = 0.05, and u3 = 0 because B - A
					// is 0.
					double u2 = A * B / ((A + B) * (A + B) * (A + B + 1));
					double u3 = A * B * 2 * (B - A) / ((A + B) * (A + B) * (A + B) * (A + B + 1) * (A + B + 2));
					double u4 = (3 + 6 * ((A - B) * (A - B) * (A + B + 1) - A * B * (A + B + 2)) / (A * B * (A + B + 2) * (A + B + 3))) * u2 * u2;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Binomial:
				{
					double P = GetProbabilityOfSuccess();
					double N = GetNumberOfTrials();

					// Example: Binomial with N = 100 and P = 0.5 gives u2 = 25, u3 = 0 and u4 =
					// 625 * ((1 - 1.5) / 25 + 3) = 1862.5.
					double u2 = N * P * (1 - P);
					double u3 = u2 * (1 - 2 * P);
					double u4 = u2 * u2 * ((1 - 6 * P * (1 - P)) / (N * P * (1 - P)) + 3);
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Erlang:
				{
					double L = GetMeanInBaseUnits();
					double K = GetK();

					// Example: Erlang with base-unit mean L = 2 and K = 4 gives u2 = 1, u3 = 1 * 2
					// * 2 / 4 = 1 and u4 = 1 * (3 + 1.5) = 4.5.
					double u2 = L * L / K;
					double u3 = u2 * L * 2 / K;
					double u4 = u2 * u2 * (3 + 6 / K);
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Exponential:
				{
					double L = GetMeanInBaseUnits();

					// Example: Exponential with mean 2 gives u2 = 4, u3 = 16 and u4 = 144.
					double u2 = L * L;
					double u3 = L * L * L * 2;
					double u4 = L * L * L * L * 9;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Gamma:
				{
					double A = GetShape();
					double B = GetScaleInBaseUnits();

					// Example: Gamma with shape 2 and scale 3 gives u2 = 18, u3 = 108 and u4 = 3 *
					// 2 * 4 * 81 = 1944.
					double u2 = A * B * B;
					double u3 = 2 * A * B * B * B;
					double u4 = 3 * A * (A + 2) * B * B * B * B;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Geometric:
				{
					double P = GetProbabilityOfSuccess();
					double q = 1 - P;

					// Example: with P = 0.5, u2 = 2, u3 = 1.5 * 0.5 / 0.125 = 6 and u4 = 36 + 2 =
					// 38.
					double u2 = q / (P * P);
					double u3 = (2 - P) * (1 - P) / (P * P * P);
					double u4 = u2 * u2 * 9 + u2;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.JohnsonSB:
				{
					double Alpha1 = GetAlpha1AnyValue();
					double Alpha2 = GetAlpha2();
					double lower = GetMinimumInBaseUnits();
					double upper = GetMaximumInBaseUnits();

					// The bounded variable is passed to the helper as its width and lower bound,
					// both in base units. Only the resulting standard deviation, skewness and
					// kurtosis are used afterwards.
					JohnsonSbMoments jsb = new JohnsonSbMoments(Alpha1, Alpha2, upper - lower, lower);
					jsb.ComputeMoments();

					// Turns the standardized shape measures back into central moments: u3 =
					// skewness * sd^3 and u4 = kurtosis * sd^4.
					double variance = jsb.StandardDeviation * jsb.StandardDeviation;
					double u2 = variance;
					double u3 = jsb.Skewness * variance * jsb.StandardDeviation;
					double u4 = jsb.Kurtosis * variance * variance;

					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.JohnsonSU:
				{
					double Alpha1 = GetAlpha1AnyValue();
					double Alpha2 = GetAlpha2();
					GetLocationInBaseUnits();
					double scale = GetScaleInBaseUnits();

					// The central moments of JohnsonSU depend on alpha1/alpha2, alpha2 and the
					// scale, with c1 = exp(1/alpha2^2). With alpha1 = 0, omega is 0, both sinh
					// terms vanish and u3 = 0.
					double omega = Alpha1 / Alpha2;
					double c1 = Math.Exp(1 / (Alpha2 * Alpha2));

					double u2 = 0.5 * scale * scale * (c1 - 1) * (c1 * Math.Cosh(2 * omega) + 1);
					double u3 = -1 / 4.0 * scale * scale * scale * Math.Sqrt(c1) * (c1 - 1) * (c1 - 1) * (c1 * (c1 + 2) * Math.Sinh(3 * omega) + 3 * Math.Sinh(omega));

					double u4 = 0.125 * scale * scale * scale * scale * (c1 - 1) * (c1 - 1) * (c1 * c1 * (c1 * c1 * c1 * c1 + 2 * c1 * c1 * c1 + 3 * c1 * c1 - 3) * Math.Cosh(4 * omega) + 4 * c1 * c1 * (c1 + 2) * Math.Cosh(2 * omega) + 3 * (2 * c1 + 1));
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.LogLogistic:
				{
					double A = GetShape();
					double B = GetScaleInBaseUnits();
					double u1;
					double u2;
					double u3;
					double u4;
					// Above shape 4 all four raw moments exist. Raw moment k is B^k * (k pi / A) /
					// sin(k pi / A), and the return converts these with the usual raw-to-central
					// identities.
					if (A > 4)
					{
						u1 = B * Math.PI / A / Math.Sin(Math.PI / A);
						u2 = B * B * 2 * Math.PI / A / Math.Sin(2 * Math.PI / A);
						u3 = B * B * B * 3 * Math.PI / A / Math.Sin(3 * Math.PI / A);
						u4 = B * B * B * B * 4 * Math.PI / A / Math.Sin(4 * Math.PI / A);
						return new SampleMoments(u2 - u1 * u1, u3 - 3 * u2 * u1 + 2 * u1 * u1 * u1, u4 - 4 * u3 * u1 + 6 * u2 * u1 * u1 - 3 * u1 * u1 * u1 * u1);
					}

					// At shape 4 or less the moments describe the log of the samples, which is
					// what GetSumOfSamplesAddend sums in that case. The log follows a logistic law
					// with variance pi^2/(3A^2), a zero third moment and a fourth moment of 4.2
					// times the squared variance; A = 2 gives a variance of about 0.822.
					double u2A = Math.PI * Math.PI / (3 * A * A);
					return new SampleMoments(u2A, 0, 4.2 * u2A * u2A);
				}

				case DistributionType.LogNormal:
				{
					// These are the log-scale parameters. The moments are converted to base units
					// with DistributionUnits at the end, as the samples are in SampleDistribution.
					double M = GetNormalMean();
					double S = GetNormalStandardDeviation();

					// Example: M = 0 and S = 1 give a variance of (e - 1) * e, about 4.67, in
					// distribution units.
					double u2 = (Math.Exp(S * S) - 1) * Math.Exp(2 * M + S * S);
					double u3 = Math.Pow(Math.Exp(S * S) - 1, 2) * Math.Exp(3 * M + 3 * S * S / 2) * (Math.Exp(S * S) + 2);
					double u4 = u2 * u2 * (Math.Exp(4 * S * S) + 2 * Math.Exp(3 * S * S) + 3 * Math.Exp(2 * S * S) - 3);
					// c is the slope of the unit conversion measured between 0 and 1, so any
					// offset in the conversion cancels. Central moment k scales by c^k: with a
					// factor-of-60 conversion, c is 60 and u2 grows by 3600.
					double c = UnitConversions.ToBaseUnits(UnitType, GetDistributionUnits(), GetUnitConversions(), 1.0) - UnitConversions.ToBaseUnits(UnitType, GetDistributionUnits(), GetUnitConversions(), 0.0);
					return new SampleMoments(u2 * c * c, u3 * c * c * c, u4 * c * c * c * c);
				}

				case DistributionType.NegativeBinomial:
				{
					double P = GetProbabilityOfSuccess();
					double N = GetNumberOfSuccesses();
					// Example: N = 50 and P = 0.5 give u2 = 100 and u3 = 100 * 1.5 / 0.5 = 300.
					double u2 = N * (1 - P) / (P * P);
					double u3 = u2 * (2 - P) / P;
					double u4 = u2 / (P * P) * (6 - 6 * P + P * P + 3 * N - 3 * N * P);
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Normal:
				{
					// The mean does not enter. With a standard deviation of 3 in base units, u2 =
					// 9, u3 = 0 and u4 = 243.
					double SD = GetStandardDeviationInBaseUnits();

					double u2 = SD * SD;
					double u3 = 0;
					double u4 = u2 * u2 * 3;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.PearsonVI:
				{
					double A = GetShapeA();
					double B = GetShapeB();
					double S = GetScaleInBaseUnits();

					double u1;
					double u2;
					double u3;
					double u4;

					// Above shape B 4 the raw moments S^k A(A+1)...(A+k-1) / ((B-1)...(B-k)) are
					// finite, and they are converted to central moments as in the LogLogistic
					// case.
					if (B > 4)
					{
						u1 = S * A / (B - 1);
						u2 = S * S * A * (A + 1) / ((B - 1) * (B - 2));
						u3 = S * S * S * A * (A + 1) * (A + 2) / ((B - 1) * (B - 2) * (B - 3));
						u4 = S * S * S * S * A * (A + 1) * (A + 2) * (A + 3) / ((B - 1) * (B - 2) * (B - 3) * (B - 4));
						return new SampleMoments(u2 - u1 * u1, u3 - 3 * u2 * u1 + 2 * u1 * u1 * u1, u4 - 4 * u3 * u1 + 6 * u2 * u1 * u1 - 3 * u1 * u1 * u1 * u1);
					}

					// At shape B 4 or less the moments are those of Beta(A, B), the law of sample
					// / (sample + scale) that GetSumOfSamplesAddend sums in this case. The
					// formulas match the Beta case above.
					double u1B = A * B / ((A + B) * (A + B) * (A + B + 1));
					return new SampleMoments(u1B, A * B * 2 * (B - A) / ((A + B) * (A + B) * (A + B) * (A + B + 1) * (A + B + 2)), (3 + 6 * ((A - B) * (A - B) * (A + B + 1) - A * B * (A + B + 2)) / (A * B * (A + B + 2) * (A + B + 3))) * u1B * u1B);
				}

				case DistributionType.Pert:
				{
					double Min = GetMinimumInBaseUnits();
					double Mode = GetModeInBaseUnits();
					double Max = GetMaximumInBaseUnits();

					// u1 is the Pert mean. Minimum 0, mode 5 and maximum 10 give u1 = 5 and u2 =
					// 25/7, about 3.57, and u3 = 0 because the range is symmetric about the mean.
					double u1 = (Min + Max + 4 * Mode) / 6;
					double u2 = (u1 - Min) * (Max - u1) / 7;
					double u3 = u2 / 4 * (Max + Min - 2 * u1);
					double u4 = u2 * u2 * (7 / 3.0 + 7 / 12.0 * (Max + Min - 2 * u1) * (Max + Min - 2 * u1) / ((u1 - Min) * (Max - u1)));
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Poisson:
				{
					double L = GetMeanInBaseUnits();

					// All cumulants of a Poisson law equal its mean, so u2 = u3 = L and u4 = L +
					// 3L^2; L = 4 gives 4, 4 and 52.
					double u2 = L;
					double u3 = L;
					double u4 = L + 3 * L * L;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Triangular:
				{
					double Min = GetMinimumInBaseUnits();
					double Mode = GetModeInBaseUnits();
					double Max = GetMaximumInBaseUnits();

					// In this case u1 holds the variance, u2 the third central moment and u3 the
					// fourth, returned in that order. Minimum 0, mode 0 and maximum 6 give a
					// variance of 36/18 = 2, a third moment of 432/270 = 1.6 and a fourth moment
					// of 4 * 12/5 = 9.6.
					double u1 = (Min * Min + Max * Max + Mode * Mode - Min * Max - Min * Mode - Max * Mode) / 18;
					double u2 = (Min + Max - 2 * Mode) * (2 * Min - Max - Mode) * (Min - 2 * Max + Mode) / 270;
					double u3 = u1 * u1 * 12 / 5;
					return new SampleMoments(u1, u2, u3);
				}

				case DistributionType.Uniform:
				{
					double L = GetMinimumInBaseUnits();
					double Max = GetMaximumInBaseUnits();

					// Example: minimum 0 and maximum 12 give u2 = 12 and u4 = 144 * 9 / 5 = 259.2.
					double u2 = (Max - L) * (Max - L) / 12;
					double u3 = 0;
					double u4 = u2 * u2 * 9 / 5;
					return new SampleMoments(u2, u3, u4);
				}

				case DistributionType.Weibull:
				{
					double A = GetShape();
					double B = GetScaleInBaseUnits();

					// Raw moment k is B^k * Gamma(1 + k/A), and every argument exceeds 1 because
					// the shape is positive. Shape 1 with scale 2 reduces to the exponential: raw
					// moments 2, 8, 48 and 384 give u2 = 4.
					double u1 = B * GammaFunctions.Gamma(1 + 1 / A);
					double u2 = B * B * GammaFunctions.Gamma(1 + 2 / A);
					double u3 = B * B * B * GammaFunctions.Gamma(1 + 3 / A);
					double u4 = B * B * B * B * GammaFunctions.Gamma(1 + 4 / A);
					return new SampleMoments(u2 - u1 * u1, u3 - 3 * u2 * u1 + 2 * u1 * u1 * u1, u4 - 4 * u3 * u1 + 6 * u2 * u1 * u1 - 3 * u1 * u1 * u1 * u1);
				}
				default:
					return default(SampleMoments);
			}
		}

		/// <summary>
		/// Outer element name, checked by CreateFromXml.
		/// </summary>
		public override string XmlElementName => InputParameterDistributionElement;

		/// <summary>
		/// Writes a unit name only when the index is not the default 0 and the type has units. For
		/// a new object an absent attribute leaves the field at 0, so the default survives the
		/// round trip.
		/// </summary>
		private void WriteUnitsAttribute(XmlWriter Writer, string XmlName, int Value)
		{
			if (Value != 0 && UnitType != S.UnitType.Unitless)
				XmlFormatter.WriteAttributeIfNotEmpty(Writer, XmlName, UnitConversions.UnitName(UnitType, Value));
		}

		/// <summary>
		/// Writes every parameter of every distribution type, not only those of the selected one,
		/// so switching types after loading still finds the earlier values. Units are saved by name
		/// rather than index. The log-scale LogNormal parameters are saved under the Unitless
		/// names, which ReadMembers applies after the unit-bearing ones.
		/// </summary>
		public override void WriteXmlBody(XmlWriter Writer)
		{
			Writer.WriteStartElement(DistributionElement);
			XmlFormatter.WriteEnumAttribute(Writer, "DistributionType", selectedDistribution);
			XmlFormatter.WriteIntAttributeIfChanged(Writer, "RandomStream", GetRandomStream(), 0);
			XmlFormatter.WriteIntAttributeIfChanged(Writer, "NumberOfDataSamples", GetNumberOfDataSamples(), 0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Mean", GetMean(), 0.0);
			WriteUnitsAttribute(Writer, "MeanUnits", GetMeanUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "StandardDeviation", GetStandardDeviation(), 0.0);
			WriteUnitsAttribute(Writer, "StandardDeviationUnits", GetStandardDeviationUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "Scale", GetScale(), 0.0);
			WriteUnitsAttribute(Writer, "ScaleUnits", GetScaleUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "Shape", GetShape(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "ShapeA", GetShapeA(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "ShapeB", GetShapeB(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Alpha1", GetAlpha1(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Alpha1AnyValue", GetAlpha1AnyValue(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Alpha2", GetAlpha2(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "ProbabilityOfSuccess", GetProbabilityOfSuccess(), 0.0);
			XmlFormatter.WriteIntAttributeIfChanged(Writer, "NumberOfTrials", GetNumberOfTrials(), 0);
			XmlFormatter.WriteDoubleAttribute(Writer, "K", GetK(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Minimum", GetMinimum(), 0.0);
			WriteUnitsAttribute(Writer, "MinimumUnits", GetMinimumUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "Maximum", GetMaximum(), 0.0);
			WriteUnitsAttribute(Writer, "MaximumUnits", GetMaximumUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "Location", GetLocation(), 0.0);
			WriteUnitsAttribute(Writer, "LocationUnits", GetLocationUnits());
			XmlFormatter.WriteDoubleAttribute(Writer, "NormalMeanUnitless", GetNormalMean(), 0.0);
			XmlFormatter.WriteDoubleAttribute(Writer, "NormalStandardDeviationUnitless", GetNormalStandardDeviation(), 0.0);
			XmlFormatter.WriteIntAttributeIfChanged(Writer, "NumberOfSuccesses", GetNumberOfSuccesses(), 0);
			XmlFormatter.WriteDoubleAttribute(Writer, "Mode", GetMode(), 0.0);
			WriteUnitsAttribute(Writer, "ModeUnits", GetModeUnits());
			WriteUnitsAttribute(Writer, "DistributionUnits", GetDistributionUnits());
			Writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the distribution element.
		/// </summary>
		public override bool ReadXmlBody(XmlReader Reader, XmlReadContext DataBag)
		{
			// Reads the inner element, with ReadMembers handling its attributes.
			return XmlFormatter.ReadSimpleElement(Reader, DistributionElement, ReadMembers, null);
		}

		/// <summary>
		/// The private Get...Value and Set...Value pairs below adapt the public accessors to the
		/// delegate signatures that DelegatedProperty takes. The Is...Visible methods decide which
		/// rows the grid shows for the selected type.
		/// </summary>
		private DistributionType GetDistributionTypeValue()
		{
			return GetSelectedDistribution();
		}

		private void SetDistributionTypeValue(DistributionType value)
		{
			SetSelectedDistribution(value);
		}

		/// <summary>
		/// The grid shows unit names; FindUnitId maps a chosen name back to an index.
		/// </summary>
		private string GetDistributionUnitsName()
		{
			return UnitConversions.UnitName(UnitType, GetDistributionUnits());
		}

		private void SetDistributionUnitsName(string value)
		{
			SetDistributionUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		/// <summary>
		/// The choices depend on the unit type and the owner's currency settings.
		/// </summary>
		private string[] GetDistributionUnitChoices()
		{
			return UnitConversions.UnitNames(UnitType, GetOwner().GetCurrencySettings(), UnitConversions.UnitNameStyle.Default);
		}

		/// <summary>
		/// The row appears only for LogNormal, and only when the unit type has units.
		/// </summary>
		private bool IsDistributionUnitsVisible()
		{
			return UnitType != S.UnitType.Unitless && selectedDistribution == DistributionType.LogNormal;
		}

		private int GetRandomStreamValue()
		{
			return GetRandomStream();
		}

		/// <summary>
		/// The random stream row edits through SetSampleIndex, which clamps negatives to 0.
		/// </summary>
		private void SetRandomStreamValue(int value)
		{
			SetSampleIndex(value);
		}

		private int GetNumberOfDataSamplesValue()
		{
			return GetNumberOfDataSamples();
		}

		private void SetNumberOfDataSamplesValue(int value)
		{
			SetNumberOfDataSamples(value);
		}

		private double GetMeanValue()
		{
			return GetMean();
		}

		private void SetMeanValue(double value)
		{
			SetMean(value);
		}

		/// <summary>
		/// Mean is shown for the four types that sample with it: Normal, Erlang, Exponential and
		/// Poisson.
		/// </summary>
		private bool IsMeanVisible()
		{
			return selectedDistribution == DistributionType.Normal || selectedDistribution == DistributionType.Erlang || selectedDistribution == DistributionType.Exponential || selectedDistribution == DistributionType.Poisson;
		}

		private int GetMeanUnitsValue()
		{
			return GetMeanUnits();
		}

		private void SetMeanUnitsValue(int value)
		{
			SetMeanUnits(value);
		}

		private double GetStandardDeviationValue()
		{
			return GetStandardDeviation();
		}

		private void SetStandardDeviationValue(double value)
		{
			SetStandardDeviation(value);
		}

		/// <summary>
		/// Only Normal uses this row; LogNormal has its own log-scale row.
		/// </summary>
		private bool IsStandardDeviationVisible()
		{
			return selectedDistribution == DistributionType.Normal;
		}

		private int GetStandardDeviationUnitsValue()
		{
			return GetStandardDeviationUnits();
		}

		private void SetStandardDeviationUnitsValue(int value)
		{
			SetStandardDeviationUnits(value);
		}

		private double GetScaleValue()
		{
			return GetScale();
		}

		private void SetScaleValue(double value)
		{
			SetScale(value);
		}

		/// <summary>
		/// Scale is shown for PearsonVI, LogLogistic, Gamma, JohnsonSU and Weibull, the types whose
		/// samplers take a scale.
		/// </summary>
		private bool IsScaleVisible()
		{
			return selectedDistribution == DistributionType.PearsonVI || selectedDistribution == DistributionType.LogLogistic || selectedDistribution == DistributionType.Gamma || selectedDistribution == DistributionType.JohnsonSU || selectedDistribution == DistributionType.Weibull;
		}

		private int GetScaleUnitsValue()
		{
			return GetScaleUnits();
		}

		private void SetScaleUnitsValue(int value)
		{
			SetScaleUnits(value);
		}

		private double GetShapeValue()
		{
			return GetShape();
		}

		private void SetShapeValue(double value)
		{
			SetShape(value);
		}

		/// <summary>
		/// Shape row for LogLogistic, Gamma and Weibull; PearsonVI uses ShapeA and ShapeB instead.
		/// </summary>
		private bool IsShapeVisible()
		{
			return selectedDistribution == DistributionType.LogLogistic || selectedDistribution == DistributionType.Gamma || selectedDistribution == DistributionType.Weibull;
		}

		private double GetShapeAValue()
		{
			return GetShapeA();
		}

		private void SetShapeAValue(double value)
		{
			SetShapeA(value);
		}

		private bool IsShapeAVisible()
		{
			return selectedDistribution == DistributionType.PearsonVI;
		}

		private double GetShapeBValue()
		{
			return GetShapeB();
		}

		private void SetShapeBValue(double value)
		{
			SetShapeB(value);
		}

		private bool IsShapeBVisible()
		{
			return selectedDistribution == DistributionType.PearsonVI;
		}

		/// <summary>
		/// The single Alpha1 row reads one of two fields: the unrestricted one for JohnsonSB and
		/// JohnsonSU, and the positive-only Beta one otherwise.
		/// </summary>
		private double GetAlpha1Value()
		{
			if (selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.JohnsonSU)
				return GetAlpha1AnyValue();

			return GetAlpha1();
		}

		/// <summary>
		/// Because edits are routed by type, a negative entry is kept for the Johnson types but
		/// ignored for Beta.
		/// </summary>
		private void SetAlpha1Value(double value)
		{
			if (selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.JohnsonSU)
			{
				SetAlpha1AnyValue(value);
				return;
			}

			SetAlpha1(value);
		}

		private bool IsAlpha1Visible()
		{
			return selectedDistribution == DistributionType.Beta || selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.JohnsonSU;
		}

		private double GetAlpha2Value()
		{
			return GetAlpha2();
		}

		private void SetAlpha2Value(double value)
		{
			SetAlpha2(value);
		}

		private bool IsAlpha2Visible()
		{
			return selectedDistribution == DistributionType.Beta || selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.JohnsonSU;
		}

		private double GetProbabilityOfSuccessValue()
		{
			return GetProbabilityOfSuccess();
		}

		private void SetProbabilityOfSuccessValue(double value)
		{
			SetProbabilityOfSuccess(value);
		}

		/// <summary>
		/// Probability row for the three discrete types that use it.
		/// </summary>
		private bool IsProbabilityOfSuccessVisible()
		{
			return selectedDistribution == DistributionType.Binomial || selectedDistribution == DistributionType.Geometric || selectedDistribution == DistributionType.NegativeBinomial;
		}

		private int GetNumberOfTrialsValue()
		{
			return GetNumberOfTrials();
		}

		private void SetNumberOfTrialsValue(int value)
		{
			SetNumberOfTrials(value);
		}

		private bool IsNumberOfTrialsVisible()
		{
			return selectedDistribution == DistributionType.Binomial;
		}

		private double GetKValue()
		{
			return GetK();
		}

		private void SetKValue(double value)
		{
			SetK(value);
		}

		private bool IsKVisible()
		{
			return selectedDistribution == DistributionType.Erlang;
		}

		private double GetMinimumValue()
		{
			return GetMinimum();
		}

		private void SetMinimumValue(double value)
		{
			SetMinimum(value);
		}

		/// <summary>
		/// The minimum and maximum rows share one condition: JohnsonSB, Pert, Triangular and
		/// Uniform.
		/// </summary>
		private bool IsMinimumVisible()
		{
			return selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.Pert || selectedDistribution == DistributionType.Triangular || selectedDistribution == DistributionType.Uniform;
		}

		private int GetMinimumUnitsValue()
		{
			return GetMinimumUnits();
		}

		private void SetMinimumUnitsValue(int value)
		{
			SetMinimumUnits(value);
		}

		private double GetModeValue()
		{
			return GetMode();
		}

		private void SetModeValue(double value)
		{
			SetMode(value);
		}

		/// <summary>
		/// Mode row for Pert and Triangular only.
		/// </summary>
		private bool IsModeVisible()
		{
			return selectedDistribution == DistributionType.Pert || selectedDistribution == DistributionType.Triangular;
		}

		private int GetModeUnitsValue()
		{
			return GetModeUnits();
		}

		private void SetModeUnitsValue(int value)
		{
			SetModeUnits(value);
		}

		private double GetMaximumValue()
		{
			return GetMaximum();
		}

		private void SetMaximumValue(double value)
		{
			SetMaximum(value);
		}

		private bool IsMaximumVisible()
		{
			return selectedDistribution == DistributionType.JohnsonSB || selectedDistribution == DistributionType.Pert || selectedDistribution == DistributionType.Triangular || selectedDistribution == DistributionType.Uniform;
		}

		private int GetMaximumUnitsValue()
		{
			return GetMaximumUnits();
		}

		private void SetMaximumUnitsValue(int value)
		{
			SetMaximumUnits(value);
		}

		private double GetLocationValue()
		{
			return GetLocation();
		}

		private void SetLocationValue(double value)
		{
			SetLocation(value);
		}

		/// <summary>
		/// Location is needed only by JohnsonSU.
		/// </summary>
		private bool IsLocationVisible()
		{
			return selectedDistribution == DistributionType.JohnsonSU;
		}

		private int GetLocationUnitsValue()
		{
			return GetLocationUnits();
		}

		private void SetLocationUnitsValue(int value)
		{
			SetLocationUnits(value);
		}

		private double GetNormalMeanValue()
		{
			return GetNormalMean();
		}

		private void SetNormalMeanValue(double value)
		{
			SetNormalMean(value);
		}

		/// <summary>
		/// For LogNormal these log-scale rows take the place of mean and standard deviation.
		/// </summary>
		private bool IsNormalMeanVisible()
		{
			return selectedDistribution == DistributionType.LogNormal;
		}

		private double GetNormalStandardDeviationValue()
		{
			return GetNormalStandardDeviation();
		}

		private void SetNormalStandardDeviationValue(double value)
		{
			SetNormalStandardDeviation(value);
		}

		private bool IsNormalStandardDeviationVisible()
		{
			return selectedDistribution == DistributionType.LogNormal;
		}

		private int GetNumberOfSuccessesValue()
		{
			return GetNumberOfSuccesses();
		}

		private void SetNumberOfSuccessesValue(int value)
		{
			SetNumberOfSuccesses(value);
		}

		/// <summary>
		/// Number of successes row for NegativeBinomial only.
		/// </summary>
		private bool IsNumberOfSuccessesVisible()
		{
			return selectedDistribution == DistributionType.NegativeBinomial;
		}


		/// <summary>
		/// Reads the attributes of the distribution element.
		/// </summary>
		/// <param name="Reader"></param>
		private void ReadMembers(XmlReader Reader)
		{
			// Reads the attributes in a fixed order through the public setters, so their clamps
			// and positivity checks apply to file values too, and changed values request
			// revalidation. Only the distribution type is assigned directly. The XmlReadState
			// collects the unit-bearing NormalMean and NormalStandardDeviation attributes with
			// their units, so they can be converted together before the unitless forms are read.
			var dOriginalValues = new XmlReadState();
			dOriginalValues.owner = this;
			// Buffered values start at 0 with unit index 0, and they are applied below whether or
			// not the attributes were present.
			dOriginalValues.meanValue = 0;
			dOriginalValues.meanUnitsValue = 0;
			dOriginalValues.standardDeviationValue = 0;
			dOriginalValues.standardDeviationUnitsValue = 0;
			XmlFormatter.ReadBoolAttribute<DistributionType>(Reader, "DistributionType", ReadDistributionType);

			XmlFormatter.ReadBoolAttribute(Reader, "RandomStream", ReadRandomStream);

			XmlFormatter.ReadBoolAttribute(Reader, "NumberOfDataSamples", ReadNumberOfDataSamples);

			XmlFormatter.ReadBoolAttribute(Reader, "Mean", new Action<double>(ReadMean));

			XmlFormatter.ReadBoolAttribute(Reader, "MeanUnits", ReadMeanUnits);

			XmlFormatter.ReadBoolAttribute(Reader, "StandardDeviation", new Action<double>(ReadStandardDeviation));

			XmlFormatter.ReadBoolAttribute(Reader, "StandardDeviationUnits", ReadStandardDeviationUnits);

			XmlFormatter.ReadBoolAttribute(Reader, "Scale", new Action<double>(ReadScale));

			XmlFormatter.ReadBoolAttribute(Reader, "ScaleUnits", ReadScaleUnits);

			XmlFormatter.ReadBoolAttribute(Reader, "Shape", new Action<double>(ReadShape));

			XmlFormatter.ReadBoolAttribute(Reader, "ShapeA", new Action<double>(ReadShapeA));

			XmlFormatter.ReadBoolAttribute(Reader, "ShapeB", new Action<double>(ReadShapeB));

			XmlFormatter.ReadBoolAttribute(Reader, "Alpha1", new Action<double>(ReadAlpha1));

			XmlFormatter.ReadBoolAttribute(Reader, "Alpha1AnyValue", new Action<double>(ReadAlpha1AnyValue));

			XmlFormatter.ReadBoolAttribute(Reader, "Alpha2", new Action<double>(ReadAlpha2));

			XmlFormatter.ReadBoolAttribute(Reader, "ProbabilityOfSuccess", new Action<double>(ReadProbabilityOfSuccess));

			XmlFormatter.ReadBoolAttribute(Reader, "NumberOfTrials", ReadNumberOfTrials);

			XmlFormatter.ReadBoolAttribute(Reader, "K", new Action<double>(ReadK));

			XmlFormatter.ReadBoolAttribute(Reader, "Minimum", new Action<double>(ReadMinimum));

			XmlFormatter.ReadBoolAttribute(Reader, "MinimumUnits", ReadMinimumUnits);

			XmlFormatter.ReadBoolAttribute(Reader, "Maximum", new Action<double>(ReadMaximum));

			XmlFormatter.ReadBoolAttribute(Reader, "MaximumUnits", ReadMaximumUnits);

			XmlFormatter.ReadBoolAttribute(Reader, "Location", new Action<double>(ReadLocation));

			XmlFormatter.ReadBoolAttribute(Reader, "LocationUnits", ReadLocationUnits);
			// These four attributes fill the buffer instead of the fields, because the conversion
			// on the next lines needs each value together with its unit index.
			XmlFormatter.ReadBoolAttribute(Reader, "NormalMean", new Action<double>(dOriginalValues.SetMean));
			XmlFormatter.ReadBoolAttribute(Reader, "NormalMeanUnits", dOriginalValues.SetMeanUnits);
			XmlFormatter.ReadBoolAttribute(Reader, "NormalStandardDeviation", new Action<double>(dOriginalValues.SetStandardDeviation));
			XmlFormatter.ReadBoolAttribute(Reader, "NormalStandardDeviationUnits", dOriginalValues.SetStandardDeviationUnits);
			// Converts the buffered value with its unit index to base units and stores it as the
			// log-scale mean; if nothing was read, 0 with unit 0 is converted.
			SetNormalMean(UnitConversions.ToBaseUnits(UnitType, dOriginalValues.meanUnitsValue, GetUnitConversions(), dOriginalValues.meanValue));
			SetNormalStandardDeviation(UnitConversions.ToBaseUnits(UnitType, dOriginalValues.standardDeviationUnitsValue, GetUnitConversions(), dOriginalValues.standardDeviationValue));
			// Read after the buffered values are applied, so the Unitless attributes overwrite
			// them when present. WriteXmlBody writes only these.
			XmlFormatter.ReadBoolAttribute(Reader, "NormalMeanUnitless", new Action<double>(ReadNormalMeanUnitless));

			XmlFormatter.ReadBoolAttribute(Reader, "NormalStandardDeviationUnitless", new Action<double>(ReadNormalStandardDeviationUnitless));

			XmlFormatter.ReadBoolAttribute(Reader, "NumberOfSuccesses", ReadNumberOfSuccesses);

			XmlFormatter.ReadBoolAttribute(Reader, "Mode", new Action<double>(ReadMode));
			XmlFormatter.ReadBoolAttribute(Reader, "ModeUnits", ReadModeUnits);
			// DistributionUnits is read last, and its name resolves to an index against the
			// current UnitType like every other units attribute.
			XmlFormatter.ReadBoolAttribute(Reader, "DistributionUnits", ReadDistributionUnits);
		}


		/// <summary>
		/// Assigns the field directly, skipping SetSelectedDistribution, so loading the type raises
		/// no revalidation and no Summary change.
		/// </summary>
		private void ReadDistributionType(DistributionType value)
		{
			selectedDistribution = value;
		}

		/// <summary>
		/// Goes through SetSampleIndex, so a negative stored stream becomes 0.
		/// </summary>
		private void ReadRandomStream(int value)
		{
			SetSampleIndex(value);
		}

		private void ReadNumberOfDataSamples(int value)
		{
			SetNumberOfDataSamples(value);
		}

		private void ReadMean(double value)
		{
			SetMean(value);
		}

		/// <summary>
		/// Unit attributes hold names; FindUnitId turns each into the index that is stored in the
		/// field.
		/// </summary>
		private void ReadMeanUnits(string value)
		{
			SetMeanUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadStandardDeviation(double value)
		{
			SetStandardDeviation(value);
		}

		private void ReadStandardDeviationUnits(string value)
		{
			SetStandardDeviationUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		/// <summary>
		/// SetScale ignores a stored scale of zero or less, which leaves the default 1 in place.
		/// </summary>
		private void ReadScale(double value)
		{
			SetScale(value);
		}

		private void ReadScaleUnits(string value)
		{
			SetScaleUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadShape(double value)
		{
			SetShape(value);
		}

		private void ReadShapeA(double value)
		{
			SetShapeA(value);
		}

		private void ReadShapeB(double value)
		{
			SetShapeB(value);
		}

		private void ReadAlpha1(double value)
		{
			SetAlpha1(value);
		}

		private void ReadAlpha1AnyValue(double value)
		{
			SetAlpha1AnyValue(value);
		}

		private void ReadAlpha2(double value)
		{
			SetAlpha2(value);
		}

		/// <summary>
		/// A stored probability outside 0 to 1 is clamped on load.
		/// </summary>
		private void ReadProbabilityOfSuccess(double value)
		{
			SetProbabilityOfSuccess(value);
		}

		private void ReadNumberOfTrials(int value)
		{
			SetNumberOfTrials(value);
		}

		private void ReadK(double value)
		{
			SetK(value);
		}

		private void ReadMinimum(double value)
		{
			SetMinimum(value);
		}

		private void ReadMinimumUnits(string value)
		{
			SetMinimumUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadMaximum(double value)
		{
			SetMaximum(value);
		}

		private void ReadMaximumUnits(string value)
		{
			SetMaximumUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadLocation(double value)
		{
			SetLocation(value);
		}

		private void ReadLocationUnits(string value)
		{
			SetLocationUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadNormalMeanUnitless(double value)
		{
			SetNormalMean(value);
		}

		private void ReadNormalStandardDeviationUnitless(double value)
		{
			SetNormalStandardDeviation(value);
		}

		private void ReadNumberOfSuccesses(int value)
		{
			SetNumberOfSuccesses(value);
		}

		private void ReadMode(double value)
		{
			SetMode(value);
		}

		private void ReadModeUnits(string value)
		{
			SetModeUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}

		private void ReadDistributionUnits(string value)
		{
			SetDistributionUnits(UnitConversions.FindUnitId(UnitType, value, false));
		}
		/// <summary>
		/// A DelegatedProperty that also supplies a Units row for its value row through
		/// IGridPropertyItemProvider. It keeps the unit-index getter and setter, plus the
		/// visibility and read-only conditions, so that the extra row can be built with them.
		/// </summary>
		private class UnitAwareProperty<T0> : DelegatedProperty<T0>, IGridPropertyItemProvider
		{
			private readonly InputParameter owner;
			private readonly Func<int> unitsGetter;
			private readonly Action<int> unitsSetter;
			private readonly Func<bool> readOnlyCondition;
			private readonly Func<bool> visibleCondition;

			/// <summary>
			/// The same visibility and read-only delegates go to the base and are also kept for the
			/// Units row, so that row appears, hides and locks together with the value row.
			/// </summary>
			public UnitAwareProperty(Func<T0> getter, Action<T0> setter, NameValidatorHandler<T0> validator, Func<string[]> displayedValuesNeeded, Func<string> getError, Func<bool> VisibleIfConditionTrue, Func<bool> ReadOnlyIfConditionTrue, Func<int> UnitsGetter, Action<int> UnitsSetter, InputParameter ie) : base(getter, setter, validator, displayedValuesNeeded, getError, VisibleIfConditionTrue, ReadOnlyIfConditionTrue, null, null)
			{
				owner = ie;
				unitsGetter = UnitsGetter;
				unitsSetter = UnitsSetter;
				readOnlyCondition = ReadOnlyIfConditionTrue;
				visibleCondition = VisibleIfConditionTrue;
			}

			/// <summary>
			/// Adds a Units row only when the owning parameter has a unit type; for Unitless the
			/// list comes back unchanged. The row shows the current index as a unit name and
			/// converts an edited name back to an index.
			/// </summary>
			public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition context)
			{
				// The unit type is captured when the list is built, and UnitDisplayState uses that
				// captured value for display, lookup and choices.
				var state = new UnitDisplayState();
				state.Owner = this;
				state.Units = owner.UnitType;

				if (state.Units != S.UnitType.Unitless)
				{
					var spUnitTypeEntry = new TreeItem(ResourceStrings.Units(), null, UnitConversions.UnitName(state.Units, unitsGetter()),
						UnitConversions.UnitName(state.Units, 0), PropertyGridFeel.list,
						ResourceStrings.UnitsDescription(), new DelegatedProperty<string>(state.GetDisplayValue, state.SetDisplayValue, null, state.GetUnitChoices, null, visibleCondition, readOnlyCondition, null, null));
					list.Add(spUnitTypeEntry);
				}

				return list;
			}

			/// <summary>
			/// Holds the captured unit type; its methods serve as the Units row delegates and bind
			/// that type to this property's unit accessors.
			/// </summary>
			private sealed class UnitDisplayState
			{
				public S.UnitType Units;
				public UnitAwareProperty<T0> Owner;

				internal string GetDisplayValue() => UnitConversions.UnitName(Units, Owner.unitsGetter());

				internal void SetDisplayValue(string value) => Owner.unitsSetter(UnitConversions.FindUnitId(Units, value, false));

				/// <summary>
				/// The choices depend on the unit type and the owning definition's currency
				/// settings.
				/// </summary>
				internal string[] GetUnitChoices() => UnitConversions.UnitNames(Units, Owner.owner.GetOwner().GetCurrencySettings(), UnitConversions.UnitNameStyle.Default);
			}
		}
		/// <summary>
		/// Computes the mean, standard deviation, skewness and kurtosis of a Johnson bounded
		/// variable from alpha1, alpha2, the width of the range and its lower bound. ComputeMoments
		/// must run before the public fields are read; until then they hold 0.
		/// </summary>
		private class JohnsonSbMoments
		{
			/// <summary>
			/// Alpha 1
			/// </summary>
			private double alpha1;

			/// <summary>
			/// Alpha 2
			/// </summary>
			private double alpha2;

			/// <summary>
			/// Bound
			/// </summary>
			private double bound;

			/// <summary>
			/// Lower limit
			/// </summary>
			private double lowerBound;

			/// <summary>
			/// ComputeMoments fills these results. Mean and standard deviation are in the units of
			/// the bounds; skewness and kurtosis have no units.
			/// </summary>
			public double Mean;

			public double StandardDeviation;

			public double Skewness;

			public double Kurtosis;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Alpha1"></param>
			/// <param name="Alpha2"></param>
			/// <param name="Bound"></param>
			/// <param name="LowerBound"></param>
			public JohnsonSbMoments(double Alpha1, double Alpha2, double Bound, double LowerBound)
			{
				alpha1 = Alpha1;
				alpha2 = Alpha2;
				bound = Bound;
				lowerBound = LowerBound;
			}

			/// <summary>
			/// Gets the raw moments of the variable on 0 to 1 for the absolute value of alpha1,
			/// turns the first four into variance, skewness and kurtosis, then rescales to the real
			/// range. A negative alpha1 gives the mirror image of the positive case: skewness
			/// changes sign and the unit mean m becomes 1 - m, while variance and kurtosis stay the
			/// same.
			/// </summary>
			public void ComputeMoments()
			{
				double meanSquared, variance, varianceToThreeHalves, varianceSquared, skewness, fourthCentralMoment;
				var moments = new double[6];

				ComputeRawMoments(Math.Abs(alpha1), alpha2, moments, 0);

				meanSquared = moments[0] * moments[0];
				// Skewness is mu3 / variance^1.5 and kurtosis is mu4 / variance^2, with mu3 = m3 -
				// m1(3 m2 - 2 m1^2) and mu4 = m4 - m1(4 m3 - m1(6 m2 - 3 m1^2)) in nested form.
				variance = moments[1] - meanSquared;
				varianceToThreeHalves = Math.Sqrt(variance) * variance;
				varianceSquared = variance * variance;
				skewness = (moments[2] - moments[0] * (3 * moments[1] - 2 * meanSquared)) / varianceToThreeHalves;
				fourthCentralMoment = moments[3] - moments[0] * (4 * moments[2] - moments[0] * (6 * moments[1] - 3 * meanSquared));
				Kurtosis = fourthCentralMoment / varianceSquared;
				if (alpha1 < 0)
				{
					Skewness = -skewness;
					moments[0] = 1 - moments[0];
				}
				else
					Skewness = skewness;

				// Rescales from 0 to 1 to the real range: lower bound 2, width 8 and unit mean 0.5
				// give a mean of 6. The standard deviation scales by the width alone.
				Mean = lowerBound + bound * moments[0];
				StandardDeviation = bound * Math.Sqrt(variance);
			}

			/// <summary>
			/// Computes the first six raw moments of the standardized Johnson bounded variable.
			/// </summary>
			/// <param name="Alpha1">First parameter</param>
			/// <param name="Alpha2">Second parameter</param>
			/// <param name="Result">Returns the moments.</param>
			/// <param name="ErrorCode">Code returned when the computation succeeds.</param>
			/// <returns>1 when the computation overflows or does not converge, else the given code.</returns>
			private int ComputeRawMoments(double Alpha1, double Alpha2, double[] Result, int ErrorCode)
			{
				// Result[k] ends as the expected value of (1 + e^u)^-(k+1), where u is normal with
				// mean alpha1/alpha2 and standard deviation 1/alpha2. The expectation is
				// approximated by a sum over evenly spaced points with Gaussian weights. The inner
				// loop widens the sum outward until it stops changing, and the outer loop halves
				// the spacing until successive results agree.
				const int maxIterations = 500;
				// A ratio above 80 is refused. Exponents at or below -23.7 count as negligible
				// against 1, and exponents above 23.7 drop the upper terms. The outer loop stops
				// at a relative change of 1e-5 and the inner loop at 1e-8.
				const double exponentLimit = 80;
				const double normalLimit = 23.7;
				const double outerTolerance = 1e-5;
				const double innerTolerance = 1e-8;
				double sqrt2 = Math.Sqrt(2);
				double inverseSqrtPi = 1 / Math.Sqrt(Math.PI);
				var innerPrevious = new double[6];
				var outerPrevious = new double[6];

				double ratio = Alpha1 / Alpha2;
				// Returns 1 before any work, leaving Result untouched.
				if (ratio > exponentLimit)
					return 1;

				// Denominator at the centre point u = alpha1/alpha2, whose Gaussian weight is 1.
				double initialDenominator = Math.Exp(ratio) + 1;
				// Each step in t moves u by sqrt(2)/alpha2 * step; with that scaling, the weight
				// exp(-t^2) makes the sum a normal expectation.
				double stepFactor = sqrt2 / Alpha2;
				// The initial spacing is 0.75, or alpha2/4 when alpha2 is below 3, so alpha2 = 2
				// starts at 0.5.
				double step = 0.75;
				if (Alpha2 < 3)
					step = Alpha2 * 0.25;

				int outerIteration = 0;
				bool outerConverged;
				do
				{
					outerConverged = true;
					outerIteration++;
					// From the second pass on, the last result is kept for the convergence test
					// and the spacing is halved.
					if (outerIteration > 1)
					{
						if (outerIteration > maxIterations)
							return 1;

						Array.Copy(Result, outerPrevious, 6);
						step = 0.5 * step;
					}

					double upper = ratio;
					double lower = ratio;
					// The weights exp(-(n*step)^2) are built incrementally: the exponent grows by
					// step^2, 3 step^2, 5 step^2 and so on, whose running sums are n^2 step^2.
					// With step 0.5 the exponents are 0.25, 1 and 2.25.
					double increment = step * step;
					double incrementStep = 2 * increment;
					// Centre term for each power: Result[i] = 1 / D^(i+1), with D the centre
					// denominator.
					Result[0] = 1 / initialDenominator;
					for (int i = 1; i < 6; i++)
						Result[i] = Result[i - 1] / initialDenominator;

					double exponent = increment;
					double delta = stepFactor * step;
					int innerIteration = 0;
					bool innerConverged;
					do
					{
						innerConverged = true;
						innerIteration++;
						if (innerIteration > maxIterations)
							return 1;

						Array.Copy(Result, innerPrevious, 6);
						// Moves one point further out on each side of the centre.
						lower -= delta;
						double lowerDenominator = 1;
						// Far on the low side exp(lower) is negligible, so the denominator is just
						// 1.
						if (lower > -normalLimit)
							lowerDenominator = Math.Exp(lower) + lowerDenominator;

						upper += delta;
						// Far on the high side the upper terms are dropped for this step.
						bool upperNegligible = upper > normalLimit;
						double upperDenominator = 0;
						if (!upperNegligible)
							upperDenominator = Math.Exp(upper) + 1;

						double lowerTerm = Math.Exp(-exponent);
						double upperTerm = lowerTerm;
						// Adds the two new terms for each power. The terms shrink as the power
						// grows, so once a lower term no longer changes the sum the higher powers
						// are skipped, and once an upper term makes no difference the remaining
						// powers skip their upper terms.
						for (int i = 0; i < 6; i++)
						{
							double value = Result[i];
							lowerTerm /= lowerDenominator;
							double previous = value;
							value += lowerTerm;
							if (value == previous)
								break;

							if (!upperNegligible)
							{
								upperTerm /= upperDenominator;
								previous = value;
								value += upperTerm;
								upperNegligible = value == previous;
							}

							Result[i] = value;
						}

						increment += incrementStep;
						exponent += increment;
						// A zero sum would make the relative test divide by zero, so it returns
						// failure. Any power that changes by more than 1e-8 relative keeps the
						// inner loop going.
						for (int i = 0; i < 6; i++)
						{
							if (Result[i] == 0)
								return 1;
							if (Math.Abs((Result[i] - innerPrevious[i]) / Result[i]) > innerTolerance)
								innerConverged = false;
						}
					} while (!innerConverged);

					// Multiplies by step / sqrt(pi), the spacing times the normalizing factor of
					// exp(-t^2), which turns the weighted sum into an expectation.
					double scale = inverseSqrtPi * step;
					for (int i = 0; i < 6; i++)
						Result[i] = scale * Result[i];

					// Outer convergence compares against the scaled results of the previous
					// spacing. On the first pass outerPrevious is all zeros, so at least two
					// passes run.
					for (int i = 0; i < 6; i++)
					{
						if (Result[i] == 0)
							return 1;
						if (Math.Abs((Result[i] - outerPrevious[i]) / Result[i]) > outerTolerance)
							outerConverged = false;
					}
				} while (!outerConverged);

				// On success the method returns the code the caller passed in.
				return ErrorCode;
			}
		}

		/// <summary>
		/// Holds the gamma approximation used for the Weibull moments.
		/// </summary>
		public static class GammaFunctions
		{
			/// <summary>
			/// Approximates the gamma function with Stirling's series. Arguments below 7
			/// are first shifted up and the result is divided by the product of the skipped terms.
			/// </summary>
			/// <param name="x">The argument of the gamma function.</param>
			/// <returns>The approximated value of the gamma function.</returns>
			public static double Gamma(double x)
			{
				double theX = x;  //temporary value for x
				double gamm, nsq;

				// Example: x = 2.5 multiplies 2.5 * 3.5 * 4.5 * 5.5 * 6.5, evaluates the series at
				// 7.5 and subtracts the log of that product.
				if (theX < 7)
				{
					gamm = 1;   //it's a running multiply
					for (double i = theX; i < 7; ++i)
					{
						theX = i;
						gamm *= i;
					}

					// theX holds the last factor multiplied, so adding 1 gives the first argument
					// at or above 7.
					theX = theX + 1;
					gamm = -Math.Log(gamm);

				}
				else gamm = 0;

				// The series is evaluated in log form and exponentiated once; nsq is 1/x^2 for the
				// correction polynomial.
				nsq = 1 / (theX * theX);
				return Math.Exp(gamm + (theX - 0.5) * Math.Log(theX) - theX + 0.918938533204673 +
				           ((((-0.000595238095238 * nsq + 0.000793650793651) * nsq - 0.002777777777778) * nsq + 0.083333333333333) / theX));
			}
		}

		/// <summary>
		/// Buffer for the unit-bearing NormalMean and NormalStandardDeviation attributes and their
		/// units. ReadMembers fills it through the methods below and reads it back after all four
		/// attributes have been checked.
		/// </summary>
		private sealed class XmlReadState
		{
			public double meanValue;
			public int meanUnitsValue;
			public double standardDeviationValue;
			public int standardDeviationUnitsValue;
			/// <summary>
			/// Used only to resolve unit names against the owning parameter's UnitType.
			/// </summary>
			public DistributionParameter owner;

			public XmlReadState()
			{
			}

			internal void SetMean(double obj)
			{
				meanValue = obj;
			}

			internal void SetMeanUnits(string obj)
			{
				meanUnitsValue = UnitConversions.FindUnitId(owner.UnitType, obj, false);
			}

			internal void SetStandardDeviation(double obj)
			{
				standardDeviationValue = obj;
			}

			internal void SetStandardDeviationUnits(string obj)
			{
				standardDeviationUnitsValue = UnitConversions.FindUnitId(owner.UnitType, obj, false);
			}
		}
	}
}
