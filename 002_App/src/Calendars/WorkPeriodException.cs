using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Expressions2;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Storage;
using Xml;

namespace Calendars
{
    /// <summary>
    ///     Work Period Exception: a period of dates and times during which a value (for example a
    ///     resource's capacity) and a cost multiplier replace what the work schedule gives.
    /// </summary>
    internal class WorkPeriodException : IWorkPeriodException, IIntervalValue, INotifyPropertyChanged, IGridObject, IOwnedByBag, IDataErrorInfo
    {
        /// <summary>
        /// Written by WriteXml and matched by ReadXml; a reader on any other element gets null.
        /// </summary>
        private const string ElementName = "Exception";
        private const double DefaultValue = 0.0d;
        /// <summary>
        /// Blank CostMultiplier text is replaced by this, written invariantly as "1".
        /// </summary>
        private const double DefaultCostMultiplier = 1.0d;

        private DateTime start;
        private DateTime end;
        /// <summary>
        /// Raw text as entered, kept so that text which fails to compile can still be shown and
        /// copied.
        /// </summary>
        private string valueText;
        private IExpressionNode valueExpression;
        /// <summary>
        /// Compile error from the last Value set. Null or empty means it compiled, which IsValid
        /// and the indexer rely on.
        /// </summary>
        private string valueError;
        private string costMultiplierText;
        private IExpressionNode costMultiplierExpression;
        private string costMultiplierError;
        private string description;

        private readonly ObjectDefinition definition;
        private readonly IGridObject gridObject;

        /// <summary>
        ///     When false the exception only serves a run, so compile errors are not posted to the
        ///     definition's grid.
        /// </summary>
        private readonly bool reportErrors;

        /// <summary>
        /// The fields are assigned first because the Value and CostMultiplier setters below compile
        /// against definition and read reportErrors.
        /// </summary>
        internal WorkPeriodException( ObjectDefinition owner, IGridObject parent, bool loading, bool reportErrors )
        {
            definition = owner;
            gridObject = parent;
            this.reportErrors = reportErrors;
            // A new exception covers the next hour from today's midnight; a loaded one gets its
            // times from the file.
            start = DateTime.SpecifyKind( DateTime.Today, DateTimeKind.Unspecified );
            // While loading, End equals Start until the file sets both. A zero-length period still
            // passes IsValid.
            end = loading ? start : start.AddHours( 1 );
            description = string.Empty;
            // Going through the setters compiles the defaults and posts or clears their errors at
            // once.
            Value = DefaultValue.ToString( CultureInfo.InvariantCulture );
            CostMultiplier = DefaultCostMultiplier.ToString( CultureInfo.InvariantCulture );
        }

        [System.Reflection.Obfuscation( Exclude = true ) ]
        public DateTime Start
        {
            get { return start; }
            set
            {
                start = value;
                OnPropertyChanged( "Start" );
            }
        }

        [System.Reflection.Obfuscation( Exclude = true ) ]
        public DateTime End
        {
            get { return end; }
            set
            {
                end = value;
                OnPropertyChanged( "End" );
            }
        }

        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string Value
        {
            // Shows the compiled expression's text when compiling gave one, otherwise the raw
            // text, so a failed entry stays visible.
            get { return valueExpression != null ? valueExpression.ToString() : valueText; }
            set
            {
                // Blank or whitespace text becomes "0", so the stored text is never empty.
                valueText = string.IsNullOrWhiteSpace( value ) ? DefaultValue.ToString( CultureInfo.InvariantCulture ) : value;
                // Compile before reporting and notifying, so the grid and listeners see the error
                // that matches the new text.
                valueExpression = ExpressionCompiler.Compile( valueText, definition, false, false, true, out valueError );
                ReportError( "Value", valueError );
                OnPropertyChanged( "Value" );
            }
        }

        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string CostMultiplier
        {
            get { return costMultiplierExpression != null ? costMultiplierExpression.ToString() : costMultiplierText; }
            set
            {
                // Blank or whitespace text becomes "1".
                costMultiplierText = string.IsNullOrWhiteSpace( value ) ? DefaultCostMultiplier.ToString( CultureInfo.InvariantCulture ) : value;
                costMultiplierExpression = ExpressionCompiler.Compile( costMultiplierText, definition, false, false, true, out costMultiplierError );
                ReportError( "CostMultiplier", costMultiplierError );
                OnPropertyChanged( "CostMultiplier" );
            }
        }

