using System;
using System.ComponentModel;
using System.Drawing;
using Calendars;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Storage;
using Support;
using ExecutionContext = Calendars.ExecutionContext;

namespace Properties2;

/// <summary>
/// The base class for log expressions which hold statistics.
/// </summary>
internal abstract partial class LogExpressionBase : ILogExpression, IGridObject, IParentChangeListener, IOwnedByBag, INotifyPropertyChanged
{
    /// <summary>Nested enumeration for Gantt expression display type</summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ExpressionGanttDisplayType
    {
        /// <summary>Log expression will not be visible in Gantt charts</summary>
        None,

        /// <summary>Log expression will be displayed as a lane in Resource Gantt charts</summary>
        ResourceGantt,

        /// <summary>Log expression will be displayed as a lane in Entity Gantt charts</summary>
        EntityGantt
    }

    /// <summary>
    /// One shared generator feeds every preview value, so preview values are not reproducible
    /// between sessions.
    /// </summary>
    private static readonly Random s_randomGenerator = new Random();

    private Storage.ObjectDefinition _parentLibraryDef;

    private string _name;

    private string _description;

    private IExpressionNode _expression;

    private string _expressionText;

    private string _networkReferencedObjectName;

    private UnitType _unitType;

    private int _unitIndex;

    private ExpressionDataFormat _dataFormat;

    private LogExpressionEvaluationType _evaluationType;

    private ExpressionGanttDisplayType _ganttDisplayType;

    private LogExpressionGanttColorType _ganttColorType;

    private LogExpressionItemTextType _ganttTextType;

    private bool _showInTooltips;

    private bool _showInDropdowns;

    private string _traitFilter;

    #region Constructors

    /// <summary>Base constructor for all log expressions which hold statistics</summary>
    /// <param name="owner">The library definition which owns this object</param>
    public LogExpressionBase(Storage.ObjectDefinition owner)
    {
        _parentLibraryDef = owner;
        // With no owner the name stays null; nothing here supplies a default.
        if (_parentLibraryDef != null)
        {
            // The count is taken before this instance joins the library, so one is added; with
            // three expressions present the first name tried is "Expression4".
            var num = GetLogExpressionCount(_parentLibraryDef) + 1 /* adding one here because the expression being constructed is going to live in the library def but hasn't yet been added to the library def collection */;
            // Names are tried upward until one is free, because earlier deletions can leave a
            // higher-numbered name still in use.
            do
            {
                _name = "Expression" + num.ToString();
                ++num;
            }
            while (HasNamedExpression(_parentLibraryDef, _name));
        }
    }

    #endregion Constructors

    #region Common internal properties

    /// <summary>Gets the library containing this expression</summary>
    /// <returns>The associated library definition object</returns>
    public Storage.ObjectDefinition GetDefinition() => _parentLibraryDef;

    /// <summary>Gets the name of this log expression</summary>
    /// <returns>The expression "Name" property value</returns>
    public string GetExpressionName() => _name;

    /// <summary>Sets the name of this log expression</summary>
    /// <param name="value">The name to be applied to the expression "Name" property</param>
    public void SetExpressionName(string value)
    {
        // The new name is stored without checking for duplicates; ValidateName runs only when the
        // caller asks for it, as the grid and the API DisplayName setter do.
        _name = value;
        // The display name is raised even though only the name changed, because GetDisplayName
        // builds its text from the name.
        PropertyValueChanged(ResourceStrings.DisplayNameProp);
    }

    /// <summary>Gets the description of this log expression</summary>
    public string Description
    {
        get => _description;

        set => _description = value;
    }

    /// <summary>Formats this log expression for display purposes.</summary>
    /// <param name="u">Global unit options which will apply to the returned string</param>
    /// <returns>The formatted name (e.g. "Name (units)")</returns>
    public string GetDisplayName(IStatisticsSettings u) =>
        HasRelevantUnits() && _unitType != UnitType.None
            ? $"{GetExpressionName()} ({ComponentExtensions.UnitConversions.UnitName(_unitType, (u?.GetUnitsFor(_unitType) ?? 0))})"
            : GetExpressionName();

