/*
 * Connects an optimization experiment to its host through the IExperimentationAddIn callbacks.
 * Initialize defines six experiment-level parameters, and ControlAdded and ResponseAdded attach
 * per-control and per-response parameters. The host then calls the Changing callbacks to check
 * proposed strings, reporting problems through status, and the list callbacks to fill dropdowns.
 * The parameter fields set in Initialize are later compared by reference, so Initialize must run
 * before those callbacks can match anything. ExperimentRunner hands out an OptQuestRunner built
 * around this instance, and LoadTimeMessage reports whether any of three license sources grants
 * the feature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalteZa;
using GalteZa.Extensions;

namespace Support
{
	/// <summary>
	/// Experiment add-in for optimization.
	/// Supports control parameters (include, min/max, increment) and a weight per response.
	/// </summary>
	internal class ExperimentAddIn : IExperimentationAddIn
	{
		// ---- Experiment Parameter Names ----
		
		internal const string MinReplicationsName = "Min Replications";
		internal const string MaxReplicationsName = "Max Replications";
		internal const string MaxScenariosName = "Max Scenarios";
		internal const string ConfidenceLevelName = "Confidence Level";
		internal const string RelativeErrorName = "Relative Error";
		internal const string ObjectiveTypeName = "Objective Type";
		
		// ---- Objective Type Values ----
		
		internal const string SingleObjectiveName = "Single Objective";
		/// <summary>
		/// Entries of the Objective Type dropdown, in ObjectiveTypes order. Single Objective is the
		/// default set in Initialize, and the weighted name is also formatted into the Weight
		/// annotation.
		/// </summary>
		internal const string MultiObjectiveWeightedName = "Multi-Objective Weighted";
		internal const string PatternFrontierName = "Pattern Frontier";
		
		// ---- Control Parameter Names ----
		
		internal const string IncludeInOptimizationName = "Include in Optimization";
		/// <summary>
		/// Control parameter names are lookup keys for experimentControl.Parameters[...] and for
		/// the case-insensitive name checks in the control callbacks, so renaming one changes every
		/// match.
		/// </summary>
		internal const string MinimumValueName = "Minimum Value";
		internal const string MaximumValueName = "Maximum Value";
		internal const string IncrementName = "Increment";
		/// <summary>
		/// OneText and FiveText fill empty Min/Max values in ControlParameterValueChanged, matching
		/// the "1" and "5" defaults ControlAdded gives numeric controls.
		/// </summary>
		internal const string OneText = "1";
		internal const string FiveText = "5";
		internal const string OneDefault = "1";
		
		// ---- Response Parameter Names ----
		
		internal const string WeightName = "Weight";
		/// <summary>
		/// The default of 1 passes ResponseParameterValueChanging, which rejects weights at or
		/// below zero.
		/// </summary>
		internal const string WeightDefault = "1";
		
		/// <summary>
		/// These stay null until Initialize assigns them from DefineParameter.
		/// ExperimentParameterValueChanging and GetExperimentParameterListValues identify a
		/// parameter by reference equality with these fields, not by name.
		/// </summary>
		internal GalteZa.IExperimentParameter MinReplicationsParameter;
		internal GalteZa.IExperimentParameter MaxReplicationsParameter;
		internal GalteZa.IExperimentParameter MaxScenariosParameter;
		internal GalteZa.IExperimentParameter ConfidenceLevelParameter;
		internal GalteZa.IExperimentParameter RelativeErrorParameter;
		internal GalteZa.IExperimentParameter ObjectiveTypeParameter;
		
		// ---- Fields ----
		
		private const int MinimumReplications = 1;
		private readonly string minReplicationsAnnotation = MessageCatalog2.MinReplicationsAnnotation;
		private readonly string maxReplicationsAnnotation = MessageCatalog2.MaxReplicationsAnnotation;
		private readonly string maxScenariosAnnotation = MessageCatalog2.MaxScenariosAnnotation;
		private readonly string confidenceLevelAnnotation = MessageCatalog2.ConfidenceLevelAnnotation;
		private readonly string relativeErrorAnnotation = MessageCatalog2.RelativeErrorAnnotation;
		private readonly string objectiveTypeAnnotation = MessageCatalog2.ObjectiveTypeAnnotation;
		
		// ---- Control Annotations ----
		
		private readonly string includeAnnotation = MessageCatalog2.IncludeAnnotation;
		private readonly string minimumValueAnnotation = MessageCatalog2.MinimumValueAnnotation;
		private readonly string maximumValueAnnotation = MessageCatalog2.MaximumValueAnnotation;
		private readonly string incrementAnnotation = MessageCatalog2.IncrementAnnotation;
		
		// ---- Response Annotations ----
		
		private readonly string weightAnnotation = string.Format( MessageCatalog2.WeightAnnotationFormat, MultiObjectiveWeightedName );
		
		private GalteZa.IExperiment experiment;
		/// <summary>
		/// May be null, in which case GetLicenseManager yields null and the last license check
		/// counts as unlicensed.
		/// </summary>
		private System.Func<Expressions2.ILicenseManager> licenseManagerGetter;
		private readonly Constraints.ServiceContainer serviceContainer;
		/// <summary>
		/// The three dropdown lists are built on first request and then reused.
		/// </summary>
		private System.Collections.Generic.List<string> confidenceLevelValues;
		private System.Collections.Generic.List<string> objectiveTypeValues;
		private System.Collections.Generic.List<string> includeValues;
		/// <summary>
		/// Replaced on every read of ExperimentRunner.
		/// </summary>
		private OptQuestRunner runner;
		
		/// <summary>
		/// Order matters: IndexOfConfidenceLevel returns the one-based position in this array, so
		/// "95%" maps to 3.
		/// </summary>
		private static readonly string[] ConfidenceLevels = new string[] { "80%", "90%", "95%", "98%", "99%", "99.9%" };
		private static readonly string[] ObjectiveTypes = new string[] { SingleObjectiveName, MultiObjectiveWeightedName, PatternFrontierName };
		
		/// <summary>
		/// Only stores its arguments. Parameters are not defined until the host calls Initialize.
		/// </summary>
		internal ExperimentAddIn( GalteZa.IExperiment experiment, System.Func<Expressions2.ILicenseManager> licenseGetter, Constraints.ServiceContainer productStatusChecker )
		{
			this.experiment = experiment;
			licenseManagerGetter = licenseGetter;
			serviceContainer = productStatusChecker;
		}

			/// <summary>
			/// Tries three sources in turn and stops at the first that grants a license: the 'Q'
			/// feature of the ensured license, the special-edition flag, then the optional external
			/// manager. A new LicenseManager is created from serviceContainer on every call,
			/// including each read of LoadTimeMessage.
			/// </summary>
			internal bool IsLicensed()
			{
				Schedules.LicenseManager licenseManager = Schedules.LicenseManager.Create( serviceContainer );
				bool isLicensed = licenseManager.EnsureLicense( ).HasFeature( 'Q' );
				if( !isLicensed )
					isLicensed = licenseManager.IsSpecialEdition();
				if( !isLicensed )
					isLicensed = GetLicenseManager()?.HasLicense ?? false;
				return isLicensed;
			}

			private Expressions2.ILicenseManager GetLicenseManager()
			{
				if( licenseManagerGetter != null )
					return licenseManagerGetter();
				return null;
			}

		/// <summary>
		/// Called when the add-in is loaded. Defines experiment parameters for optimization.
		/// </summary>
			public void Initialize( GalteZa.Extensions.IExperimentationAddInInitializationContext context )
			{
				// Defaults are passed as strings. The "95%" confidence default must match an entry
				// of ConfidenceLevels exactly, and the Single Objective default must match an
				// entry of ObjectiveTypes.
				MinReplicationsParameter = context.DefineParameter( MinReplicationsName, GalteZa.ExperimentParameterType.Integer, null, minReplicationsAnnotation, "6" );
				MaxReplicationsParameter = context.DefineParameter( MaxReplicationsName, GalteZa.ExperimentParameterType.Integer, null, maxReplicationsAnnotation, "20" );
				MaxScenariosParameter = context.DefineParameter( MaxScenariosName, GalteZa.ExperimentParameterType.Integer, null, maxScenariosAnnotation, "300" );
				ConfidenceLevelParameter = context.DefineParameter( ConfidenceLevelName, GalteZa.ExperimentParameterType.List, null, confidenceLevelAnnotation, "95%" );
				RelativeErrorParameter = context.DefineParameter( RelativeErrorName, GalteZa.ExperimentParameterType.Real, null, relativeErrorAnnotation, "0.1" );
				ObjectiveTypeParameter = context.DefineParameter( ObjectiveTypeName, GalteZa.ExperimentParameterType.List, null, objectiveTypeAnnotation, SingleObjectiveName );
			}

			public void Terminate()
			{
				// nothing to clean up
			}

		/// <summary>
		/// Returns null if the license is available, or a warning message if not.
		/// </summary>
			public string LoadTimeMessage
			{
				get
				{
					return IsLicensed() ? null : MessageCatalog2.UnlicensedLimitMessage;
				}
			}

		/// <summary>
		/// Called when experiment parameters are about to change. Used for validation.
		/// </summary>
			public bool ExperimentParameterValueChanging( GalteZa.IExperiment experiment, GalteZa.IExperimentParameter experimentParameter, string proposedValue, ref string status )
			{
				// Each branch parses only its own parameter. A parse failure sets status and
				// returns false at once. A range problem only sets status, and the final
				// IsNullOrEmpty check turns it into false. Example: "0" for Min Replications
				// parses, fails 0 < 1, gets the message and returns false. Parameters with no
				// branch, such as Confidence Level and Objective Type, fall straight to that
				// check.
				if( experimentParameter == MinReplicationsParameter )
				{
					int proposedInt;
					if( !TryParseInteger( proposedValue, out proposedInt, ref status ) )
						return false;
					if( proposedInt < MinimumReplications )
						status = string.Format( "Min Replications must be at least {0}.", 1 );
				}

				if( experimentParameter == MaxReplicationsParameter )
				{
					int proposedInt;
					if( !TryParseInteger( proposedValue, out proposedInt, ref status ) )
						return false;
				}

				if( experimentParameter == MaxScenariosParameter )
				{
					int proposedInt;
					if( !TryParseInteger( proposedValue, out proposedInt, ref status ) )
						return false;
				}

				if( experimentParameter == RelativeErrorParameter )
				{
					double proposedReal;
					if( !TryParseReal( proposedValue, out proposedReal, ref status ) )
						return false;
					// The range is inclusive, so 0 and 1 are both accepted. "1.5" parses but sets
					// the message.
					if( proposedReal < 0 || proposedReal > 1 )
						status = "Enter a value between 0.0 and 1.0.";
				}

				return string.IsNullOrEmpty( status );
			}

			public void ExperimentParameterValueChanged( GalteZa.IExperiment experiment, GalteZa.IExperimentParameter experimentParameter )
			{
				// nothing to do
			}

			/// <summary>
			/// Returns list values for the confidence level and objective type dropdowns.
			/// </summary>
			public System.Collections.Generic.IEnumerable<string> GetExperimentParameterListValues( GalteZa.IExperiment experiment, GalteZa.IExperimentParameter experimentParameter )
			{
				// Parameters are matched by reference to the fields set in Initialize. The same
				// cached list instance is returned on every call, and null is returned for any
				// parameter that has no dropdown.
				if( experimentParameter == ConfidenceLevelParameter )
				{
					if( confidenceLevelValues == null )
						confidenceLevelValues = new System.Collections.Generic.List<string>( ConfidenceLevels );

					return confidenceLevelValues;
				}

				if( experimentParameter == ObjectiveTypeParameter )
				{
					if( objectiveTypeValues == null )
						objectiveTypeValues = new System.Collections.Generic.List<string>( ObjectiveTypes );

					return objectiveTypeValues;
				}

				return null;
			}

			/// <summary>
			/// Called when a new experiment control is added. Defines parameters for include flag,
			/// min value, max value, and increment.
			/// </summary>
			public void ControlAdded( GalteZa.Extensions.IControlParametersDefinitionContext experimentControlContext )
			{
				// Real and Integer controls get include (default "Yes") plus Min/Max/Increment
				// typed like the control. Boolean, Enumeration and Expression controls get only
				// include (default "No"). Any other control type gets no parameters, so the
				// indexer lookup in the later control callbacks depends on the include parameter
				// being defined here.
				switch( experimentControlContext.Control.Type )
				{
					case ExperimentControlType.Real:
						experimentControlContext.DefineParameter( IncludeInOptimizationName, GalteZa.ExperimentParameterType.List, null, includeAnnotation, "Yes" );
						experimentControlContext.DefineParameter( MinimumValueName, GalteZa.ExperimentParameterType.Real, null, minimumValueAnnotation, "1" );
						experimentControlContext.DefineParameter( MaximumValueName, GalteZa.ExperimentParameterType.Real, null, maximumValueAnnotation, "5" );
						experimentControlContext.DefineParameter( IncrementName, GalteZa.ExperimentParameterType.Real, null, incrementAnnotation, "1" );
						break;

					case ExperimentControlType.Integer:
						experimentControlContext.DefineParameter( IncludeInOptimizationName, GalteZa.ExperimentParameterType.List, null, includeAnnotation, "Yes" );
						experimentControlContext.DefineParameter( MinimumValueName, GalteZa.ExperimentParameterType.Integer, null, minimumValueAnnotation, "1" );
						experimentControlContext.DefineParameter( MaximumValueName, GalteZa.ExperimentParameterType.Integer, null, maximumValueAnnotation, "5" );
						experimentControlContext.DefineParameter( IncrementName, GalteZa.ExperimentParameterType.Integer, null, incrementAnnotation, "1" );
						break;

					case ExperimentControlType.Boolean:
					case ExperimentControlType.Enumeration:
					case ExperimentControlType.Expression:
						experimentControlContext.DefineParameter( IncludeInOptimizationName, GalteZa.ExperimentParameterType.List, null, includeAnnotation, "No" );
						break;
				}
			}

			public void ControlRemoved( GalteZa.IExperimentControl experimentControl )
			{
				// nothing to do
			}

			/// <summary>
			/// Validates control value changes. Always allows.
			/// </summary>
			public bool ControlValueChanging( GalteZa.IExperimentControl experimentControl, string proposedValue, ref string status )
			{
				return true;
			}

			public void ControlValueChanged( GalteZa.IExperimentControl experimentControl )
			{
				// nothing to do
			}

			/// <summary>
			/// Validates control parameter changes. Ensures values are numeric and the increment is positive.
			/// </summary>
			public bool ControlParameterValueChanging( GalteZa.IExperimentControl experimentControl, GalteZa.IExperimentParameter experimentControlParameter, string proposedValue, ref string status )
			{
				// A change to the include flag itself is always accepted. Every other parameter is
				// checked against the include value currently stored.
				GalteZa.IExperimentParameter includeParameter = experimentControl.Parameters[IncludeInOptimizationName];
				if( experimentControlParameter == includeParameter )
					return true;

				bool isIncluded = ComponentExtensions.StringExtensions.IsSameIgnoreCase( includeParameter.Value, "Yes" );
				// An empty value is allowed when the control is not included, or when the
				// parameter is Increment. Otherwise an empty string falls through to parsing and
				// is rejected as invalid on numeric controls.
				if( string.IsNullOrEmpty( proposedValue ) )
				{
					if( !isIncluded )
						return true;

					if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentControlParameter.Name, IncrementName ) )
						return true;
				}

				// Only numeric controls are parsed. For the other control types any non-include
				// value returns true at the end.
				if( experimentControl.Type == ExperimentControlType.Integer )
				{
					int proposedInt;
					if( !TryParseInteger( proposedValue, out proposedInt, ref status ) )
						return false;

					// Only the increment must be positive, so "0" is rejected here. Min and Max
					// accept any integer, including negatives.
					if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentControlParameter.Name, IncrementName ) && proposedInt <= 0 )
					{
						status = "Increment must be positive.";
						return false;
					}
				}

				if( experimentControl.Type == ExperimentControlType.Real )
				{
					double proposedReal;
					if( !TryParseReal( proposedValue, out proposedReal, ref status ) )
						return false;

					// Same rule for real controls: "0.0" or "-0.5" as increment is rejected, while
					// any parsable Min/Max value passes.
					if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentControlParameter.Name, IncrementName ) && proposedReal <= 0 )
					{
						status = "Increment must be positive.";
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Auto-populates MinValue/MaxValue defaults when Include is set to Yes.
			/// </summary>
			public void ControlParameterValueChanged( GalteZa.IExperimentControl experimentControl, GalteZa.IExperimentParameter experimentControlParameter )
			{
				// Reacts only when the include parameter now reads "Yes" on a numeric control. It
				// fills only Min/Max values that are empty and keeps existing ones. Example: Min
				// "" and Max "10" become Min "1" and Max "10".
				if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentControlParameter.Name, IncludeInOptimizationName ) && ComponentExtensions.StringExtensions.IsSameIgnoreCase( experimentControlParameter.Value, "Yes" ) )
				{
					if( experimentControl.Type == ExperimentControlType.Integer || experimentControl.Type == ExperimentControlType.Real )
					{
						GalteZa.IExperimentParameter parameter = experimentControl.Parameters[MinimumValueName];
						if( string.IsNullOrEmpty( parameter.Value ) )
							parameter.Value = OneText;

						parameter = experimentControl.Parameters[MaximumValueName];
						if( string.IsNullOrEmpty( parameter.Value ) )
							parameter.Value = FiveText;
					}
				}
			}

			/// <summary>
			/// Provides "Yes" / "No" list for the Include parameter.
			/// </summary>
			public System.Collections.Generic.IEnumerable<string> GetControlParameterListValues( GalteZa.IExperimentControl experimentControl, GalteZa.IExperimentParameter experimentControlParameter )
			{
				// Matched by parameter name rather than by reference, since each control has its
				// own include parameter. All controls share the one cached Yes/No list.
				if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentControlParameter.Name, IncludeInOptimizationName ) )
				{
					if( includeValues == null )
					{
						includeValues = new System.Collections.Generic.List<string>();
						includeValues.Add( "Yes" );
						includeValues.Add( "No" );
					}

					return includeValues;
				}

				return null;
			}

			/// <summary>
			/// Called when a new experiment response is added.
			/// Adds a "Weight" parameter with default "1".
			/// </summary>
			public void ResponseAdded( GalteZa.Extensions.IResponseParametersDefinitionContext experimentResponseContext )
			{
				// Every added response gets a real-valued Weight defaulting to 1, whatever its
				// type.
				experimentResponseContext.DefineParameter( WeightName, GalteZa.ExperimentParameterType.Real, null, weightAnnotation, WeightDefault );
			}

			/// <summary>
			/// Called when an experiment response is removed. No cleanup needed.
			/// </summary>
			public void ResponseRemoved( GalteZa.IExperimentResponse experimentResponse )
			{
				// nothing to do
			}

			/// <summary>
			/// Called when a Response parameter value is about to change. Validates Weight is a positive number.
			/// </summary>
			public bool ResponseParameterValueChanging( GalteZa.IExperimentResponse experimentResponse, GalteZa.IExperimentParameter experimentResponseParameter, string proposedValue, ref string status )
			{
				// Only the Weight parameter is checked. "abc" fails parsing with "Invalid real
				// number.", "0" or "-2" gets "Weight must be positive.", and any other parameter
				// is accepted.
				if( ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( experimentResponseParameter.Name, WeightName ) )
				{
					double proposedReal;
					if( !TryParseReal( proposedValue, out proposedReal, ref status ) )
						return false;

					if( proposedReal <= 0 )
					{
						status = "Weight must be positive.";
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Called when a Response parameter value has changed. No action needed.
			/// </summary>
			public void ResponseParameterValueChanged( GalteZa.IExperimentResponse experimentResponse, GalteZa.IExperimentParameter experimentResponseParameter )
			{
				// nothing to do
			}

			/// <summary>
			/// No special list values to provide for Response parameters.
			/// </summary>
			public System.Collections.Generic.IEnumerable<string> GetResponseParameterListValues( GalteZa.IExperimentResponse experimentResponse, GalteZa.IExperimentParameter experimentResponseParameter )
			{
				// Returning null means no response parameter offers a dropdown list.
				return null;
			}

		/// <summary>
		/// Returns a new optimization runner instance.
		/// </summary>
		public GalteZa.Extensions.IExperimentRunner ExperimentRunner
		{
			get
			{
				// Each read builds a fresh OptQuestRunner around this add-in and replaces the
				// stored one, so two reads give two different runners.
				runner = new OptQuestRunner( this );
				return runner;
			}
		}

			/// <summary>
			/// Parses an integer from string. Sets status message on failure.
			/// </summary>
			private bool TryParseInteger( string proposedValue, out int proposedInt, ref string status )
			{
				// Invariant culture with NumberStyles.Integer allows surrounding whitespace and a
				// leading sign but no group separators or decimals, so "1,000" and "2.0" both
				// fail. On failure proposedInt is 0.
				if( !int.TryParse( proposedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out proposedInt ) )
				{
					status = "Invalid integer.";
					return false;
				}

				return true;
			}

			/// <summary>
			/// Parses a double (real number) from string. Sets status message on failure.
			/// </summary>
			private bool TryParseReal( string proposedValue, out double proposedReal, ref string status )
			{
				// NumberStyles.Any with invariant culture takes "." as the decimal point and also
				// allows exponents, so "1e-2" parses as 0.01. On failure proposedReal is 0.
				if( !double.TryParse( proposedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out proposedReal ) )
				{
					status = "Invalid real number.";
					return false;
				}

				return true;
			}

		/// <summary>
		/// Maps a confidence level string to its one-based list index.
		/// </summary>
		internal static int IndexOfConfidenceLevel( string proposedIndex )
		{
			// Uses an exact, case-sensitive match. Example: "99%" is at index 4 and returns 5. A
			// null or unknown string falls through to 1, the same result as "80%".
			for( int index = 0; index < ConfidenceLevels.Length; ++index )
			{
				if( proposedIndex == ConfidenceLevels[ index ] )
					return index + 1;
			}
			return 1;
		}
	}
}