        [System.Reflection.Obfuscation( Exclude = true ) ]
        public string Description
        {
            get { return description; }
            set
            {
                // Null becomes empty, so Description is never null.
                description = value ?? string.Empty;
                OnPropertyChanged( "Description" );
            }
        }

        /// <summary>
        ///     Valid when the period does not end before it starts and both expressions compile.
        /// </summary>
        [Browsable( false ) ]
        public bool IsValid => start <= end && string.IsNullOrEmpty( valueError ) && string.IsNullOrEmpty( costMultiplierError );

        private void ReportError( string propertyName, string error )
        {
            // Run-only exceptions and exceptions without a definition post nothing to the grid.
            if ( !reportErrors || definition == null )
            {
                return;
            }

            // A blank error clears a mark left by an earlier failed compile.
            if ( string.IsNullOrWhiteSpace( error ) )
            {
                definition.ClearPropertyError( this, propertyName );
            }
            else
            {
                definition.SetPropertyError( this, propertyName );
            }
        }

        #region IIntervalValue

        /// <summary>
        /// Called during a run. A missing compiled expression throws rather than defaulting to 0.
        /// </summary>
        public double GetValue( ExecutionContext tokenRunSpace, ObjectRunSpace associatedObjectRunSpace )
        {
            return Evaluate( valueExpression, "Value", tokenRunSpace, associatedObjectRunSpace );
        }

        public double GetCostMultiplier( ExecutionContext tokenRunSpace, ObjectRunSpace associatedObjectRunSpace )
        {
            return Evaluate( costMultiplierExpression, "CostMultiplier", tokenRunSpace, associatedObjectRunSpace );
        }

        /// <summary>
        ///     A constant expression needs no run spaces; otherwise it is evaluated against them,
        ///     and a failure is raised with the object and the exception's period.
        /// </summary>
        private double Evaluate( IExpressionNode expression, string propertyName, ExecutionContext tokenRunSpace, ObjectRunSpace objectRunSpace )
        {
            if ( expression == null )
            {
                throw new DorvetecRuntimeException( "Missing " + propertyName + " evaluator." );
            }

            try
            {
                // StaticValue is NaN when the expression is not constant; only then are the run
                // spaces used.
                var result = expression.StaticValue;
                if ( double.IsNaN( result ) )
                {
                    // With no object run space, unit conversions are passed as null and tracing is
                    // off.
                    result = ( double )expression.GetExpressionValue( tokenRunSpace, objectRunSpace, null, UnitType.None, 0, objectRunSpace?.GetRunContext().UnitConversions(),
                        objectRunSpace?.GetRunContext().IsTraceEnabled() ?? false, new ThrowingReporter() );
                }

                return result;
            }
            catch ( ReportFailedException ex )
            {
                // The message gives the object's hierarchical name when known, then the property,
                // its expression, the period and the cause.
                var text = "Unable to evaluate work period exception's " + propertyName + ".\n\n";
                if ( objectRunSpace != null )
                {
                    text += string.Format( ResourceStrings.RuntimeErrorFullMessageDetailsObject(), objectRunSpace.HierarchicalName ) + "\n";
                }

                text += string.Format( "\n{0}: {1} from {2} to {3}: {4}", propertyName, expression, start, end, ex.Message );
                throw new DorvetecRuntimeException( text );
            }
        }

        #endregion