    internal void NotifyNameChanged()
    {
        // Only expressions with a unit type show units in their display name, so only those need
        // the extra notification.
        if (_unitType != UnitType.None)
        {
            PropertyValueChanged(ResourceStrings.DisplayNameProp);
        }
    }

    /// <summary>
    /// Gets the expression text of this log expression.  If it has been compiled, then
    /// it will return the compiled version.
    /// </summary>
    public string Expression
    {
        // Once compiled, the compiled form's text wins over what the user typed; if compilation
        // failed, the raw text is still returned so nothing is lost.
        get => _expression?.ToString() ?? _expressionText;

        set
        {
            // The old text is kept so a change notification is raised only when the text really
            // differs, which matters because Refresh and RecompileExpression assign the property
            // to itself.
            var expressionText = _expressionText;
            _expressionText = value;
            // Cleared first so a stale message from an earlier compile cannot remain if Compile
            // leaves the out value unset.
            _networkReferencedObjectName = null;
            // Compile reports its message through the out argument; GetExpressionError later
            // returns that field.
            _expression = ExpressionCompiler.Compile(_expressionText, _parentLibraryDef, true, true, true, out _networkReferencedObjectName);
            // A null result means compilation failed; the library definition is told about this
            // expression and property either way.
            if (_expression == null)
            {
                _parentLibraryDef.SetPropertyError(this, ResourceStrings.LogExpressionPropertyDisplayNameExpression());
            }
            else
            {
                _parentLibraryDef.ClearPropertyError(this, ResourceStrings.LogExpressionPropertyDisplayNameExpression());
            }

            // The comparison is ordinal, so a change in letter case alone still raises the
            // notification.
            if (expressionText != _expressionText)
            {
                PropertyValueChanged(ResourceStrings.LogExpressionPropertyDisplayNameExpression());
            }
        }
    }

    /// <summary>
    /// The stored compile message doubles as the grid's error text for the Expression property;
    /// null means no error.
    /// </summary>
    public string GetExpressionError() => _networkReferencedObjectName;

    /// <summary>Gets the units specified for this log expression.</summary>
    /// <returns>The UnitType</returns>
    public UnitType GetUnitType() => _unitType;

    /// <summary>Sets the units specified for this log expression.</summary>
    /// <param name="value">The UnitType to be applied</param>
    public void SetUnitType(UnitType value)
    {
        _unitType = value;
        // Unit indices only have meaning within one unit type, so the index is reset to the first
        // unit whenever the type changes.
        _unitIndex = 0;
        PropertyValueChanged(ResourceStrings.UnitTypeProp());
    }

    /// <summary>Gets the units index for this log expression.</summary>
    public int GetUnitsValue() => _unitIndex;

    /// <summary>Sets the units index for this log expression.</summary>
    /// <param name="value"></param>
    public void SetUnitsValue(int value) => _unitIndex = value;

    /// <summary>
    /// Gets the units (as a string) for this statistic.
    /// </summary>
    public string GetUnitsText() =>
        // Based on the unit type of the data collection, get the unit string that the
        // user has specified based on the current unit index
        ComponentExtensions.UnitConversions.UnitName(_unitType, GetUnitsValue());

    /// <summary>Sets the units index from a string representation of the units.</summary>
    /// <param name="value"></param>
    public void SetUnitsText(string value) => SetUnitsValue(ComponentExtensions.UnitConversions.FindUnitId(_unitType, value, false));

    /// <summary>
    /// Gets the units (as a string) for this statistic, based on the global units.
    /// This is useful for displaying log expressions programatically.
    /// </summary>
    /// <param name="globalUnits">The global units object</param>
    /// <returns>The formatted string for units, or null if unspecified</returns>
    public string FormatUnits(IStatisticsSettings globalUnits)
    {
        // Returning null lets callers omit the units text when no global settings are available.
        if (globalUnits == null)
        {
            return null;
        }

        return ComponentExtensions.UnitConversions.UnitName(GetUnitType(), globalUnits.GetUnitsFor(GetUnitType()));
    }

    /// <summary>Gets the data format for this log expression</summary>
    public ExpressionDataFormat DataFormat
    {
        get => _dataFormat;

        set
        {
            _dataFormat = value;
            PropertyValueChanged(ResourceStrings.LogExpressionPropertyDisplayNameDataFormat());
        }
    }

