/*
 * Models one timed span within a day pattern: a start and end offset from midnight, a description,
 * and two compiled numeric expressions, a value and a cost multiplier. Property setters normalize
 * the offsets and recompile expression text against the owning ObjectDefinition. They then raise
 * PropertyChanged, mark the definition modified and push per-property errors to it. The string
 * indexer produces those errors and reads an overlap flag that the owning WorkPeriodCollection
 * sets through SetOverlap. At run time EvaluateValue and EvaluateCostMultiplier return a static
 * value or evaluate in the given run spaces. Periods round-trip through a "Period" XML element and
 * can be split at midnight and folded back into one day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Xml;
using AllocationModel;
using ComponentExtensions;
using Expressions2;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Storage;
using Support;
using Xml;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Calendars
{
    /// <summary>
    ///     Work Period.
    /// </summary>
    [SuppressMessage( "ReSharper", "BuiltInTypeReferenceStyle" )]
    internal class WorkPeriod : IWorkPeriod, INotifyPropertyChanged, IGridObject, IOwnedByBag, IDataErrorInfo, IEquatable<WorkPeriod>
    {
        #region Private Const

        /// <summary>
        /// Used when Value text is blank and as the initial Value; the invariant-culture text
        /// compiled is "1".
        /// </summary>
        private const double DefaultValue = 1.0d;
        private const double DefaultCostMultiplier = 1.0d;

        #endregion

        #region Private Fields

        /// <summary>
        /// Offsets from midnight; end may equal exactly one day, meaning the period runs to
        /// midnight.
        /// </summary>
        private TimeSpan start;
        private TimeSpan end;

        /// <summary>
        /// Raw text last assigned, or the default text when a blank string was assigned; it is used
        /// in runtime error messages and in Equals.
        /// </summary>
        private string valueText;
        /// <summary>
        /// Compiled form of valueText; when null, Value shows the raw text, GetStaticValue gives
        /// NaN and EvaluateValue throws.
        /// </summary>
        private IExpressionNode valueExpression;

        /// <summary>
        /// Compiler message for valueText; the indexer returns it for "Value", and blank means no
        /// error.
        /// </summary>
        private string valueError;
        private string costMultiplierText;

        private IExpressionNode costMultiplierExpression;
        private string costMultiplierError;

        private string description;
        /// <summary>
        /// True only from construction (when not loading) until the first OnPropertyChanged, so
        /// only the first StartOffset edit of a new period carries the end along with it.
        /// </summary>
        private bool keepDuration;

        /// <summary>
        /// Receives compile errors, property errors and modified marks; the Value setter already
        /// calls it during construction, so it must be non-null.
        /// </summary>
        private readonly ObjectDefinition definition;
        /// <summary>
        /// Parent object whose names are shown in the grid and in evaluation error messages.
        /// </summary>
        private readonly IGridObject gridObject;

        /// <summary>
        /// Back-reference set by WorkPeriodCollection.InsertItem; the Error property reads it to
        /// recompute overlaps.
        /// </summary>
        private WorkPeriodCollection collection;

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Set only by SetOverlap from the collection's pairwise check; read by the StartTime and
        /// EndTime errors.
        /// </summary>
        private bool overlaps;

        /// <summary>
        /// Creates a period with explicit offsets; the fields are written after the chained
        /// constructor, so no notification fires and keepDuration stays true.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal WorkPeriod( ObjectDefinition owner, IGridObject parent, TimeSpan startOffset, TimeSpan endOffset ) : this( owner, parent, false )
        {
            start = startOffset;
            end = endOffset;
        }

        /// <summary>
        /// Default period spanning HoursToTimeSpan(0) to one HoursToTimeSpan(1) later, with both
        /// expressions compiled from their defaults. When loading is true, keepDuration is false so
        /// the offsets read from XML are taken as given.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal WorkPeriod( ObjectDefinition owner, IGridObject parent, bool loading )
        {
            start = TimeConversion.HoursToTimeSpan( 0 );
            end = start + TimeConversion.HoursToTimeSpan( 1 );
            definition = owner;
            gridObject = parent;
            Value = DefaultValue.ToString( CultureInfo.InvariantCulture );
            CostMultiplier = DefaultCostMultiplier.ToString( CultureInfo.InvariantCulture );
            // Must follow the Value and CostMultiplier assignments, because their change
            // notifications clear keepDuration.
            keepDuration = !loading;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void SetCollection( WorkPeriodCollection owner )
        {
            collection = owner;
        }

        #endregion

        #region Private methods

        #region Methods

        /// <summary>
        /// Yields one listener for each expression that wires reference changes and refresh
        /// requests to the handlers below; it is evaluated lazily, so each yield reads the
        /// expression field current at that moment.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal IEnumerable<IParentChangeListener> GetEvaluatorItems()
        {
            yield return ReferenceUpdateFactory.Create( valueExpression, OnValueReferenceChanged, OnValueRefresh );

            yield return ReferenceUpdateFactory.Create( costMultiplierExpression, OnCostMultiplierReferenceChanged, OnCostMultiplierRefresh );
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Start time for this work period.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ] [SpecialEditor( FactoryCode.Code2 )]
        public DateTime StartTime
        {
            // Presents the offset as a time on the minimum DateTime, so an end of one day shows as
            // midnight of the following day.
            [SuppressMessage( "ReSharper", "InconsistentNaming" )] get { return new DateTime( 0L ) + StartOffset; }

            set
            {
                // Only the time of day is kept; the date part of the editor value is discarded.
                TimeSpan timeOfDay = value.TimeOfDay;
                StartOffset = timeOfDay;
            }
        }

        /// <summary>
        ///     Start time for this work period.
        /// </summary>
        [Browsable( false ) ]
        public TimeSpan StartOffset
        {
            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            get { return start; }

            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            set
            {
                // Duration is read before start changes so the end can be moved by the same span.
                TimeSpan duration = Duration;
                // Drops days and fractions of a second; for example 1.02:30:15.5 becomes 02:30:15.
                start = new TimeSpan( value.Hours, value.Minutes, value.Seconds );
                if ( keepDuration )
                {
                    // Example: a new period 08:00–09:00 whose start is set to 10:00 becomes
                    // 10:00–11:00. The notification below then clears keepDuration, so a second
                    // edit to 12:00 leaves the end at 11:00 and reports a StartTime error.
                    end = start + duration;
                }

                OnPropertyChanged( "StartTime", true );
                OnPropertyChanged( "Duration", true );
                OnPropertyChanged( "EndTime", true );
            }
        }

        /// <summary>
        ///     Duration of this work period.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ] [SpecialEditor( FactoryCode.Code4 )]
        public TimeSpan Duration
        {
            // Derived from the offsets rather than stored, so it follows every start or end
            // change.
            get { return end - start; }

            set
            {
                // The end is not normalized here; a result past one day is reported by the
                // "Duration" error in the indexer.
                end = start + value;
                OnPropertyChanged( "StartTime", true );
                OnPropertyChanged( "EndTime", true );
                OnPropertyChanged( "Duration", true );
            }
        }

        /// <summary>
        ///     Ending time for this work period.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ] [SpecialEditor( FactoryCode.Code2 )]
        public DateTime EndTime
        {
            [SuppressMessage( "ReSharper", "InconsistentNaming" )] get { return new DateTime( 0L ) + EndOffset; }

            set
            {
                TimeSpan timeOfDay = value.TimeOfDay;
                EndOffset = timeOfDay;
            }
        }

        /// <summary>
        ///     Ending time for this work period.
        /// </summary>
        [Browsable( false ) ]
        public TimeSpan EndOffset
        {
            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            get { return end; }

            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            set
            {
                // An exact one-day value is stored as is so that a period can end at midnight.
                if ( value == TimeSpan.FromDays( 1 ) )
                {
                    end = value;
                }
                else if ( value == TimeSpan.Zero )
                {
                    // Zero is taken as midnight at the end of the day, not the start, so
                    // 22:00–00:00 becomes 22:00–1.00:00.
                    end = TimeSpan.FromDays( 1 );
                }
                else
                {
                    // Other values lose their day part and fractions of a second; for example
                    // 1.02:00 becomes 02:00.
                    end = new TimeSpan( value.Hours, value.Minutes, value.Seconds );
                }

                OnPropertyChanged( "StartTime", true );
                OnPropertyChanged( "EndTime", true );
                OnPropertyChanged( "Duration", true );
            }
        }

        /// <summary>
        ///     The value expression of this work period.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string Value
        {
            get
            {
                // Once compiled, the expression's own text form is shown in place of the raw
                // input.
                if ( valueExpression != null )
                {
                    return valueExpression.ToString();
                }

                return valueText;
            }

            set
            {
                // Compared against the raw input before any default is substituted, so assigning
                // null or blank text over a non-default text still counts as a change.
                var changed = valueText != value;
                valueText = value;
                if ( string.IsNullOrWhiteSpace( valueText ) )
                {
                    valueText = DefaultValue.ToString( CultureInfo.InvariantCulture );
                }

                valueError = null;
                // Recompiled on every assignment, including the self-assignments used by the
                // reference handlers, so the expression follows renamed or changed references.
                valueExpression = ExpressionCompiler.Compile( valueText, definition, false, false, true, out valueError );
                if ( changed )
                {
                    OnPropertyChanged( "Value", true );
                }

                // The definition's error entry is refreshed even when the text did not change, so
                // a compile result that changed is still reflected.
                if ( string.IsNullOrWhiteSpace( valueError ) )
                {
                    definition.ClearPropertyError( this, "Value" );
                }
                else
                {
                    definition.SetPropertyError( this, "Value" );
                }
            }
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal double GetStaticValue()
        {
            // NaN means there is no compiled expression or the expression has no static value;
            // EvaluateValue treats NaN as a request for runtime evaluation.
            if ( valueExpression != null )
            {
                return valueExpression.StaticValue;
            }

            return double.NaN;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal double EvaluateValue( ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace )
        {
            if ( valueExpression != null )
            {
                try
                {
                    // The static value is used when present, so constant expressions skip the
                    // run-space evaluation.
                    var result = valueExpression.StaticValue;
                    if ( double.IsNaN( result ) )
                    {
                        // Unit conversions and the trace flag come from the object run space's run
                        // context; with no object run space, null conversions and no tracing are
                        // passed. A ThrowingReporter is passed, and the ReportFailedException
                        // caught below is what reaches this code.
                        result = ( double )valueExpression.GetExpressionValue( tokenRunSpace, objectRunSpace, null, UnitType.None, 0, objectRunSpace?.GetRunContext().UnitConversions(),
                            objectRunSpace?.GetRunContext() .IsTraceEnabled() ?? false, new ThrowingReporter() );
                    }

                    return result;
                }
                catch ( ReportFailedException ex )
                {
                    // Builds a message naming every run space that is present, then the raw value
                    // text and the parent's instance name, and rethrows it as the runtime
                    // exception type.
                    var text = "Unable to evaluate work period's value.\n\n";
                    if ( objectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsObject(), objectRunSpace.HierarchicalName ) + "\n";
                    }

                    if ( tokenRunSpace?.ParentObjectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsParentObject(), tokenRunSpace?.ParentObjectRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    if ( tokenRunSpace?.AssociatedObjectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsAssociatedObject(), tokenRunSpace?.AssociatedObjectRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    if ( tokenRunSpace?.ContextElementRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsContextObject(), tokenRunSpace?.ContextElementRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    text += string.Format( "\nValue: {0} on day pattern '{1}': {2}", valueText,
                        gridObject.GetGridObjectInstanceName(), ex.Message );
                    throw new DorvetecRuntimeException( text );
                }
            }

            // Reached only when no expression is compiled.
            throw new DorvetecRuntimeException( "Missing Value evaluator." );
        }

        /// <summary>
        ///     The cost multiplier expression of this work period.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string CostMultiplier
        {
            get
            {
                if ( costMultiplierExpression != null )
                {
                    return costMultiplierExpression.ToString();
                }

                return costMultiplierText;
            }

            set
            {
                // Same flow as Value: the change test uses the raw input, blank text falls back to
                // the default, the text is recompiled, and the error entry is refreshed.
                var changed = costMultiplierText != value;
                costMultiplierText = value;
                if ( string.IsNullOrWhiteSpace( costMultiplierText ) )
                {
                    costMultiplierText = DefaultCostMultiplier.ToString( CultureInfo.InvariantCulture );
                }

                costMultiplierError = null;
                costMultiplierExpression = ExpressionCompiler.Compile( costMultiplierText, definition, false, false, true, out costMultiplierError );
                if ( changed )
                {
                    OnPropertyChanged( "CostMultiplier", true );
                }

                if ( string.IsNullOrWhiteSpace( costMultiplierError ) )
                {
                    definition.ClearPropertyError( this, "CostMultiplier" );
                }
                else
                {
                    definition.SetPropertyError( this, "CostMultiplier" );
                }
            }
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal double GetStaticCostMultiplier()
        {
            // NaN marks a missing or non-static cost multiplier, as in GetStaticValue.
            if ( costMultiplierExpression != null )
            {
                return costMultiplierExpression.StaticValue;
            }

            return double.NaN;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal double EvaluateCostMultiplier( ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace )
        {
            if ( costMultiplierExpression != null )
            {
                try
                {
                    // Same two-step evaluation as EvaluateValue, with the cost multiplier text in
                    // the error message.
                    var result = costMultiplierExpression.StaticValue;
                    if ( double.IsNaN( result ) )
                    {
                        result = ( double )costMultiplierExpression.GetExpressionValue( tokenRunSpace, objectRunSpace, null, UnitType.None, 0, objectRunSpace?.GetRunContext().UnitConversions(),
                            objectRunSpace?.GetRunContext() .IsTraceEnabled() ?? false, new ThrowingReporter() );
                    }

                    return result;
                }
                catch ( ReportFailedException ex )
                {
                    var text = "Unable to evaluate work period's Cost Multiplier.\n\n";
                    if ( objectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsObject(), objectRunSpace.HierarchicalName ) + "\n";
                    }

                    if ( tokenRunSpace?.ParentObjectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsParentObject(), tokenRunSpace?.ParentObjectRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    if ( tokenRunSpace?.AssociatedObjectRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsAssociatedObject(), tokenRunSpace?.AssociatedObjectRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    if ( tokenRunSpace?.ContextElementRunSpace != null )
                    {
                        text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsContextObject(), tokenRunSpace?.ContextElementRunSpace?.HierarchicalName ) +
                                "\n";
                    }

                    text += string.Format( "\nCost multiplier: {0} on day pattern '{1}': {2}", costMultiplierText,
                        gridObject.GetGridObjectInstanceName(), ex.Message );
                    throw new DorvetecRuntimeException( text );
                }
            }

            throw new DorvetecRuntimeException( "Missing CostMultiplier evaluator." );
        }

        /// <summary>
        ///     The description.
        /// </summary>
        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string Description
        {
            get { return description; }

            set
            {
                description = value;
                // Passes false, so no property error entry is touched for the description.
                OnPropertyChanged( "Description", false );
            }
        }

        /// <summary>
        ///     Validates whether this instance is valid.
        /// </summary>
        [Browsable( false ) ]
        internal bool HasValidEvaluators
        {
            get
            {
                // Counts as valid only when both expressions have a static value; an expression
                // that needs runtime evaluation also yields false.
                if ( double.IsNaN( GetStaticValue() ) || double.IsNaN( GetStaticCostMultiplier() ) )
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #endregion

        #region Internal Methods

        /// <summary>
        /// Offsets and description are copied straight into the fields without notifications. Value
        /// and CostMultiplier go through the setters, so the target recompiles them against its own
        /// definition and registers its own errors.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void CopyTo( WorkPeriod target )
        {
            target.start = start;
            target.end = end;
            target.description = description;
            target.Value = Value;
            target.CostMultiplier = CostMultiplier;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Every change raises the event, marks the definition modified and ends keepDuration. With
        /// validate, the indexer's message for the property is pushed to the definition as a set or
        /// cleared error.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        private void OnPropertyChanged( string propertyName, bool validate = false )
        {
            if ( propertyChanged != null )
            {
                propertyChanged.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
            }

            definition.ApplyChanges( ObjectDefinition.ChangeFlags.Modified );
            keepDuration = false;
            if ( validate )
            {
                if ( string.IsNullOrWhiteSpace( this[ propertyName ]) )
                {
                    definition.ClearPropertyError( this, propertyName );
                }
                else
                {
                    definition.SetPropertyError( this, propertyName );
                }
            }
        }

        /// <summary>
        /// Uses a compare-and-swap loop rather than a lock: each pass combines or removes against a
        /// snapshot and retries if another thread replaced the delegate in between.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            add
            {
                var current = propertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = current;
                    var combined = ( PropertyChangedEventHandler )Delegate.Combine( expected, value );
// ReSharper disable once ArrangeRedundantParentheses
                    current = Interlocked.CompareExchange( ref propertyChanged, combined, expected );
                } while ( current != expected );
            }

            [SuppressMessage( "ReSharper", "InconsistentNaming" )]
            remove
            {
                var current = propertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = current;
                    var reduced = ( PropertyChangedEventHandler )Delegate.Remove( expected, value );
// ReSharper disable once ArrangeRedundantParentheses
                    current = Interlocked.CompareExchange( ref propertyChanged, reduced, expected );
                } while ( current != expected );
            }
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        string IGridObject.GetGridObjectClassName()
        {
            if ( gridObject != null )
            {
                return gridObject.GetGridObjectClassName();
            }

            // Falls back to a fixed label when no parent is present.
            return "[WorkPeriod]";
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        string IGridObject.GetGridObjectDescription()
        {
            return null;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        string IGridObject.GetGridObjectInstanceName()
        {
            if ( gridObject != null )
            {
                return gridObject.GetGridObjectInstanceName();
            }

            return null;
        }

        /// <summary>
        /// Adds five grid rows, each bound to getter and error delegates, so the grid re-reads the
        /// current text and the indexer message instead of the snapshot passed here.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        TreeItemList IGridObject.GetGridPropertyItemList( TreeItemList items, global::Bindings.ObjectDefinition owner )
        {
            items.Add( new TreeItem( "StartTime", string.Empty, StartOffset.ToString(), null, PropertyGridFeel.none, "StartTime", null,
                new DelegatedProperty<string>( GetStartText, null, null, null, GetStartError, null, null, null, null ) ) );
            items.Add( new TreeItem( "EndTime", string.Empty, EndOffset, null, PropertyGridFeel.none, "EndTime", null,
                new DelegatedProperty<string>( GetEndText, null, null, null, GetEndError, null, null, null, null ) ) );
            items.Add( new TreeItem( "Duration", string.Empty, Duration, null, PropertyGridFeel.none, "Duration", null,
                new DelegatedProperty<string>( GetDurationText, null, null, null, GetDurationError, null, null, null, null ) ) );
            items.Add( new TreeItem( "Value", string.Empty, Value, null, PropertyGridFeel.none, "Value", null,
                new DelegatedProperty<string>( GetValueText, null, null, null, GetValueError, null, null, null, null ) ) );
            items.Add( new TreeItem( "CostMultiplier", string.Empty, CostMultiplier, null, PropertyGridFeel.none,
                "CostMultiplier", null,
                new DelegatedProperty<string>( GetCostMultiplierText, null, null, null, GetCostMultiplierError, null, null, null, null ) ) );
            return items;
        }

        /// <summary>
        /// Ownership is by identity with the definition given at construction.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        public bool IsOwnedBy( global::Bindings.ObjectDefinition owner )
        {
            return ReferenceEquals( owner, definition );
        }

        #endregion

        #region Interface Implementations

        #region Reference Handlers

        /// <summary>
        /// For Scope0 and Scope2, self-assignment recompiles from the expression's current text.
        /// For Scope1, only the stored text is refreshed from the expression and a non-validating
        /// change is raised, without recompiling.
        /// </summary>
        private void OnValueReferenceChanged( ChangeScope scope )
        {
            if ( scope == ChangeScope.Scope0 || scope == ChangeScope.Scope2 )
            {
                Value = Value;
            }
            else if ( scope == ChangeScope.Scope1 )
            {
                valueText = Value;
                OnPropertyChanged( "Value" );
            }
        }

        /// <summary>
        /// Any refresh reason recompiles the value from its current text form.
        /// </summary>
        private void OnValueRefresh( RefreshReason reason )
        {
            Value = Value;
        }

        /// <summary>
        /// Mirrors OnValueReferenceChanged for the cost multiplier.
        /// </summary>
        private void OnCostMultiplierReferenceChanged( ChangeScope scope )
        {
            if ( scope == ChangeScope.Scope0 || scope == ChangeScope.Scope2 )
            {
                CostMultiplier = CostMultiplier;
            }
            else if ( scope == ChangeScope.Scope1 )
            {
                costMultiplierText = CostMultiplier;
                OnPropertyChanged( "CostMultiplier" );
            }
        }

        private void OnCostMultiplierRefresh( RefreshReason reason )
        {
            CostMultiplier = CostMultiplier;
        }

        #endregion Reference Handlers

        #region IDataErrorInfo

        /// <summary>
        ///     Provides an error message indicating what is wrong with this object.
        /// </summary>
        [Browsable( false ) ]
        public string Error
        {
            // Reading it recomputes overlaps across the whole owning collection as a side effect;
            // object-level errors are never reported, only per-property ones.
            get
            {
                collection.RecalculateOverlaps();
                return null;
            }
        }

        public string this[ string propertyName ]
        {
            get
            {
                // Names are matched without regard to case; any other name yields null.
                if ( StringExtensions.IsSameIgnoreCase( propertyName, "StartTime" ) )
                {
                    // Equal offsets pass; only a start strictly after the end is an error.
                    if ( StartOffset > EndOffset )
                    {
                        return "Starting time must be earlier than ending time.";
                    }

                    if ( overlaps )
                    {
                        return "This WorkPeriod overlaps with another.";
                    }
                }
                else if ( StringExtensions.IsSameIgnoreCase( propertyName, "EndTime" ) )
                {
                    if ( StartOffset > EndOffset )
                    {
                        return "Ending time must be later than starting time.";
                    }

                    if ( overlaps )
                    {
                        return "This WorkPeriod overlaps with another.";
                    }
                }
                else if ( StringExtensions.IsSameIgnoreCase( propertyName, "Duration" ) )
                {
                    // Start plus Duration equals the end offset, so this is an error only when the
                    // end lies past one day; an end of exactly 1.00:00 is accepted.
                    if ( StartOffset + Duration > new TimeSpan( 1, 0, 0, 0 ) )
                    {
                        return "Duration must not result in a Work Period that spans multiple days.";
                    }
                }
                else if ( StringExtensions.IsSameIgnoreCase( propertyName, "Value" ) )
                {
                    return valueError;
                }
                else if ( StringExtensions.IsSameIgnoreCase( propertyName, "CostMultiplier" ) )
                {
                    return costMultiplierError;
                }

                return null;
            }
        }

        #endregion IDataErrorInfo

        #region IEquatable<WorkPeriod>

        /// <summary>
        ///     Indicates whether another <see cref="WorkPeriod" />
        ///     is equal to this one.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        public bool Equals( WorkPeriod other )
        {
            // Compares offsets and raw expression texts only; the description and compiled
            // expressions are ignored.
            return start == other.start && end == other.end && valueText == other.valueText && costMultiplierText == other.costMultiplierText;
        }

        #endregion IEquatable<WorkPeriod>

        #region Private Methods

        /// <summary>
        /// Periods that only touch do not overlap. Example: this 08:00–12:00 against 12:00–14:00
        /// returns false at the second test, while 10:00–11:00 passes both tests and returns true.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal bool Overlaps( WorkPeriod other )
        {
            if ( other.start <= start && other.end <= start )
            {
                return false;
            }

            if ( other.start >= end && other.end >= end )
            {
                return false;
            }

            return true;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal bool GetHasOverlap()
        {
            return overlaps;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void SetOverlap( bool hasOverlap )
        {
            // Notifications are raised only when the flag flips, so repeated recalculation of an
            // unchanged collection raises no events; they re-validate all three time properties.
            var changed = overlaps != hasOverlap;
            overlaps = hasOverlap;
            if ( changed )
            {
                OnPropertyChanged( "StartTime", true );
                OnPropertyChanged( "EndTime", true );
                OnPropertyChanged( "Duration", true );
            }
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( "Period" );
            // Start and End are always written; the remaining attributes are omitted when empty.
            XmlFormatter.WriteTimeSpanAttribute( writer, "Start", StartOffset );
            XmlFormatter.WriteTimeSpanAttribute( writer, "End", EndOffset );
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "Value", Value );
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "CostMultiplier", CostMultiplier );
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "Description", Description );
            writer.WriteEndElement();
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void ReadXml( XmlReader reader, XmlReadContext context )
        {
            // For files with a version below 41, Value is preset to "0.0", so a period without a
            // Value attribute loads as 0.0 rather than the default.
            if ( context.GetFileVersion() < 41 )
            {
                Value = "0.0";
            }

            XmlFormatter.ReadSimpleElement( reader, reader.Name, delegate( XmlReader attributes )
            {
                XmlFormatter.ReadBoolAttribute( reader, "Start", delegate( TimeSpan time )
                {
                    // A start is taken only when its day part is not negative; otherwise the
                    // constructor's default start remains.
                    if ( time.Days >= 0 )
                    {
                        start = time;
                    }
                } );
                // Start and End are stored directly, without the setters' normalization and
                // without notifications; Value, CostMultiplier and Description go through their
                // setters.
                XmlFormatter.ReadBoolAttribute( reader, "End", delegate( TimeSpan time ) { end = time; } );
                XmlFormatter.ReadBoolAttribute( reader, "Value", delegate( string text ) { Value = text; } );
                XmlFormatter.ReadBoolAttribute( reader, "CostMultiplier", delegate( string text ) { CostMultiplier = text; } );
                XmlFormatter.ReadBoolAttribute( reader, "Description", delegate( string text ) { Description = text; } );
            }, null );
        }

        /// <summary>
        /// Accepts either element name; any other element yields null so the caller can skip it.
        /// The period is built in loading mode, so offsets read later are not adjusted to keep a
        /// duration.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal static WorkPeriod ReadPeriod( XmlReader reader, XmlReadContext context, ObjectDefinition owner, IGridObject parent )
        {
            if ( reader.Name == "Period" || reader.Name == "CycleItem" )
            {
                WorkPeriod period = new WorkPeriod( owner, parent, true );
                period.ReadXml( reader, context );
                return period;
            }

            return null;
        }

        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal IEnumerable<WorkPeriod> SplitByDay()
        {
            List<WorkPeriod> periods = new List<WorkPeriod>();
            // Counts midnights crossed using the day-of-month of the offsets placed on the minimum
            // DateTime; an end falling exactly on midnight does not count as another day.
            var remainingDays = EndTime.Day - StartTime.Day;
            if ( EndTime.TimeOfDay == TimeSpan.Zero )
            {
                remainingDays--;
            }

            // Example: 22:00–1.06:00 gives one pass. It emits 22:00–1.00:00 and moves this
            // period's start to 1.00:00, so this instance keeps the tail 1.00:00–1.06:00. For
            // 22:00–1.00:00 the count drops to zero and nothing splits.
            for ( ; remainingDays > 0; remainingDays-- )
            {
                WorkPeriod period = new WorkPeriod( definition, gridObject, true );
                period.Value = Value;
                period.CostMultiplier = CostMultiplier;
                period.description = description;
                period.start = start;
                // Computed from the current start before start is advanced, so each piece ends at
                // the midnight after its own start.
                var nextDay = TimeSpan.FromDays( start.Days + 1 );
                period.end = nextDay;
                start = nextDay;
                periods.Add( period );
            }

            return periods;
        }

        /// <summary>
        /// Moves the start back into the first day and keeps the end's day distance from it;
        /// fractions of a second are dropped. Example: 1.00:00–1.06:00 becomes 00:00–06:00, and
        /// 1.22:00–2.01:00 becomes 22:00–1.01:00.
        /// </summary>
        [SuppressMessage( "ReSharper", "InconsistentNaming" )]
        internal void NormalizeDays()
        {
            var days = end.Days - start.Days;
            start = new TimeSpan( start.Hours, start.Minutes, start.Seconds );
            end = new TimeSpan( days, end.Hours, end.Minutes, end.Seconds );
        }

        /// <summary>
        /// The getters and error getters below are the delegates bound to the grid rows; the error
        /// ones read the indexer on every request.
        /// </summary>
        private string GetStartText()
        {
            return StartOffset.ToString();
        }

        private string GetStartError()
        {
            return this["StartTime"];
        }

        private string GetEndText()
        {
            return EndOffset.ToString();
        }

        private string GetEndError()
        {
            return this["EndTime"];
        }

        private string GetDurationText()
        {
            return Duration.ToString();
        }

        private string GetDurationError()
        {
            return this["Duration"];
        }

        private string GetValueText()
        {
            return Value;
        }

        private string GetValueError()
        {
            return this["Value"];
        }

        private string GetCostMultiplierText()
        {
            return CostMultiplier;
        }

        private string GetCostMultiplierError()
        {
            return this["CostMultiplier"];
        }

        #endregion

        #region Explicit IWorkPeriod Interface Implementations

        TimeSpan IWorkPeriod.Start
        {
            get
            {
                return StartOffset;
            }

            set
            {
                // Rejects one day or more before the value reaches StartOffset, which would
                // otherwise drop the day part.
                if ( value >= TimeSpan.FromDays( 1 ) )
                {
                    throw new ArgumentException( "Start must be less than 1 day", "Start" );
                }

                StartOffset = value;
            }
        }

        TimeSpan IWorkPeriod.End
        {
            get
            {
                return EndOffset;
            }

            set
            {
                // Only (0, 1 day] is accepted. An exact one day is stored unchanged by EndOffset,
                // and zero is refused here even though EndOffset would map it to one day.
                if ( value == TimeSpan.Zero || value > TimeSpan.FromDays( 1 ) )
                {
                    throw new ArgumentException( "End must be greater than zero, but no greater than 1 day", "End" );
                }

                EndOffset = value;
            }
        }

        double IWorkPeriod.Value
        {
            get
            {
                // Returns NaN when the expression is missing or has no static value.
                return GetStaticValue();
            }

            set
            {
                // Formatted with the invariant culture so the text compiles the same way in every
                // locale; for example 2.5 becomes "2.5".
                Value = value.ToString( CultureInfo.InvariantCulture );
            }
        }

        #endregion Explicit IWorkPeriod Interface Implementations

        #endregion Interface Implementations
    }
}