        internal void CopyTo( WorkPeriodException target )
        {
            // Times and Description go straight to the fields, raising no change events on the
            // target.
            target.start = start;
            target.end = end;
            target.description = description;
            // These pass through the setters, so the target compiles the raw text against its own
            // definition and reports its own errors.
            target.Value = valueText;
            target.CostMultiplier = costMultiplierText;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        #endregion

        #region IGridObject

        string IGridObject.GetGridObjectClassName()
        {
            // Without a parent the grid shows a fixed class name and a null instance name.
            return gridObject != null ? gridObject.GetGridObjectClassName() : "[WorkPeriodException]";
        }

        string IGridObject.GetGridObjectDescription()
        {
            return null;
        }

        string IGridObject.GetGridObjectInstanceName()
        {
            return gridObject?.GetGridObjectInstanceName();
        }

        TreeItemList IGridObject.GetGridPropertyItemList( TreeItemList items, Bindings.ObjectDefinition owner )
        {
            // Start and End read their errors through the indexer, so both show the same ordering
            // message.
            items.Add( new TreeItem( "Start", string.Empty, Start, null, PropertyGridFeel.none, "Start", null,
                new DelegatedProperty<DateTime>( () => Start, value => Start = value, null, null, () => this[ "Start" ] ) ) );
            items.Add( new TreeItem( "End", string.Empty, End, null, PropertyGridFeel.none, "End", null,
                new DelegatedProperty<DateTime>( () => End, value => End = value, null, null, () => this[ "End" ] ) ) );
            // Value and CostMultiplier show the compile error from their last set.
            items.Add( new TreeItem( "Value", string.Empty, Value, null, PropertyGridFeel.none, "Value", null,
                new DelegatedProperty<string>( () => Value, value => Value = value, null, null, () => valueError ) ) );
            items.Add( new TreeItem( "CostMultiplier", string.Empty, CostMultiplier, null, PropertyGridFeel.none, "CostMultiplier", null,
                new DelegatedProperty<string>( () => CostMultiplier, value => CostMultiplier = value, null, null, () => costMultiplierError ) ) );
            items.Add( new TreeItem( "Description", string.Empty, Description, string.Empty, PropertyGridFeel.none, "Description", null,
                new DelegatedProperty<string>( () => Description, value => Description = value ) ) );
            return items;
        }

        public bool IsOwnedBy( Bindings.ObjectDefinition owner )
        {
            // Ownership is by reference, not by name or equality.
            return ReferenceEquals( owner, definition );
        }

        /// <summary>
        ///     The compiled Value and CostMultiplier expressions that follow changes of the
        ///     definition they refer to (the model tells them when its members change).
        /// </summary>
        internal System.Collections.Generic.IEnumerable<IParentChangeListener> GetParentChangeListeners()
        {
            if ( valueExpression is IParentChangeListener valueListener )
            {
                yield return valueListener;
            }
            if ( costMultiplierExpression is IParentChangeListener costListener )
            {
                yield return costListener;
            }
        }

        #endregion

        #region IDataErrorInfo

        [Browsable( false ) ]
        public string Error => null;

        public string this[ string propertyName ]
        {
            get
            {
                // Start equal to End passes; only a start after the end is an error, shown on both
                // properties.
                if ( propertyName == "Start" || propertyName == "End" )
                {
                    return start > end ? "Starting time must be earlier than ending time." : null;
                }

                if ( propertyName == "Value" )
                {
                    return valueError;
                }

                if ( propertyName == "CostMultiplier" )
                {
                    return costMultiplierError;
                }

                // Description and any other name never carry an error.
                return null;
            }
        }

        #endregion

        #region Xml

        internal void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( ElementName );
            XmlFormatter.WriteDateTimeAttribute( writer, "Start", start );
            XmlFormatter.WriteDateTimeAttribute( writer, "End", end );
            // Written from the getters, so an expression that compiled is saved as the compiled
            // expression's text.
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "Value", Value );
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "CostMultiplier", CostMultiplier );
            XmlFormatter.WriteAttributeIfNotEmpty( writer, "Description", Description );
            writer.WriteEndElement();
        }

        /// <summary>
        ///     Returns null, reading nothing, unless the reader is on an exception element.
        /// </summary>
        internal static WorkPeriodException ReadXml( XmlReader reader, XmlReadContext context, ObjectDefinition owner, IGridObject parent )
        {
            // The reader is not advanced on a mismatch, so the caller can try another element.
            if ( reader.Name != ElementName )
            {
                return null;
            }

            // Built as loading with errors reported. End starts equal to Start, and Value and
            // CostMultiplier keep 0 and 1 if their attributes are absent.
            var exception = new WorkPeriodException( owner, parent, true, true );
            XmlFormatter.ReadSimpleElement( reader, ElementName, delegate( XmlReader attributes )
            {
                // Times and Description go straight to the fields, so reading raises no change
                // events. Value and CostMultiplier use the setters so they compile.
                XmlFormatter.ReadBoolAttribute( attributes, "Start", delegate( DateTime time ) { exception.start = time; } );
                XmlFormatter.ReadBoolAttribute( attributes, "End", delegate( DateTime time ) { exception.end = time; } );
                XmlFormatter.ReadBoolAttribute( attributes, "Value", delegate( string text ) { exception.Value = text; } );
                XmlFormatter.ReadBoolAttribute( attributes, "CostMultiplier", delegate( string text ) { exception.CostMultiplier = text; } );
                XmlFormatter.ReadBoolAttribute( attributes, "Description", delegate( string text ) { exception.description = text; } );
            }, null );
            return exception;
        }

        #endregion
    }
}
