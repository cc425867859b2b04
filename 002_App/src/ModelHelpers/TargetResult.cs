/*
 * Holds a per-target result record that keeps plan data, an interactive value and a growing sorted
 * list of run observations, and derives from them means, bound fractions, clamped confidence
 * proportions, risk colours and formatted summaries. Every change goes through a With or Without
 * method that builds a new value, so callers must keep the returned result. Observations are added
 * one at a time through WithObservation, which also bumps one of three bound counters. The same
 * record is written to and read back from a TargetResult XML element, with the target looked up by
 * name on read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

using Dorvetec.Containers;

using Xml;
using Support;
using DataTable2;
using ValueProviders;
using Localization;

using Dorvetec.DorvetecEnums;
using System.Globalization;
using BoundTable = Tables.BoundTable;

namespace ModelHelpers
{
  /// <summary>
  /// Immutable value type; note that default(TargetResult) is not Empty, because its doubles are
  /// 0.0 rather than NaN, so a default value reports HasPlanData and HasInteractiveValue as true
  /// while Empty reports both false.
  /// </summary>
  internal struct TargetResult
  {
    #region Static Fields

    /// <summary>
    /// Name of the XML element that WriteXml opens and that ReadXml checks the reader's current
    /// node against before parsing anything.
    /// </summary>
    private const string ElementName = "TargetResult";

    /// <summary>
    /// Canonical "nothing known" value: NaN marks an absent plan, bound or interactive number, null
    /// marks absent text, and zero counters with a null list mark no observations; IsModified
    /// compares against these fields and ReadXml starts from them.
    /// </summary>
    public static readonly TargetResult Empty = new TargetResult( null,                 // Subject
                                                                  double.NaN,           // PlanValue
                                                                  null,                 // PlanStatus
                                                                  double.NaN,           // UpperBound
                                                                  double.NaN,           // LowerBound
                                                                  BoundsType.NoValue,   // PlanBounds
                                                                  double.NaN,           // InteractiveValue
                                                                  null,                 // InteractiveStatus
                                                                  0.0,                  // TotalValue
                                                                  0,                    // NumberBelowLowerBound
                                                                  0,                    // NumberAboveUpperBound
                                                                  0,                    // NumberInBounds
                                                                  null );               // Observations

    #endregion Static Fields

    #region Instance Fields
    
    public readonly TableTarget Subject;
    public readonly double      PlanValue;
    public readonly string      PlanStatus;
    public readonly double      LowerBound;
    public readonly double      UpperBound;
    public readonly BoundsType  PlanBounds;
    public readonly double      InteractiveValue;
    public readonly string      InteractiveStatus;
    /// <summary>
    /// Running sum of observations, which Mean divides by the list length rather than by the sum of
    /// the three counters.
    /// </summary>
    public readonly double      TotalValue;
    /// <summary>
    /// The three counters are kept separately from the list and are only incremented by
    /// WithObservation, so a value read from XML may carry counts that do not add up to
    /// ObservationCount.
    /// </summary>
    public readonly int         NumberBelowLowerBound;
    public readonly int         NumberAboveUpperBound;
    public readonly int         NumberInBounds;

    /// <summary>
    /// Ascending when built through WithObservation; null means no observations have ever been
    /// added, which ObservationCount and FormatSummary treat differently from an empty list.
    /// </summary>
    private readonly List<double> observations;

    #endregion Instance Fields

    #region Constructors

    /// <summary>
    /// Parameters take UpperBound before LowerBound, and every call in this struct passes them in
    /// that order; swapping them here silently swaps the bounds everywhere.
    /// </summary>
    internal TargetResult( TableTarget Subject,
                           double PlanValue,
                           string PlanStatus,
                           double UpperBound,
                           double LowerBound,
                           BoundsType PlanBounds,
                           double InteractiveValue,
                           string InteractiveStatus,
                           double TotalValue,
                           int NumberBelowLowerBound,
                           int NumberAboveUpperBound,
                           int NumberInBounds,
                           List<double> Observations )
    {
      this.Subject               = Subject;
      this.PlanValue             = PlanValue;
      this.PlanStatus            = PlanStatus;
      this.UpperBound            = UpperBound;
      this.LowerBound            = LowerBound;
      this.PlanBounds            = PlanBounds;
      this.InteractiveValue      = InteractiveValue;
      this.InteractiveStatus     = InteractiveStatus;
      this.TotalValue            = TotalValue;
      this.NumberBelowLowerBound = NumberBelowLowerBound;
      this.NumberAboveUpperBound = NumberAboveUpperBound;
      this.NumberInBounds        = NumberInBounds;
      this.observations          = Observations;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Exposes the private list as read-only enumeration; it yields null, not an empty sequence,
    /// when no observations exist.
    /// </summary>
    public IEnumerable<double> Observations
    {
      get { return observations; }
    }

    /// <summary>
    /// Treats a null list as zero so that every fraction and confidence check below can guard on
    /// this count alone.
    /// </summary>
    public int ObservationCount
    {
      get
      {
        if (observations == null)
          return 0;

        return observations.Count;
      }
    }

    /// <summary>
    /// Returns NaN with no observations; for example a total of 12 over 4 observations gives 3.
    /// </summary>
    public double Mean
    {
      get
      {
        if (ObservationCount == 0)
          return double.NaN;

        return TotalValue / ObservationCount;
      }
    }

    /// <summary>
    /// Share of observations counted in bounds, NaN when there are none; 3 in-bounds counts over 4
    /// observations gives 0.75.
    /// </summary>
    internal double InBoundsFraction
    {
      get
      {
        if (ObservationCount > 0)
          return (double)NumberInBounds / (double)ObservationCount;

        return double.NaN;
      }
    }

    /// <summary>
    /// Complement of the below-bound share, so an observation added with a bounds type other than
    /// BelowBounds counts as not below; 1 below of 4 gives 1 - 0.25 = 0.75.
    /// </summary>
    internal double NotBelowLowerFraction
    {
      get
      {
        if (ObservationCount > 0)
          return 1.0 - (double)NumberBelowLowerBound / (double)ObservationCount;

        return double.NaN;
      }
    }

    /// <summary>
    /// Same scheme as NotBelowLowerFraction but driven by the above-bound counter; 0 above of 4
    /// gives 1.0.
    /// </summary>
    internal double NotAboveUpperFraction
    {
      get
      {
        if (ObservationCount > 0)
          return 1.0 - (double)NumberAboveUpperBound / (double)ObservationCount;

        return double.NaN;
      }
    }

    /// <summary>
    /// True only when there is no subject and no interactive, plan or observation data, so any
    /// result attached to a target is never empty.
    /// </summary>
    public bool IsEmpty()
    {
      return
       ( Subject == null        &&
         !HasInteractiveValue   &&
         !HasPlanData           &&
         !IsModified );
    }

    /// <summary>
    /// A whitespace-only status is treated as absent, so only a real number or non-blank text
    /// counts.
    /// </summary>
    internal bool HasInteractiveValue
    {
      get { return ( double.IsNaN( InteractiveValue ) == false || string.IsNullOrWhiteSpace( InteractiveStatus ) == false ); }
    }

    /// <summary>
    /// Any single plan field being set is enough; for example a result with only a LowerBound of 5
    /// still reports plan data.
    /// </summary>
    public bool HasPlanData
    {
      get
      {
         return
          ( double.IsNaN( PlanValue ) == false ||
            string.IsNullOrWhiteSpace( PlanStatus ) == false ||
            PlanBounds != BoundsType.NoValue ||
            double.IsNaN( LowerBound ) == false ||
            double.IsNaN( UpperBound ) == false );
      }
    }

    /// <summary>
    /// Compares against Empty's fields, so a NaN total also counts as modified because NaN never
    /// equals 0.0.
    /// </summary>
    public bool IsModified
    {
      get
      {
        return
         ( TotalValue            != Empty.TotalValue            ||
           NumberBelowLowerBound != Empty.NumberBelowLowerBound ||
           NumberAboveUpperBound != Empty.NumberAboveUpperBound ||
           NumberInBounds        != Empty.NumberInBounds        ||
           ObservationCount      > 0 );
      }
    }

    #endregion Public Properties

    #region Public Methods (incremental decrefs)

    /// <summary>
    /// Clamps a proportion into the closed range 0 to 1; for example 1.03 becomes 1.0 and -0.02
    /// becomes 0.0.
    /// </summary>
    private double getInBoundRange( double Value )
    {
      return Math.Max( 0.0, Math.Min( Value, 1.0 ) );
    }

    /// <summary>
    /// Returns NaN with no observations or when any observation is NaN, otherwise passes the
    /// not-below share and the sample size to the statistics helper and clamps its proportion into
    /// 0 to 1.
    /// </summary>
    public double ComputeNotBelowLowerConfidence( StatisticConfidenceIntervalType IntervalType )
    {
      if (ObservationCount == 0)
        return double.NaN;

      // A single NaN observation makes the whole confidence NaN, which ColorFor turns into no
      // colour.
      if (observations.Any( x => double.IsNaN( x ) ) == true)
       return double.NaN;

      var proportion = ConfidenceStatistics.ComputeProportion( NotBelowLowerFraction, ObservationCount, IntervalType );

      return getInBoundRange( proportion.Proportion );
    }

    /// <summary>
    /// Needs a non-null Subject, since the interval type comes from it; Empty has none.
    /// </summary>
    public double NotBelowLowerConfidence
    {
      get { return ComputeNotBelowLowerConfidence( Subject.GetConfidenceIntervalType() ); }
    }

    /// <summary>
    /// Same steps as ComputeNotBelowLowerConfidence, but uses the not-above share.
    /// </summary>
    public double ComputeNotAboveUpperConfidence( StatisticConfidenceIntervalType IntervalType )
    {
      if (ObservationCount == 0)
        return double.NaN;

      if (observations.Any(x => double.IsNaN(x)) == true)
        return double.NaN;

      var proportion = ConfidenceStatistics.ComputeProportion( NotAboveUpperFraction, ObservationCount, IntervalType );

      return getInBoundRange( proportion.Proportion );
    }

    public double NotAboveUpperConfidence
    {
      get { return ComputeNotAboveUpperConfidence( Subject.GetConfidenceIntervalType() ); }
    }

    /// <summary>
    /// Same steps again with the in-bounds share as the input proportion.
    /// </summary>
    public double ComputeInBoundsConfidence( StatisticConfidenceIntervalType IntervalType )
    {
      if (ObservationCount == 0)
        return double.NaN;

      if (observations.Any(x => double.IsNaN(x)) == true)
        return double.NaN;

      var proportion = ConfidenceStatistics.ComputeProportion( InBoundsFraction, ObservationCount, IntervalType );

      return getInBoundRange( proportion.Proportion );
    }

    /// <summary>
    /// Like the other confidence properties, requires Subject to be set.
    /// </summary>
    public double InBoundsConfidence
    {
      get { return ComputeInBoundsConfidence( Subject.GetConfidenceIntervalType() ); }
    }

    /// <summary>
    /// Convenience method
    /// </summary>
    public Color ColorFor( StatisticConfidenceIntervalType IntervalType, BoundsType ViolationType )
    {
      // Stays NaN for any bounds type other than the three handled cases, which leads to
      // Color.Empty below.
      var value = double.NaN;

      switch ( ViolationType )
      {
        case BoundsType.WithinBounds :
          value = ComputeInBoundsConfidence( IntervalType );
          break;

        case BoundsType.AboveBounds :
          value = ComputeNotAboveUpperConfidence( IntervalType );
          break;

        case BoundsType.BelowBounds :
          value = ComputeNotBelowLowerConfidence( IntervalType );
          break;
      }

      // No usable confidence means no highlight rather than a risk colour.
      if (double.IsNaN( value ) == true)
        return System.Drawing.Color.Empty;

      // Risk thresholds and colours come from the coordinator reached through the subject's owner,
      // so Subject must be set here too.
      var settings = Subject.GetOwner().Parent.Coordinator;

      // Thresholds are percentages scaled to fractions; with a high-risk threshold of 80, a
      // confidence of 0.75 gets the high-risk colour. The high check runs first, so a medium
      // threshold at or below the high one is never reached.
      if (value < settings.GetHighRiskThreshold() / 100.0)
        return settings.GetHighRiskColor();

      // With a medium threshold of 90, a confidence of 0.85 that passed the high check gets the
      // medium colour; 0.9 or more falls through to no colour.
      if (value < settings.GetMediumRiskThreshold() / 100.0)
        return settings.GetMediumRiskColor();

      return System.Drawing.Color.Empty;
    }

    /// <summary>
    /// Convenience method
    /// </summary>
    public Color BelowLowerColor
    {
      // Colour for the risk of falling below the lower bound, using the subject's own interval
      // type.
      get { return ColorFor( Subject.GetConfidenceIntervalType(), BoundsType.BelowBounds ); }
    }

    /// <summary>
    /// Convenience method
    /// </summary>
    public Color AboveUpperColor
    {
      // Colour for the risk of exceeding the upper bound.
      get { return ColorFor( Subject.GetConfidenceIntervalType(), BoundsType.AboveBounds ); }
    }

    /// <summary>
    /// Convenience method
    /// </summary>
    public Color InBoundsColor
    {
      // Colour for the risk of leaving the bounds, driven by the in-bounds share.
      get { return ColorFor( Subject.GetConfidenceIntervalType(), BoundsType.WithinBounds ); }
    }

    public double LowerQuartile
    {
      // Reads a percentile from the summary built by GenQuantiles, which is recomputed on every
      // access.
      get { return GenQuantiles().PercentileHigh; }
    }

    public double UpperQuartile
    {
      get { return GenQuantiles().PercentileLow; }
    }

    /// <summary>
    /// Builds a sample summary over the observation list with the 0.25 and 0.75 percentiles
    /// requested.
    /// </summary>
    ConfidenceStatistics.SampleSummary GenQuantiles()
    {
      // A null Subject, Parent or Coordinator yields a null interval type, which falls back to
      // Empirical below; only GetOwner is called without a null check.
      var intervalType = Subject?.GetOwner().Parent?.Coordinator?.GetRunSettings().GetConfidenceIntervalType();
      return ConfidenceStatistics.CreateSummary( Observations,
                                                 ObservationCount,
                                                 Mean,
                                                 intervalType.GetValueOrDefault( StatisticConfidenceIntervalType.Empirical ),
                                                 0.25,
                                                 0.75 );
    }
 
    #endregion Public Methods

    #region Public Methods (entire structure)

    /// <summary>
    /// The struct is immutable. Each With method returns a copy; all but WithObservation share the
    /// same observation list reference.
    /// </summary>
    public TargetResult WithTarget( TableTarget Subject )
    {
      return new TargetResult( Subject,
                               PlanValue,
                               PlanStatus,
                               UpperBound,
                               LowerBound,
                               PlanBounds,
                               InteractiveValue,
                               InteractiveStatus,
                               TotalValue,
                               NumberBelowLowerBound,
                               NumberAboveUpperBound,
                               NumberInBounds,
                               observations );
    }

    /// <summary>
    /// Note that this is used to update continuous results as they are completed.
    /// </summary>
    public TargetResult WithObservation( double Observation,
                                         BoundsType BoundsType )
    {
      // The new observation goes into a copy of the existing list when there is one, so this result
      // keeps its own observations, and a list is created only when this result has none yet.
      var sortedList = observations == null ? null : new List<double>( observations );
      // No list yet, so this observation starts a fresh one.
      if (sortedList == null)
        sortedList = new List<double>();

      sortedList.Add( Observation );

      // Sorting after each append keeps the copy ascending, so adding 3 to [1, 5] gives [1, 3, 5];
      // each call copies and sorts the whole list.
      sortedList.Sort();

      var countBelowBounds = NumberBelowLowerBound;
      var countAboveBounds = NumberAboveUpperBound;

      var countInBounds = NumberInBounds;

      // Only one counter moves per observation; NoValue or any other bounds type adds the value to
      // the list and total without touching a counter.
      switch ( BoundsType )
      {
        case BoundsType.WithinBounds :
          ++countInBounds;
          break;

        case BoundsType.AboveBounds :
          ++countAboveBounds;
          break;

        case BoundsType.BelowBounds :
          ++countBelowBounds;
          break;
      }

      // Total grows by the observation, so with a total of 6 and an observation of 3 the new total
      // is 9 and Mean uses the new list length.
      var newTotal = TotalValue + Observation;

      var result = new TargetResult( Subject,
                                     PlanValue,
                                     PlanStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     newTotal,
                                     countBelowBounds,
                                     countAboveBounds,
                                     countInBounds,
                                     sortedList );

      return result;
    }

    /// <summary>
    /// Parameter order here is bounds type, upper, lower, which differs from the constructor's
    /// order; the call below reorders them, and the current subject, interactive data and
    /// observations carry over.
    /// </summary>
    public TargetResult WithPlan( double PlanValue,
                                  string PlanStatus,
                                  BoundsType PlanBounds,
                                  double UpperBound,
                                  double LowerBound )
    {
      var result = new TargetResult( Subject,
                                     PlanValue,
                                     PlanStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     TotalValue,
                                     NumberBelowLowerBound,
                                     NumberAboveUpperBound,
                                     NumberInBounds,
                                     observations );

      return result;
    }

    public TargetResult WithInteractive( double InteractiveValue,
                                         string InteractiveStatus )
    {
      var result = new TargetResult( Subject,
                                     PlanValue,
                                     PlanStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     TotalValue,
                                     NumberBelowLowerBound,
                                     NumberAboveUpperBound,
                                     NumberInBounds,
                                     observations );

      return result;
    }

    /// <summary>
    /// Resets every plan field to its Empty value, so HasPlanData becomes false while interactive
    /// data and observations are kept.
    /// </summary>
    internal TargetResult WithoutPlanValue()
    {
      var result = new TargetResult( Subject,
                                     double.NaN,
                                     null,
                                     double.NaN,
                                     double.NaN,
                                     BoundsType.NoValue,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     TotalValue,
                                     NumberBelowLowerBound,
                                     NumberAboveUpperBound,
                                     NumberInBounds,
                                     observations );

      return result;
    }

    /// <summary>
    /// Drops the list and zeroes the total and the three counters, after which IsModified is false.
    /// </summary>
    internal TargetResult WithoutObservations()
    {
      var result = new TargetResult( Subject,
                                     PlanValue,
                                     PlanStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     0.0,
                                     0,
                                     0,
                                     0,
                                     null );

      return result;
    }

    /// <summary>
    /// Clears only the interactive number and status, leaving plan data and observations untouched.
    /// </summary>
    internal TargetResult WithoutInteractive()
    {
      var result = new TargetResult( Subject,
                                     PlanValue,
                                     PlanStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     double.NaN,
                                     null,
                                     TotalValue,
                                     NumberBelowLowerBound,
                                     NumberAboveUpperBound,
                                     NumberInBounds,
                                     observations );

      return result;
    }

    #endregion Public Methods (entire structure)

    #region Public Methods (utility)
 
    /// <summary>
    /// Formats a mean-centred band for display using the passed Target rather than Subject for
    /// format and units; returns null when no list exists, and an empty list yields a NaN mean.
    /// </summary>
    internal string FormatSummary( StatisticConfidenceIntervalType IntervalType,
                                   Calendars.UnitConversions Conversions,
                                   TableTarget Target )
    {
      if(observations != null)
      {
        var value  = Mean;
      
        // Standard error is computed over the sorted list with the current mean as the centre.
        var statistics = ConfidenceStatistics.ComputeStatistics( observations,
                                                                 observations.Count,
                                                                 value,
                                                                 IntervalType );

        var hwv  = statistics.StandardError;
        
        // The band is mean minus and plus one standard error; with a mean of 10 and a standard
        // error of 2 it runs from 8 to 12 before unit conversion.
        var lower = value - statistics.StandardError;
        var upper = value + statistics.StandardError;

        var units = string.Empty;

        // Unit conversion applies only to Independent and Continuous data formats; every other
        // format keeps base values and an empty unit name.
        switch ( Target.GetDataFormat() )
        {
          case TargetExpressionDataFormat.Independent :
          case TargetExpressionDataFormat.Continuous :

            if ( Target.GetUnitType() != UnitType.NoUnits )
            {
              var lclUnits = Target.GetUnitType();
              var lclPlaces = Target.valueExpression.GetUnitCode();

              // Conversions must implement ICurrencyAware or this cast throws
              // InvalidCastException.
              hwv   = ComponentExtensions.UnitConversions.FromBaseUnits( lclUnits, lclPlaces, (ComponentExtensions.ICurrencyAware)Conversions, hwv );

              lower = ComponentExtensions.UnitConversions.FromBaseUnits( lclUnits, lclPlaces, (ComponentExtensions.ICurrencyAware)Conversions, lower );
              upper = ComponentExtensions.UnitConversions.FromBaseUnits( lclUnits, lclPlaces, (ComponentExtensions.ICurrencyAware)Conversions, upper );

              units = ComponentExtensions.UnitConversions.UnitName( lclUnits, lclPlaces );
            }
            break;
        }

        // The three numbers and the unit name are filled into a localized format string in that
        // order.
        return string.Format( ResourceStrings.TargetRiskValueDetails(),

                              hwv,
                              lower,
                              upper,

                              units );
      }

      return null;
    }

    /// <summary>
    /// Returns null with no observations; otherwise formats the in-bounds proportion's margin of
    /// error and its clamped interval.
    /// </summary>
    internal string FormatConfidence( StatisticConfidenceIntervalType IntervalType )
    {
      if (ObservationCount > 0)
      {
        var proportion = ConfidenceStatistics.ComputeProportion( InBoundsFraction, 
                                                                 ObservationCount, 
                                                                 IntervalType );

        // Both interval ends are clamped, so a proportion of 0.9 with a margin of 0.15 shows 0.75
        // to 1.0 instead of 1.05.
        return string.Format( ResourceStrings.TargetRiskWithinBoundsDetails(),

                              proportion.MarginOfError,

                              getInBoundRange( proportion.Proportion - proportion.MarginOfError ),
                              getInBoundRange( proportion.Proportion + proportion.MarginOfError ) );
      }

      return null;
    }

    #endregion Public Methods (utility)

    #region Writing XML

    /// <summary>
    /// The target name comes from the Target argument, not from Subject, so ReadXml will bind the
    /// result to whatever target that name resolves to.
    /// </summary>
    internal void WriteXml( XmlWriter Writer,
                            TableTarget Target )
    {
      Writer.WriteStartElement( ElementName );

      XmlFormatter.WriteAttributeIfNotEmpty( Writer, "TargetName", Target.Name );

      // NaN fields are skipped rather than written, so on read they keep Empty's NaN defaults.
      if (double.IsNaN( PlanValue ) == false)
        XmlFormatter.WriteDoubleAttribute( Writer, "PlanValue", PlanValue, 0.0 );

      XmlFormatter.WriteAttributeIfNotEmpty( Writer, "PlanStatus", PlanStatus );

      if (double.IsNaN( LowerBound ) == false)
        XmlFormatter.WriteDoubleAttribute( Writer, "LowerBound", LowerBound, 0.0 );

      if (double.IsNaN( UpperBound ) == false)
        XmlFormatter.WriteDoubleAttribute( Writer, "UpperBound", UpperBound, 0.0 );

      if (PlanBounds != BoundsType.NoValue)
        XmlFormatter.WriteEnumAttribute( Writer, "PlanBounds", PlanBounds );

      if ( double.IsNaN( InteractiveValue ) == false )
        XmlFormatter.WriteDoubleAttribute( Writer, "InteractiveValue", InteractiveValue, 0.0 );

      XmlFormatter.WriteAttributeIfNotEmpty( Writer, "InteractiveStatus", InteractiveStatus );

      // TotalValue is always passed to the writer, unlike the NaN-guarded plan fields.
      XmlFormatter.WriteDoubleAttribute( Writer, "TotalValue", TotalValue, 0.0 );

      // Counters are handed to the IfChanged writer with 0 as the comparison value, matching
      // Empty's counters.
      XmlFormatter.WriteIntAttributeIfChanged( Writer, "NumberBelowLowerBound", NumberBelowLowerBound, 0 );
      XmlFormatter.WriteIntAttributeIfChanged( Writer, "NumberAboveUpperBound", NumberAboveUpperBound, 0 );
      XmlFormatter.WriteIntAttributeIfChanged( Writer, "NumberInBounds", NumberInBounds, 0 );

      // The Observations element appears only when the list holds at least one value, so a null or
      // empty list writes nothing.
      if (ObservationCount > 0)
      {
        Writer.WriteStartElement( "Observations" );

        foreach ( var observation in observations )
        {
          Writer.WriteStartElement( "Observation" );
          // Each value is written both as a Value attribute and as element text; on read, the
          // attribute takes precedence and the text is the fallback.
          XmlFormatter.WriteDoubleAttribute( Writer, "Value", observation, double.MinValue );
          Writer.WriteValue( observation );
          Writer.WriteEndElement(); //Observation
        }

        Writer.WriteEndElement(); //Observations
      }
      
      Writer.WriteEndElement();  //TargetResult
    }

    #endregion Writing XML

    #region Reading XML

    /// <summary>
    /// Returns Empty when the reader is not on a TargetResult element, when element parsing fails,
    /// or when no target of the stored name exists in the table's model.
    /// </summary>
    internal static TargetResult ReadXml( XmlReader Reader,
                                          XmlReadContext Context,
                                          BoundTable Table )
    {
      if (Reader.Name == ElementName)
      {
        string              targetName = null;
        // Each local starts at Empty's value, so any attribute missing from the XML leaves that
        // field in its absent state.
        var                 planValue = Empty.PlanValue;
        string              planStatus = Empty.PlanStatus;
        var                 LowerBound = Empty.LowerBound;
        var                 UpperBound = Empty.UpperBound;
        var                 PlanBounds = Empty.PlanBounds;
        var                 InteractiveValue = Empty.InteractiveValue;
        string              InteractiveStatus = Empty.InteractiveStatus;
        var                 Total = Empty.TotalValue;
        var                 NumberBelowLowerBound = Empty.NumberBelowLowerBound;
        var                 NumberAboveUpperBound = Empty.NumberAboveUpperBound;
        var                 NumberInBounds = Empty.NumberInBounds;
        List<double>        Observations = null ;

        // The first callback reads the attributes of TargetResult and the second reads its
        // Observations child.
        if (XmlFormatter.ReadSimpleElement( Reader,
                                            ElementName,
                                            (fieldReader) =>
                                            {
                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "TargetName",
                                                                              (string x) => targetName = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "PlanValue",
                                                                              (double x) => planValue = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "PlanStatus",
                                                                              (string x) => planStatus = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "LowerBound",
                                                                              (double x) => LowerBound = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "UpperBound",
                                                                              (double x) => UpperBound = x );

                                              // The bounds type is read through the generic
                                              // overload so the text maps back to a BoundsType
                                              // member.
                                              XmlFormatter.ReadBoolAttribute<BoundsType>( Reader,
                                                                                          "PlanBounds",
                                                                                          (x) => PlanBounds = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "InteractiveValue",
                                                                              (double x) => InteractiveValue = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "InteractiveStatus",
                                                                              (string x) => InteractiveStatus = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "TotalValue",
                                                                              (double x) => Total = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "NumberBelowLowerBound",
                                                                              (int x) => NumberBelowLowerBound = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "NumberAboveUpperBound",
                                                                              (int x) => NumberAboveUpperBound = x );

                                              XmlFormatter.ReadBoolAttribute( Reader,
                                                                              "NumberInBounds",
                                                                              (int x) => NumberInBounds = x );
                                            },
                                            (bodyReader) => XmlFormatter.ReadSimpleElement( bodyReader,
                                                                                            "Observations",
                                                                                            (XmlFormatter.ReadAttributesHandler)null,
                                                                                            (observationsReader) =>
                                                                                            {
                                                                                              // Records whether the Value attribute already
                                                                                              // supplied this observation, so the text body does
                                                                                              // not add it a second time.
                                                                                              var hasValue = false;

                                                                                              return XmlFormatter.ReadSimpleElement( observationsReader,
                                                                                                                                     "Observation",
                                                                                                                                     (valueReader) =>
                                                                                                                                     {
                                                                                                                                       XmlFormatter.ReadBoolAttribute( valueReader,
                                                                                                                                                                       "Value",
                                                                                                                                                                       (double x) =>
                                                                                                                                                                       {
                                                                                                                                                                         // The list is created lazily, so a result with no
                                                                                                                                                                         // readable observations keeps a null list just like
                                                                                                                                                                         // Empty.
                                                                                                                                                                         if (Observations == null)
                                                                                                                                                                           Observations = new List<double>();

                                                                                                                                                                         Observations.Add( x );
                                                                                                                                                                         hasValue = true;
                                                                                                                                                                       } );
                                                                                                                                     },
                                                                                                                                     (textReader) =>
                                                                                                                                     {
                                                                                                                                       string text = null;

                                                                                                                                       // Text is only parsed when the Value attribute was
                                                                                                                                       // absent.
                                                                                                                                       if (XmlFormatter.ReadBinaryData( Reader, (string x) => text = x ))
                                                                                                                                       {
                                                                                                                                         if (hasValue == false)
                                                                                                                                         {
                                                                                                                                           double parsed;

                                                                                                                                           // Parsing tries the current culture first and then
                                                                                                                                           // the invariant culture; text that neither accepts
                                                                                                                                           // is skipped without an error.
                                                                                                                                           if (double.TryParse( text, out parsed ) ||
                                                                                                                                               double.TryParse( text, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed ))
                                                                                                                                           {
                                                                                                                                             if (Observations == null)
                                                                                                                                               Observations = new List<double>();

                                                                                                                                             Observations.Add( parsed );
                                                                                                                                           }
                                                                                                                                         }

                                                                                                                                         return true;
                                                                                                                                       }

                                                                                                                                       return false;
                                                                                                                                     } );
                                                                                            } ) ))
        {
          // The stored target name is resolved against the table's model; a missing or null name
          // that matches nothing drops the whole result.
          var target = Table.GetModel().FindTarget( targetName );

          if (target != null)
          {
            // Values are passed in the constructor's order, upper bound before lower.
            return new TargetResult( target,
                                     planValue,
                                     planStatus,
                                     UpperBound,
                                     LowerBound,
                                     PlanBounds,
                                     InteractiveValue,
                                     InteractiveStatus,
                                     Total,
                                     NumberBelowLowerBound,
                                     NumberAboveUpperBound,
                                     NumberInBounds,
                                     Observations );
          }
        }
      }

      // Reached on every failure path, so callers cannot tell a missing element from an unknown
      // target.
      return Empty;
    }

    #endregion Reading XML
  }
}