    /// <summary>Gets the .NET data type associated with this log expression</summary>
    public Type GetDataType()
    {
        switch (_dataFormat)
        {
            case ExpressionDataFormat.Double: return typeof(double);
            case ExpressionDataFormat.Integer: return typeof(int);
            case ExpressionDataFormat.Bool: return typeof(bool);
            // A Time value logged per update interval is held as an elapsed TimeSpan; other
            // evaluation types hold an absolute DateTime.
            case ExpressionDataFormat.Time: return (EvaluationType == LogExpressionEvaluationType.PerUpdateInterval ? typeof(TimeSpan) : typeof(DateTime));
            case ExpressionDataFormat.TimeSpan: return typeof(TimeSpan);
            case ExpressionDataFormat.String: return typeof(string);
            case ExpressionDataFormat.Color: return typeof(Color);
            // Any data format not listed has no .NET type, and callers get null.
            default: return null;
        }
    }

    /// <summary>Gets the evaluation type (daily, per-update-interval) for this log expression</summary>
    public LogExpressionEvaluationType EvaluationType
    {
        get => _evaluationType;

        set => _evaluationType = value;
    }

    /// <summary>
    /// Gets a value indicating whether or not the property grid
    /// should display the evaluation type.
    /// </summary>
    protected virtual bool SupportsEvaluationType => true;

    /// <summary>
    /// Gets a value indicating whether or not the property grid
    /// should display the Gantt display type.
    /// </summary>
    protected virtual bool SupportsGanttDisplayType => false;

    /// <summary>
    /// Gets a value indicating whether or not the property grid
    /// should display the show in tooltips checkbox.
    /// </summary>
    protected virtual bool SupportsGanttShowInTooltips => false;

    /// <summary>
    /// Gets a value indicating whether or not the property grid
    /// should display the show in dropdowns checkbox.
    /// </summary>
    protected virtual bool SupportsGanttShowInDropdowns => false;

    /// <summary>Gets a value that determines when this expression is visible in the gantt chart</summary>
    public ExpressionGanttDisplayType GetGanttDisplayType() =>
        // can be none for derived classes
        SupportsGanttDisplayType
            ? _ganttDisplayType
            : ExpressionGanttDisplayType.None;

    public void SetGanttDisplayType(ExpressionGanttDisplayType value)
    {
        _ganttDisplayType = value;
        PropertyValueChanged("GanttDisplayType");
    }

    /// <summary>Gets the gantt color appearance of the expression.</summary>
    public GalteZa.LogExpressionGanttColorType GanttColorType
    {
        get => _ganttColorType;

        set
        {
            _ganttColorType = value;
            PropertyValueChanged("GanttColorType");
        }
    }

    /// <summary>Gets the gantt text inside an item.</summary>
    public GalteZa.LogExpressionItemTextType GanttItemTextType
    {
        get => _ganttTextType;

        set
        {
            _ganttTextType = value;
            PropertyValueChanged("GanttItemTextType");
        }
    }

    /// <summary>Gets the show in tooltips flag</summary>
    public bool GetShowInTooltips()
    {
        return _showInTooltips;
    }

    /// <summary>Sets the show in tooltips flag</summary>
    public void SetShowInTooltips(bool value)
    {
        _showInTooltips = value;
    }

    /// <summary>Gets the show in dropdowns flag</summary>
    public bool GetShowInDropdowns()
    {
        return _showInDropdowns;
    }

    /// <summary>Sets the show in dropdowns flag</summary>
    public void SetShowInDropdowns(bool value)
    {
        _showInDropdowns = value;
    }

    /// <summary>Gets the trait filter</summary>
    public string GetTraitFilter()
    {
        return _traitFilter;
    }

    /// <summary>Sets the trait filter</summary>
    public void SetTraitFilter(string value)
    {
        _traitFilter = value;
    }

    #endregion Common internal properties

    #region Derived Class Overrides

    /// <summary>Returns the element count (resource count, etc.) of the containing library definition</summary>
    /// <param name="definition"></param>
    /// <returns></returns>
    protected abstract int GetLogExpressionCount(Storage.ObjectDefinition definition);

    /// <summary>Returns a value indicating whether or not an expression already exists with a given name</summary>
    /// <param name="definition"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    protected abstract bool HasNamedExpression(Storage.ObjectDefinition definition, string name);

