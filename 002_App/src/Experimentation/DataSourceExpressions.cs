/*
 * Groups four compiled expressions (Series, Argument, Value, Color) and four table-reference
 * counterparts for one DataSourceOwner, and builds DataPoints from them. Changes to any of them
 * bubble up through NotifyExpressionChanged or NotifyTableChanged to the owner's
 * NotifyDataSourceUpdated. AddGridProperties builds property-grid items whose enabled predicates
 * switch between the expression editors and the table-reference editors, and it also stores the
 * table-mode choice in useTableMode. GetDataPoint reads that flag to decide which set to evaluate,
 * so the choice takes effect only after the grid has been built with a predicate or the field has
 * been set directly. WriteXml and ReadXml persist all eight values as attributes with matching
 * names, and CopyFrom pushes them into another instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Buffers;
using Calendars;
using Expressions2;
using Localization;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using EvlaRex.StatusObjects.DataSource;
using Storage;
using Xml;
using ExpressionProperty = Buffers.ExpressionProperty;
using ExecutionContext = Calendars.ExecutionContext;
using ExpressionValueMode = Dorvetec.DorvetecEnums.ExpressionValueMode;
using PropertyKind = Decorations.PropertyKind;

#endregion


namespace Experimentation
{
    #region

    /// <summary>
    /// Exposed to the property grid as an IGridObject with fixed class, description and instance
    /// names.
    /// </summary>
    internal class DataSourceExpressions : IGridObject
    {
        private readonly DataSourceOwner      _dataSource;
        /// <summary>
        /// Series and Argument are built in Text mode with plain text allowed, so a non-compiling
        /// label still counts as a value; Value and Color are Numeric and do not allow plain text.
        /// </summary>
        private readonly ExpressionProperty2  SeriesExpression;
        private readonly ExpressionProperty2  ArgumentExpression;
        private readonly ExpressionProperty2  ValueExpression;
        private readonly ExpressionProperty2  ColorExpression;
        /// <summary>
        /// Set only by AddGridProperties when it receives a visibility predicate, otherwise left as
        /// is; GetDataPoint branches on it.
        /// </summary>
        public           bool                 useTableMode;
        public           bool                 showTableRefs;
        private readonly ExpressionProperty   SeriesTableRef;
        private readonly ExpressionProperty   ArgumentTableRef;
        private readonly ExpressionProperty   ValueTableRef;
        private readonly ExpressionProperty   ColorTableRef;

        public DataSourceExpressions(DataSourceOwner dataSource)
        {
            _dataSource = dataSource;

            SeriesExpression = new ExpressionProperty2(this, "Series", ResourceStrings.SeriesDescription(), ExpressionValueMode.Text, true);
            ArgumentExpression = new ExpressionProperty2(this, "Argument", ResourceStrings.ArgumentDescription(), ExpressionValueMode.Text, true);
            ValueExpression = new ExpressionProperty2(this, "Value", ResourceStrings.ValueDescription(), ExpressionValueMode.Numeric, false);
            ColorExpression = new ExpressionProperty2(this, "Color", ResourceStrings.ColorDescription(), ExpressionValueMode.Numeric, false);

            // The table references are built here with the same descriptions and value modes as
            // their expression counterparts.
            SeriesTableRef = new ExpressionProperty(this, "SeriesTableRef", ResourceStrings.SeriesDescription(), ExpressionValueMode.Text,
                                                    PropertyKind.Boolean, true);

            ArgumentTableRef = new ExpressionProperty(this, "ArgumentTableRef", ResourceStrings.ArgumentDescription(), ExpressionValueMode.Text,
                                                      PropertyKind.Time, true);

            ValueTableRef =
                new ExpressionProperty(this, "ValueTableRef", ResourceStrings.ValueDescription(), ExpressionValueMode.Numeric,
                                       PropertyKind.Text, false);

            ColorTableRef = new ExpressionProperty(this, "ColorTableRef", ResourceStrings.ColorDescription(), ExpressionValueMode.Numeric,
                                                   PropertyKind.Number, false);
        }

        public DataSourceOwner GetOwner()
        {
            return _dataSource;
        }

        public ExpressionProperty2 GetSeriesExpression()
        {
            return SeriesExpression;
        }

        public ExpressionProperty2 GetArgumentExpression()
        {
            return ArgumentExpression;
        }

        public ExpressionProperty2 GetValueExpression()
        {
            return ValueExpression;
        }

        public ExpressionProperty2 GetColorExpression()
        {
            return ColorExpression;
        }

        public ExpressionProperty GetSeriesTableRef()
        {
            return SeriesTableRef;
        }

        public ExpressionProperty GetArgumentTableRef()
        {
            return ArgumentTableRef;
        }

        public ExpressionProperty GetValueTableRef()
        {
            return ValueTableRef;
        }

        public ExpressionProperty GetColorTableRef()
        {
            return ColorTableRef;
        }

        /// <summary>
        /// Forwards only the flag; ExpressionProperty2 passes its textChanged result when the text
        /// is cleared and true after every compile.
        /// </summary>
        public void NotifyExpressionChanged(ExpressionProperty2 expression, bool retestLogicFacilityPassivesValidityForInfrequentChange = true)
        {
            _dataSource.NotifyDataSourceUpdated(retestLogicFacilityPassivesValidityForInfrequentChange);
        }

        /// <summary>
        /// Table-reference changes always request the full update.
        /// </summary>
        public void NotifyTableChanged(ExpressionProperty tableRef)
        {
            _dataSource.NotifyDataSourceUpdated(true);
        }

        /// <summary>
        /// All four in a fixed order whatever the owner supports; used for refreshing and for
        /// collecting compiled nodes.
        /// </summary>
        private IEnumerable<ExpressionProperty2> Expressions()
        {
            yield return SeriesExpression;
            yield return ArgumentExpression;
            yield return ValueExpression;
            yield return ColorExpression;
        }

        /// <summary>
        /// Drops Series and Color when the owner does not support them; this drives ToString.
        /// </summary>
        private IEnumerable<ExpressionProperty2> VisibleExpressions()
        {
            if (_dataSource.SupportsSeries)
                yield return SeriesExpression;
            yield return ArgumentExpression;
            yield return ValueExpression;
            if (_dataSource.SupportsColor)
                yield return ColorExpression;
        }

        #region

        /// <summary>
        /// With every predicate null, the expression editors are enabled, the table-reference
        /// editors are disabled (a missing visibility predicate counts as false), and useTableMode
        /// is left unchanged.
        /// </summary>
        public TreeItemList GetGridPropertyItemList(TreeItemList gridPropertyList, Bindings.ObjectDefinition propertyBagDefinition)
        { AddGridProperties(gridPropertyList, null, null, null, null, null, null, null, null); return gridPropertyList; }

        internal void AddGridProperties(TreeItemList gridPropertyList, Func<bool> seriesEnabledPredicate, Func<bool> showWhenPredicate,
                                        Func<bool> argumentVisiblePredicate, Func<bool> valueVisiblePredicate, Func<bool> colorVisiblePredicate,
                                        Func<string[]> tableColumnsFunc, Func<bool> isVisiblePredicate, Func<string> tableNameFunc = null)
        {
            TreeItem category = gridPropertyList.FindOrAdd(ResourceStrings.DataSourceExpressionsCategory());
            // The lambdas below call the predicate again each time the grid asks, while this field
            // keeps only the value seen during this build.
            if (isVisiblePredicate != null)
                useTableMode = isVisiblePredicate();

            // Neither Series item is added when the owner lacks series support.
            if (_dataSource.SupportsSeries)
            {
                gridPropertyList.Add(SeriesExpression.CreateGridProperty(category, null,
                    () => (showWhenPredicate?.Invoke() ?? true) && (seriesEnabledPredicate?.Invoke() ?? true) && !(isVisiblePredicate?.Invoke() ?? false), null));
                gridPropertyList.Add(SeriesTableRef.CreateEditorItem(category, ResourceStrings.SeriesTableRefDisplayName(), null,
                    () => (showWhenPredicate?.Invoke() ?? true) && (seriesEnabledPredicate?.Invoke() ?? true) && (isVisiblePredicate?.Invoke() ?? false),
                    null, tableColumnsFunc, tableNameFunc));
            }

            // A fixed argument replaces the editable expression with a hidden, read-only item
            // whose setter discards input.
            if (_dataSource.FixedArgumentValue != null)
            {
                TreeItemList list = gridPropertyList;
                TreeItem fixedArgument = new TreeItem("Argument", category, _dataSource.FixedArgumentValue, _dataSource.FixedArgumentValue,
                    Dorvetec.PropertyGridFeel.none, ResourceStrings.ArgumentDescription(),
                    new DelegatedProperty<string>(() => _dataSource.FixedArgumentValue, value => { }, null, null, null,
                        () => (argumentVisiblePredicate?.Invoke() ?? true)
                              && (seriesEnabledPredicate?.Invoke() ?? !(isVisiblePredicate?.Invoke() ?? false))
                              && tableColumnsFunc == null,
                        () => false, null, null));
                fixedArgument.SetHidden(true);
                list.Add(fixedArgument);
            }
            else
            {
                // When seriesEnabledPredicate is given, its result replaces the table-mode test;
                // for example, with it null and the visibility predicate returning true, !true
                // disables the editor. Supplying tableColumnsFunc also disables it.
                gridPropertyList.Add(ArgumentExpression.CreateGridProperty(category, null,
                    () => (argumentVisiblePredicate?.Invoke() ?? true)
                          && (seriesEnabledPredicate?.Invoke() ?? !(isVisiblePredicate?.Invoke() ?? false))
                          && tableColumnsFunc == null, null));
            }

            // Added whatever the owner's series support or fixed argument, and enabled only in
            // table mode.
            gridPropertyList.Add(ArgumentTableRef.CreateEditorItem(category, ResourceStrings.ArgumentTableRefDisplayName(), null,
                () => (argumentVisiblePredicate?.Invoke() ?? true) && (isVisiblePredicate?.Invoke() ?? false),
                null, tableColumnsFunc, tableNameFunc));
            gridPropertyList.Add(ValueTableRef.CreateEditorItem(category, ResourceStrings.ValueTableRefDisplayName(), null,
                () => (valueVisiblePredicate?.Invoke() ?? true) && (isVisiblePredicate?.Invoke() ?? false),
                null, tableColumnsFunc, tableNameFunc));
            // Like Argument, the Value expression is disabled whenever tableColumnsFunc is
            // supplied; Color below is not.
            gridPropertyList.Add(ValueExpression.CreateGridProperty(category, null,
                () => (valueVisiblePredicate?.Invoke() ?? true) && (seriesEnabledPredicate?.Invoke() ?? true)
                      && !(isVisiblePredicate?.Invoke() ?? false) && tableColumnsFunc == null, null));
            // Both Color items are added even when the owner lacks color support; GetDataPoint and
            // ToString check SupportsColor.
            gridPropertyList.Add(ColorExpression.CreateGridProperty(category, null,
                () => (seriesEnabledPredicate?.Invoke() ?? true) && (colorVisiblePredicate?.Invoke() ?? true) && !(isVisiblePredicate?.Invoke() ?? false), null));
            gridPropertyList.Add(ColorTableRef.CreateEditorItem(category, ResourceStrings.ColorTableRefDisplayName(), null,
                () => (seriesEnabledPredicate?.Invoke() ?? true) && (colorVisiblePredicate?.Invoke() ?? true) && (isVisiblePredicate?.Invoke() ?? false),
                null, tableColumnsFunc, tableNameFunc));
        }

        /// <summary>
        /// Expression attributes are written from GetExpressionText, so the compiled, normalized
        /// form is stored.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Series", SeriesExpression.GetExpressionText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Argument", ArgumentExpression.GetExpressionText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Value", ValueExpression.GetExpressionText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Color", ColorExpression.GetExpressionText());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "SeriesTableRef", SeriesTableRef.GetExpressionString());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ArgumentTableRef", ArgumentTableRef.GetExpressionString());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ValueTableRef", ValueTableRef.GetExpressionString());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "ColorTableRef", ColorTableRef.GetExpressionString());
        }

        internal void ReadXml(XmlReader reader)
        {
            // A missing attribute gives null, which also differs from "Expressions", so null is
            // copied into every table reference's lastMessage.
            string dataSourceName = reader.GetAttribute("DataSourceName");
            if (dataSourceName != "Expressions")
            {
                SeriesTableRef.lastMessage = dataSourceName;
                ArgumentTableRef.lastMessage = dataSourceName;
                ValueTableRef.lastMessage = dataSourceName;
                ColorTableRef.lastMessage = dataSourceName;
            }

            // Each value read replays through SetExpressionText, so each one compiles and notifies
            // the owner on its own.
            XmlFormatter.ReadBoolAttribute(reader, "Series", value => SeriesExpression.SetExpressionText(value));
            XmlFormatter.ReadBoolAttribute(reader, "Argument", value => ArgumentExpression.SetExpressionText(value));
            XmlFormatter.ReadBoolAttribute(reader, "Value", value => ValueExpression.SetExpressionText(value));
            XmlFormatter.ReadBoolAttribute(reader, "Color", value => ColorExpression.SetExpressionText(value));
            XmlFormatter.ReadBoolAttribute(reader, "SeriesTableRef", value => SeriesTableRef.SetExpression(value));
            XmlFormatter.ReadBoolAttribute(reader, "ArgumentTableRef", value => ArgumentTableRef.SetExpression(value));
            XmlFormatter.ReadBoolAttribute(reader, "ValueTableRef", value => ValueTableRef.SetExpression(value));
            XmlFormatter.ReadBoolAttribute(reader, "ColorTableRef", value => ColorTableRef.SetExpression(value));
        }

        /// <summary>
        /// Copies from this instance into the argument; each set runs the argument's own compile
        /// and notification path.
        /// </summary>
        internal void CopyFrom(DataSourceExpressions target)
        {
            target.GetSeriesExpression().SetExpressionText(SeriesExpression.GetExpressionText());
            target.GetArgumentExpression().SetExpressionText(ArgumentExpression.GetExpressionText());
            target.GetValueExpression().SetExpressionText(ValueExpression.GetExpressionText());
            target.GetColorExpression().SetExpressionText(ColorExpression.GetExpressionText());
            target.GetSeriesTableRef().SetExpression(SeriesTableRef.GetExpressionString());
            target.GetArgumentTableRef().SetExpression(ArgumentTableRef.GetExpressionString());
            target.GetValueTableRef().SetExpression(ValueTableRef.GetExpressionString());
            target.GetColorTableRef().SetExpression(ColorTableRef.GetExpressionString());
        }

        public string GetGridObjectClassName() => "Data Source Expressions";

        public string GetGridObjectDescription() => "Expressions for the data source";

        public string GetGridObjectInstanceName() => "Data Source Expressions";
        
        #endregion

        #region Output Methods

        /// <summary>
        /// Returns the compiled expressions on this object.
        /// </summary>
        /// <returns>An IEnumerable{IExpressionNode} covering the expressions that compiled.</returns>
        internal IEnumerable<IExpressionNode> GetEvaluatedExpressions() { return Expressions().Where(w => w.GetCompiledExpression() != null).Select(w => w.GetCompiledExpression()); }

        /// <summary>
        /// Each Refresh recompiles only when that expression has no compiled node or the owner
        /// forces recompilation.
        /// </summary>
        public void RefreshExpressions()
        {
            foreach (var expression in Expressions())
                expression.Refresh();
        }

        /// <summary>
        /// For example, with no series support, Argument "Time" and Value "x*2", the result is
        /// "Argument: Time, Value: x*2"; with FixedArgumentValue "Day" and blank argument text it
        /// includes "Argument: Day".
        /// </summary>
        public override string ToString()
        { return string.Join(", ", VisibleExpressions().Where(HasValue).Select(Format)); }
        private bool HasValue(ExpressionProperty2 expression) =>
            !string.IsNullOrWhiteSpace(expression.GetExpressionText())
            || expression == ArgumentExpression && _dataSource.FixedArgumentValue != null;

        private string Format(ExpressionProperty2 e) =>e == ArgumentExpression && _dataSource.FixedArgumentValue != null?
                e.Label + ": " + _dataSource.FixedArgumentValue: e.Label + ": " + e.GetExpressionText();


        #endregion

        #region Runtime Methods

        internal DataPoint GetDataPoint(ExecutionContext context, ObjectRunSpace runSpace, bool includeArgument = true, bool includeValue = true) 
        {
            var dataPoint = new DataPoint();

            if (useTableMode)
            {
                if (SeriesTableRef.HasExpression && _dataSource.SupportsSeries)
                {
                    var tableSeriesValue = SeriesTableRef.EvaluateExpression(context, runSpace);
                    dataPoint.Series = tableSeriesValue.ToString();
                }
                else if (EventArgumentNeeded()) { dataPoint.Series = ValueTableRef.GetExpressionString(); }

                if (includeArgument)
                {
                    // Table mode ignores FixedArgumentValue, unlike the expression branch below; a
                    // missing argument reference falls back to the Value reference's string.
                    if (ArgumentTableRef.HasExpression) { dataPoint.Argument = ToArgumentObject(ArgumentTableRef.EvaluateExpression(context, runSpace)); }
                    else { dataPoint.Argument = ValueTableRef.GetExpressionString(); }
                }

                if (includeValue) { dataPoint.Value = ToDouble(ValueTableRef.EvaluateExpression(context, runSpace)); }
                if (ColorTableRef.HasExpression && _dataSource.SupportsColor) { dataPoint.Color = (int)ToDouble(ColorTableRef.EvaluateExpression(context, runSpace)); }
            }
            else
            {
                if (SeriesExpression.HasExpression && _dataSource.SupportsSeries)
                {
                    var value = SeriesExpression.Evaluate(context, runSpace);
                    // A non-string result uses the expression text itself as the series label.
                    dataPoint.Series = value.ResultType == Dorvetec.ExpressionResultType.String
                                           ? value.GetString()
                                           : SeriesExpression.GetExpressionText();
                }
                else if (EventArgumentNeeded()) { dataPoint.Series = ValueExpression.GetExpressionText(); }

                // With a fixed argument, Argument is left unset here.
                if (includeArgument && _dataSource.FixedArgumentValue == null)
                {
                    if (ArgumentExpression.HasExpression) { dataPoint.Argument = ToArgumentObject(ArgumentExpression.Evaluate(context, runSpace)); }
                    else { dataPoint.Argument = ValueExpression.GetExpressionText(); }
                }

                if (includeValue) { dataPoint.Value = ToDouble(ValueExpression.Evaluate(context, runSpace)); }
                if (ColorExpression.HasExpression && _dataSource.SupportsColor) { dataPoint.Color = (int)ToDouble(ColorExpression.Evaluate(context, runSpace)); }
            }
               
            return dataPoint;
        }

        /// <summary>
        /// Evaluates with no context, so compiled expressions yield static values; a non-numeric
        /// Value is replaced by a sine wave and the tick counter advances. Example: ticks 0 gives
        /// (sin 0 + 2.1) / 2 = 1.05, and ticks 2 gives (0.479 + 2.1) / 2 ≈ 1.29; values stay
        /// between 0.55 and 1.55.
        /// </summary>
        internal DataPoint GetDataPointSequence(ref int ticksForElapsedTime)
        {
            var dataPoint = GetDataPoint(null, null, true, true);
            if (double.IsNaN(dataPoint.Value))
                { dataPoint.Value = (Math.Sin((double)(ticksForElapsedTime++) / 4) + 2.1) / 2; }
            return dataPoint;
        }

        /// <summary>
        /// Any non-number result, such as a string, maps to NaN.
        /// </summary>
        private static double ToDouble(ExpressionValue value)
        {
            if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                return value.GetNumber();
            return double.NaN;
        }

        /// <summary>
        /// Numbers are returned as boxed doubles, other results as their string form.
        /// </summary>
        private static object ToArgumentObject(ExpressionValue value)
        {
            if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                return value.GetNumber();
            return value.ToString();
        }


        #endregion


        /// <summary>
        /// True only when Series is supported but has no expression and the owner supplies a fixed
        /// argument.
        /// </summary>
        private bool EventArgumentNeeded()
        {
            return !SeriesExpression.HasExpression && _dataSource.SupportsSeries && _dataSource.FixedArgumentValue != null;
        }
    }
    #endregion
}