    /// <summary>Gets the prefix to attach a warning nomenclature to</summary>
    protected abstract string WarningNomenPrefix { get; }

    /// <summary>Gets the runtime warning heading for an expression's dynamic errors</summary>
    protected abstract string WarningHeading { get; }

    /// <summary>Gets the runtime warning content for an expression's dynamic errors</summary>
    protected abstract string WarningContent { get; }

    /// <summary>Gets the property description for the "Expression" property in the property grid</summary>
    protected abstract string ExpressionPropertyDescription { get; }

    /// <summary>Gets the XML element prefix for this expression</summary>
    protected abstract string LogExpressionXmlElement { get; }

    #endregion Derived Class Overrides

    #region Expression execution methods

    /// <summary>
    /// Gets the value of the expression (if applicable) as seen from the parent run space
    /// </summary>
    /// <param name="parentRunSpace">The run space to rebase to (e.g. the run space of owner)</param>
    /// <param name="associatedObjectRunSpace">The run space of the object the expression is referenced in (e.g. this)</param>
    /// <param name="expressionContextRunSpace">The run space of the object that's getting expression value (e.g. other)</param>
    /// <param name="contextObj">
    /// Allows for evaluation of an active entity, or any other reference which could be missing such as
    /// a column in a table which can't sub-reference "this" to get typed parent row, etc.
    /// </param>
    /// <param name="rE">Runtime error information</param>
    /// <returns>
    /// A typed value which could be stored. If null, no value should be assigned.
    /// </returns>
    public IExpressionValue EvaluateValue(ObjectRunSpace parentRunSpace, ObjectRunSpace associatedObjectRunSpace, ObjectRunSpace expressionContextRunSpace, ExecutionContext contextObj, LogExpressions.ElementRunSpace rE)
    {
        // An expression that never compiled evaluates to null, which tells the caller to assign
        // nothing.
        if (_expression != null)
        {
            // An element run space passed as the context takes precedence over the parent for run
            // context and model start time.
            var statisticsRunSpace = (contextObj as LogExpressions.ElementRunSpace) ?? parentRunSpace;
            // The scope lives until the method returns, including the early return and the catch
            // path; the null-conditional skips it when there is no run space.
            using var counterScope = statisticsRunSpace?.GetRunContext().GetAllRunSpaces();

            // Evaluate the expression as viewed from the parent object
            try
            {

                // Without a supplied context, a ForeignExpressionContext routes tracing and
                // warnings through the associated object's run space.
                var value = _expression.GetForeignExpressionValue(contextObj ?? new ForeignExpressionContext(parentRunSpace, associatedObjectRunSpace), parentRunSpace, rE, expressionContextRunSpace, _unitType, _unitIndex, ((LogExpressions.ElementRunSpace)parentRunSpace)?.GetRunContext().UnitConversions(), true, new ThrowingReporter());

                // Formats that need a number reject any result that has a concrete non-numeric
                // result type; only Number and Any pass.
                if ((_dataFormat == ExpressionDataFormat.Double ||
                    _dataFormat == ExpressionDataFormat.Integer ||
                    _dataFormat == ExpressionDataFormat.Bool ||
                    _dataFormat == ExpressionDataFormat.Time ||
                    _dataFormat == ExpressionDataFormat.TimeSpan ||
                    _dataFormat == ExpressionDataFormat.Color) &&
                        value.ResultType != Dorvetec.ExpressionResultType.Number &&
                        value.ResultType != Dorvetec.ExpressionResultType.Any)
                {
                    // A mismatch is reported as a warning and no value is recorded, so the run
                    // keeps going.
                    ReportRuntimeWarning(parentRunSpace, "Data type mismatch");
                    return null;
                }

                return _dataFormat switch
                {
                    ExpressionDataFormat.Double => new DoubleValue(value.GetNumber()),
                    ExpressionDataFormat.Integer => new IntegerValue((int)value.GetNumber()),
                    ExpressionDataFormat.Bool => new BooleanValue(value.GetNumber() > 0d),
                    ExpressionDataFormat.Time => new DateTimeValue((statisticsRunSpace?.GetModelContext().StartTime() ?? DateTime.MinValue) + TimeConversion.HoursToTimeSpan(value.GetNumber())),
                    ExpressionDataFormat.TimeSpan => new TimeSpanValue(TimeConversion.HoursToTimeSpan(value.GetNumber())),
                    ExpressionDataFormat.Color => new ColorValue(Color.FromArgb((int)value.GetNumber())),
                    ExpressionDataFormat.String => new StringValue(value.ToString()),
                    _ => null,
                };
            }
            catch (Exception ee) when (ee is not OperationCanceledException)
            {
                ReportRuntimeWarning(parentRunSpace, ee.Message);
            }
        }

        return null;
    }

    /// <summary>Evaluates a random expression</summary>
    /// <returns>A random value</returns>
    public IExpressionValue CreateRandomValue()
    {
        IExpressionValue retVal = _dataFormat switch
        {
            ExpressionDataFormat.Double => new DoubleValue(s_randomGenerator.NextDouble() * 100),
            ExpressionDataFormat.Integer => new IntegerValue((int)(s_randomGenerator.NextDouble() * 100)),
            ExpressionDataFormat.Bool => new BooleanValue(s_randomGenerator.NextDouble() > 0.5),
            ExpressionDataFormat.Time => new DateTimeValue(DateTime.Now),
            ExpressionDataFormat.TimeSpan => new TimeSpanValue(TimeConversion.HoursToTimeSpan(s_randomGenerator.NextDouble() * 24)),
            ExpressionDataFormat.Color => new ColorValue(Color.FromArgb(s_randomGenerator.Next(0, 255), s_randomGenerator.Next(0, 255), s_randomGenerator.Next(0, 255))),
            ExpressionDataFormat.String => new StringValue("StringValue" + s_randomGenerator.Next()),
            _ => null,
        };

        return retVal;
    }

    /// <summary>
    /// Makes a runtime warning, but only in cases where the warning
    /// handler will give warnings.
    /// </summary>
    /// <param name="callingRunSpace">The runSpace instance that spawned the runtime error</param>
    /// <param name="warningMessage">The error that was encountered</param>
    private void ReportRuntimeWarning(ObjectRunSpace callingRunSpace, string warningMessage)
    {
        // Warnings are dropped when there is no run space or run context. The cast throws if the
        // run space is not an ElementRunSpace.
        if ((callingRunSpace != null) && ((LogExpressions.ElementRunSpace)callingRunSpace).GetRunContext() != null)
        {
            ((LogExpressions.ElementRunSpace)callingRunSpace).GetRunContext().runtimeWarningHandler(
                callingRunSpace, new RuntimeWarning(WarningNomenPrefix + _name), null,
                WarningHeading, WarningContent, warningMessage);
        }
    }

    #endregion Expression execution methods

    #region Statics

    /// <summary>
    /// Generates a <see cref="IExpressionValue" /> value from binary
    /// </summary>
    /// <param name="dataFormat"></param>
    /// <param name="dValue"></param>
    /// <param name="lValue"></param>
    /// <param name="strValue"></param>
    /// <returns></returns>
    public static IExpressionValue CreateValue(ExpressionDataFormat dataFormat, double dValue, long lValue, string strValue)
    {
        // The inverse of the WriteToBinary methods: numbers come back through dValue, fixed-size
        // formats through lValue, and strings through strValue.
        return dataFormat switch
        {
            ExpressionDataFormat.Double => new DoubleValue(dValue),
            ExpressionDataFormat.Integer => new IntegerValue(Convert.ToInt32(lValue)),
            ExpressionDataFormat.Bool => new BooleanValue(Convert.ToBoolean(lValue)),
            ExpressionDataFormat.Time => new DateTimeValue(DateTime.FromBinary(lValue)),
            ExpressionDataFormat.TimeSpan => new TimeSpanValue(TimeSpan.FromTicks(lValue)),
            ExpressionDataFormat.String => new StringValue(strValue),
            ExpressionDataFormat.Color => new ColorValue(Color.FromArgb(Convert.ToInt32(lValue))),
            _ => null,
        };
    }

    /// <summary>Emits a general description of the log expression</summary>
    /// <returns>The log expression name</returns>
    public override string ToString()
    {
        return GetExpressionName();
    }

    #endregion Statics
}
