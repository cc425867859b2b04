/*
 * Samples a numeric column of a bound table as an input parameter. A "Table.Column" text reference
 * is resolved by UpdateColumnBinding, which also subscribes to the bound table's change event.
 * Optional start and end rows (a literal number or a numeric property's name) and an ignore-zero
 * flag narrow the rows used. The kept row indices are cached per object instance and dropped when
 * the table, the row references or the root instance's properties change. Random draws, bootstrap
 * draws, means and moments all share one count and one index mapping. A nested listener
 * re-resolves references on parent changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

using Dorvetec;
using Dorvetec.DorvetecEnums;

using Expressions2;
using Localization;
using Routing;
using PropertyGrid;
using ComponentExtensions;
using Scheduling;
using Calendars;
using Properties2;
using Bindings;
using Hosting;
using Tables;
using Storage;
using Xml;
using Properties;
using Recording;
using Definitions;
using ObjectDefinition = Storage.ObjectDefinition;
using UnitConversions = ComponentExtensions.UnitConversions;
using ObjectList = ModelElements.ObjectList;
using ExternalNodeElement = ModelElements.ExternalNodeElement;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using NumericProperty = ModelElements.NumericProperty;
using UnitizedNumericProperty = ModelElements.UnitizedNumericProperty;

namespace UnitProperties
{
    internal class TableColumnValue : InputParameter
    {
        /// <summary>
        /// Hooks the root instance, when one exists, so that any change to its properties clears
        /// the row-index cache; both row references start empty, which ComputeSampleIndices treats
        /// as no limit.
        /// </summary>
        public TableColumnValue(ObjectDefinition definition) : base(definition)
        {
            if (definition.RootInstance != null)
            {
                definition.RootInstance.PropertyChanged += this.OnOwnerPropertyChanged;
            }

            startRow = new RowReference(definition);
            endRow = new RowReference(definition);
        }

        protected override string NamePrefix
        {
            get { return "TableValue"; }
        }

        public override string ObjectType
        {
            get
            {
                return ResourceStrings.InputParameterTableValueClassName();
            }
        }

        public override int IconIndex
        {
            get
            {
                return 19;
            }
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.InputParameterTableValueClassName();
        }

        public override string Summary
        {
            get
            {
                return GetColumnReference();
            }
        }

        /// <summary>
        /// While a numeric column is bound, the getter reports that column's base unit type and
        /// ignores the stored value; the setter always writes the stored base value.
        /// </summary>
        public override UnitType UnitType
        {
            get
            {
                var numericColumn = column as NumericProperty;
                if (numericColumn != null)
                {
                    return numericColumn.GetBaseUnitType();
                }
                return base.UnitType;
            }
            set
            {
                base.UnitType = value;
            }
        }

        public override bool IsHistogramable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reports the live table and column names while bound, so a renamed table or column shows
        /// its new name; otherwise it returns the stored text, which may be unresolved.
        /// </summary>
        public string GetColumnReference()
        {
            if (table != null && column != null)
            {
                return string.Format("{0}.{1}", table.Name, column.Name);
            }
            return columnReference;
        }

        public void SetColumnReference(string reference)
        {
            // UpdateColumnBinding runs on every call, even with unchanged text, so setting the
            // same text re-resolves it against the current tables; validation and the Summary
            // notification follow only a real change.
            var changed = columnReference != reference;

            columnReference = reference;
            UpdateColumnBinding();
            if (changed)
            {
                GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
                OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
            }
        }

        private string GetColumnReferenceError()
        {
            return columnReferenceError;
        }

        private bool IsNumericColumn(PropertyDefinition property)
        {
            // Only an exact NumericProperty qualifies, because derived types fail the GetType
            // comparison, and only when its data type is Real or Integer.
            if (property != null && property.GetType() == typeof (NumericProperty))
            {
                NumericProperty numeric = (property as NumericProperty);
                if (numeric.GetDataType() == NumericDataType.Real || numeric.GetDataType() == NumericDataType.Integer)
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetAllColumnReferences()
        {
            // Builds the column pick-list: tables from the schedule helper sorted by name, each
            // contributing its qualifying columns sorted by name, for example "Table1.Column1".
            return GetOwner().GetScheduleHelper().Cast<BoundTable>().OrderBy(i => i.Name).SelectMany(i => GetColumnReferences(i)).ToArray();
        }

        internal void UpdateColumnBinding()
        {
            // Remembers whether an error was already flagged, so the owner's property-error state
            // is set or cleared only on a transition between error and no error.
            var hadError = columnReferenceError != null;
            string columnName;
            // Parsing returns the table/column pair plus the bare column name, and it overwrites
            // columnReferenceError immediately with the parse result.
            var resolved = BoundTable.ParseTableReference(columnReference, GetOwner(), null, out columnReferenceError, out columnName);
            // Rebinding happens only when the resolved pair differs from the current one; the old
            // table's handler is removed first, so at most one table notifies this parameter.
            if (resolved.Item1 != table || resolved.Item2 != column)
            {
                if (table != null)
                {
                    this.table.RemoveChanged(this.OnTableChanged);
                }

                table = null;
                column = null;

                // If the parse found no table, both fields stay null and the parse error stands.
                if (resolved.Item1 != null)
                {
                    // A table with a missing or non-numeric column is not bound; the error names
                    // the column the parse produced.
                    if (resolved.Item2 != null && this.IsNumericColumn(resolved.Item2))
                    {
                        table = resolved.Item1;
                        if (table != null)
                        {
                            this.table.AddChanged(this.OnTableChanged);
                        }

                        column = resolved.Item2;
                        columnReferenceError = null;
                    }
                    else
                    {
                        columnReferenceError = string.Format(ResourceStrings.InputParameterTableColumnErrorInvalidColumn(), columnName);
                    }
                }

                OnPropertyChanged(ResourceStrings.InputParameterTableColumnTableColumnDisplayName());
            }
            // Example: a valid reference edited to a bad one sets the owner's error once; editing
            // it back to a valid reference clears that error.
            if (columnReferenceError != null && !hadError)
            {
                GetOwner().SetPropertyError(this, ResourceStrings.InputParameterTableColumnTableColumnDisplayName());
            }
            else if (columnReferenceError == null && hadError)
            {
                GetOwner().ClearPropertyError(this, ResourceStrings.InputParameterTableColumnTableColumnDisplayName());
            }
        }

        private int[] GetSampleIndices(ObjectInstance instance)
        {
            // GetValue computes and stores the indices on the first request for each instance; the
            // lock also covers the table being replaced in ClearSampleIndexCache.
            lock (cacheLock)
            {
                return this.sampleIndexCache.GetValue(instance, this.ComputeSampleIndices);
            }
        }

        private void ClearSampleIndexCache()
        {
            lock (cacheLock)
            {
                // Clearing swaps in an empty table rather than removing entries, so every instance
                // recomputes on its next request.
                this.sampleIndexCache = new ConditionalWeakTable<ObjectInstance, int[]>();
            }
        }

        private int[] ComputeSampleIndices(ObjectInstance instance)
        {
            // Start defaults to 1 and 0 is read as 1, while end defaults to the table's row count.
            // With 10 rows, start 3 and end 5 keep zero-based rows 2, 3 and 4. An end of 12, a
            // start of 6 with an end of 4, or a property that resolves to -1 returns an empty
            // array.
            var value = this.startRow.ResolveReferenceNumber(instance);
            var first = value.GetValueOrDefault(1);
            if (first == 0)
            {
                first = 1;
            }
            value = this.endRow.ResolveReferenceNumber(instance);
            var last = value.HasValue ? value.GetValueOrDefault() : this.table.GetTableInfo().Rows.Count;
            if (last < first || last > this.table.GetTableInfo().Rows.Count || first <= 0)
            {
                return new int[0];
            }
            var indices = new List<int>(this.table.GetTableInfo().Rows.Count);
            // Converts the 1-based, inclusive row numbers into 0-based row indices.
            for (var k = first - 1; k <= last - 1; k++)
            {
                // Zero rows are skipped only when ignore-zero values is set.
                if (!this.GetIgnoreZeroValues() || (double)this.GetRowValue(k, instance) != 0.0)
                {
                    indices.Add(k);
                }
            }
            return indices.ToArray();
        }


        private int GetSampleCount(ObjectInstance instance)
        {
            // Without a row range or the ignore-zero flag, the full row count is used and the
            // cache is not touched.
            if (this.UsesSampleFilter())
            {
                return this.GetSampleIndices(instance).Length;
            }

            return this.table.GetTableInfo().Rows.Count;
        }


        /// <summary>
        /// Maps a position in the filtered sequence to a real row index: with cached indices
        /// {2,3,4}, position 1 becomes row 3; without a filter the position is already the row
        /// index.
        /// </summary>
        private int MapSampleIndex(int index, ObjectInstance instance)
        {
            if (this.UsesSampleFilter())
            {
                return this.GetSampleIndices(instance)[index];
            }

            return index;
        }

        /// <summary>
        /// Raised by the bound table: notifies listeners on the column row and drops cached
        /// indices, because the row count or values may have changed.
        /// </summary>
        private void OnTableChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(ResourceStrings.InputParameterTableColumnTableColumnDisplayName());
            ClearSampleIndexCache();
        }

        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ClearSampleIndexCache();
        }

        public int GetRandomStream()
        {
            return randomStream;
        }

        public void SetSampleIndex(int stream)
        {
            // Negative values are clamped to 0, and validation runs only when the requested value
            // differs; setting -3 while the stream is 0 still stores 0 and revalidates.
            if (randomStream != stream)
            {
                randomStream = Math.Max(0, stream);
                GetOwner().ApplyChanges(ObjectDefinition.ChangeFlags.Validation);
            }
        }

        public bool GetIgnoreZeroValues()
        {
            return ignoreZeroValues;
        }

        public void SetIgnoreZeroValues(bool ignore)
        {
            ignoreZeroValues = ignore;
        }

        private bool HasRowRange()
        {
            // A range applies when either end holds a number or a resolved property; empty or
            // unresolvable text does not count.
            return this.startRow.HasReference() || this.endRow.HasReference();
        }

        public string GetStartRow()
        {
            return this.startRow.GetReferenceValue();
        }

        public void SetStartRow(string text)
        {
            // The cache is cleared before the error check because the new reference changes which
            // rows ComputeSampleIndices keeps; the owner's error flag is set or cleared on every
            // call, not only on a transition.
            this.startRow.SetReference(text);
            ClearSampleIndexCache();
            if (this.startRow.GetReferenceError() != null)
            {
                GetOwner().SetPropertyError(this, ResourceStrings.InputParameterTableColumnRowStartDisplayName());
            }
            else
            {
                GetOwner().ClearPropertyError(this, ResourceStrings.InputParameterTableColumnRowStartDisplayName());
            }
            OnPropertyChanged(ResourceStrings.InputParameterTableColumnRowStartDisplayName());
        }

        public string GetEndRow()
        {
            return this.endRow.GetReferenceValue();
        }

        public void SetEndRow(string text)
        {
            // Same sequence as SetStartRow, for the end of the range.
            this.endRow.SetReference(text);
            this.ClearSampleIndexCache();
            if (this.endRow.GetReferenceError() != null)
            {
                GetOwner().SetPropertyError(this, ResourceStrings.InputParameterTableColumnRowEndDisplayName());
            }
            else
            {
                GetOwner().ClearPropertyError(this, ResourceStrings.InputParameterTableColumnRowEndDisplayName());
            }
            OnPropertyChanged(ResourceStrings.InputParameterTableColumnRowEndDisplayName());
        }

        private bool UsesSampleFilter()
        {
            return GetIgnoreZeroValues() || HasRowRange();
        }

        public override string Description
        {
            get
            {
                return GetColumnReference();
            }
        }

        protected override bool ShowUnitType
        {
            get
            {
                return false;
            }
        }


        protected override void AddAdditionalProperties(TreeItemList items)
        {
            // Adds five rows to the Value group: the column pick-list with its error text, the
            // random stream, the ignore-zero flag, and the start and end rows, each with its own
            // reference error.
            var group = items.FindOrAdd(ResourceStrings.CategoryName_Value);

            var columnItem = new TreeItem(ResourceStrings.InputParameterTableColumnTableColumnDisplayName(), group, GetColumnReference(), string.Empty, PropertyGridFeel.list,
                ResourceStrings.InputParameterTableColumnTableColumnDescription(), new DelegatedProperty<string>(this.GetColumnReferenceText, this.SetColumnReferenceText, null, this.GetColumnChoices, this.GetColumnError, null, null, null, null));
            items.Add(columnItem);

            var randomStreamItem = new TreeItem(ResourceStrings.InputParameterTableColumnRandomStreamDisplayName(), group, GetRandomStream(), 0, PropertyGridFeel.edit, ResourceStrings.InputParameterTableColumnRandomStreamDescription(),
                new DelegatedProperty<int>(GetRandomStreamValue, SetRandomStreamValue, null, null, null, null, null, null, null));
            items.Add(randomStreamItem);

            var ignoreZeroItem = new TreeItem(ResourceStrings.InputParameterTableColumnIgnoreZeroValuesDisplayName(), group, GetIgnoreZeroValues(), false, PropertyGridFeel.list, ResourceStrings.InputParameterTableColumnIgnoreZeroValuesDescription(),
                new DelegatedProperty<bool>(GetIgnoreZeroValuesValue, SetIgnoreZeroValuesValue, null, null, null, null, null, null, null));
            items.Add(ignoreZeroItem);

            var startRowItem = new TreeItem(ResourceStrings.InputParameterTableColumnRowStartDisplayName(), group, GetStartRow(), string.Empty, PropertyGridFeel.edit, ResourceStrings.InputParameterTableColumnRowStartDescription(),
                new DelegatedProperty<string>(GetStartRowText, SetStartRowText, null, null, GetStartRowError, null, null, null, null));
            items.Add(startRowItem);

            var endRowItem = new TreeItem(ResourceStrings.InputParameterTableColumnRowEndDisplayName(), group, GetEndRow(), string.Empty, PropertyGridFeel.edit, ResourceStrings.InputParameterTableColumnRowEndDescription(),
                new DelegatedProperty<string>(GetEndRowText, SetEndRowText, null, null, GetEndRowError, null, null, null, null));
            items.Add(endRowItem);
        }

        protected override ExpressionValue GetSampleValueCore(ExecutionContext context, ObjectRunSpace objectRunSpace, ElementRunSpace element, ElementRunSpace parentElement, bool useMean, Calendars.UnitConversions conversions, IErrorReporter errorReporter)
        {
            // Without a bound numeric column there is nothing to sample, so Any is returned.
            if (table == null || column == null)
            {
                return ExpressionValue.Any;
            }
            var run = GetSampleSpace(objectRunSpace, context);
            // When the run space has a command source, the value is drawn from that source's
            // sample set stored under this parameter's Name instead of from the table, using the
            // same random stream.
            if (run.CommandSource() != null)
            {
                var samples = run.CommandSource().GetSamples(Name);
                var index = (int) (run.EventRegistry().GetStream(this.GetRandomStream()).NextSample() * samples.Length);
                // Clamps the position when the scaled draw reaches the length, for example a
                // product of 5 with 5 samples becomes index 4.
                index = Math.Min(index, samples.Length - 1);
                return samples[index];
            }

            var stream = run.EventRegistry().GetStream(GetRandomStream());
            // The run space's element definition is cast to ObjectInstance, and that instance
            // selects the cached row indices and the property lookups.
            return SampleFromTable(stream, (ObjectInstance)(objectRunSpace.ElementDefinition as IExportContext2), useMean);
        }


        private ExpressionValue SampleFromTable(Routing.RecordCell stream, ObjectInstance instance, bool useMean)
        {
            if (table == null)
            {
                return ExpressionValue.Any;
            }

            // Both the count and the later index mapping respect the row range and the ignore-zero
            // flag.
            var count = GetSampleCount(instance);
            if (count == 0)
            {
                // An empty set is reported with this parameter's name and the table's name, or
                // "[None]".
                ReportNoRows();
            }

            if (useMean)
            {
                double sum = 0;
                for (var k = 0; k < count; k++)
                {
                    // Example: kept rows with values 2, 4 and 9 give a sum of 15 and a mean of
                    // 15/3 = 5.
                    sum += (double)GetSampleAt(MapSampleIndex(k, instance), instance);
                }

                // The mean averages filtered positions 0 to count-1 after mapping them to row
                // indices.
                return sum/count;
            }

            // Example: a count of 3 and a draw of 0.5 give position 1, which is then mapped to the
            // second kept row.
            var index = (int) (stream.NextSample()*count);
            index = Math.Min(index, count - 1);
            index = MapSampleIndex(index, instance);
            return GetSampleAt(index, instance);
        }

        private ExpressionValue GetSampleAt(int index, ObjectInstance instance)
        {
            if (GetSampleCount(instance) == 0)
            {
                ReportNoRows();
            }

            return GetRowValue(index, instance);
        }

        private void ReportNoRows()
        {
            ErrorReporter.ReportError(string.Format(ResourceStrings.ErrorInputParameterTableHasNoRows(), Name, table?.Name ?? "[None]"));
        }

        private ExpressionValue GetRowValue(int index, ObjectInstance instance)
        {
            // Reads the cell at the column's PropertyIndex; a cell holding a reference is looked
            // up by its trimmed text among the instance's properties, or among the root instance's
            // when no instance is given.
            var value = table.GetTableInfo().Rows[index][column.PropertyIndex] as UnitizedNumericProperty;
            if (value.IsAReference())
            {
                var owner = instance ?? GetOwner().RootInstance;
                value = owner?.propertyGroup?.FindProperty(value.RawValue?.Trim(), true) as UnitizedNumericProperty;
            }

            // A found value is converted to base units with the coordinator's conversions; a
            // reference that cannot be found yields NaN.
            if (value != null)
            {
                return UnitConversions.ToBaseUnits(value.GetUnitType(), value.GetIntegerValue(), GetOwner().Coordinator?.UnitConversions, value.GetStoredDouble());
            }
            return double.NaN;
        }

        public override int GetNumberOfDataSamplesForBootstrap(ObjectInstance instance)
        {
            // While a table is bound, the bootstrap sample count is the filtered row count;
            // otherwise the base class decides.
            if (table != null)
            {
                return this.GetSampleCount(instance);
            }

            return base.GetNumberOfDataSamplesForBootstrap(instance);
        }

        public override ExpressionValue GetBootstrapSample(ObjectInstance instance, Routing.RecordCell stream)
        {
            // Bootstrap draws use the same filtered random draw as sampling, never the mean.
            return this.SampleFromTable(stream, instance, false);
        }

        public override double GetSumOfSamplesAddend(double sample)
        {
            return sample;
        }

        /// <summary>
        /// Builds central moments from raw power sums. Samples 1, 2, 3: mean 2, raw second 14/3, so
        /// variance 14/3-4 = 2/3; raw third 12, so the third moment is 12-28+16 = 0; raw fourth
        /// 98/3, so the fourth moment is 2/3.
        /// </summary>
        public override SampleMoments CalculateMoments(ObjectInstance instance)
        {
            double mean = 0, secondMoment = 0, thirdMoment = 0, fourthMoment = 0;
            // Held as a double so the divisions below are done in floating point.
            double count = this.GetSampleCount(instance);
            for (var k = 0; k < count; k++)
            {
                var index = this.MapSampleIndex(k, instance);
                double sample = this.GetSampleAt(index, instance);
                mean += sample;
                secondMoment += sample*sample;
                thirdMoment += sample*sample*sample;
                fourthMoment += sample*sample*sample*sample;
            }
            mean /= count;
            secondMoment /= count;
            thirdMoment /= count;
            fourthMoment /= count;
            return new SampleMoments(secondMoment - mean*mean, thirdMoment - 3.0*secondMoment*mean + 2.0*mean*mean*mean,
                fourthMoment - 4.0*thirdMoment*mean + 6.0*secondMoment*mean*mean - 3.0*mean*mean*mean*mean);
        }

        public override string XmlElementName
        {
            get
            {
                return ElementName;
            }
        }

        /// <summary>
        /// Writes only non-default attributes, skipping empty references, stream 0 and a false
        /// ignore-zero flag; the row attributes hold the referenced property's name or the number.
        /// </summary>
        public override void WriteXmlBody(XmlWriter writer)
        {
            writer.WriteStartElement(ColumnElementName);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", this.GetColumnReference());
            XmlFormatter.WriteIntAttributeIfChanged(writer, "RandomStream", this.GetRandomStream(), 0);
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "IgnoreZeroValues", this.GetIgnoreZeroValues());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "StartRow", this.GetStartRow());
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "EndRow", this.GetEndRow());
            writer.WriteEndElement();
        }

        public override bool ReadXmlBody(XmlReader reader, XmlReadContext context)
        {
            // Attributes are passed through the public setters, so a load runs the same
            // resolution, clamping and error flagging as an edit.
            return XmlFormatter.ReadSimpleElement(reader, ColumnElementName, this.ReadTableColumnAttributes, null);
        }

        internal static TableColumnValue CreateFromXml(XmlReader reader, XmlReadContext context, ObjectDefinition definition)
        {
            // Returns null for other elements; the instance is registered with the index helper
            // before its attributes are read.
            if (reader.Name == ElementName)
            {
                var element = new TableColumnValue(definition);
                definition.GetIndexHelper().Add(element);
                element.ReadXml(reader, context);
                return element;
            }
            return null;
        }

        public override IParentChangeListener ChildObjectChangeListener
        {
            get
            {
                // A new listener is created on each read, and it holds only a reference back to
                // this parameter.
                return new ChildChangeListener(this);
            }
        }

        private IEnumerable<string> GetColumnReferences(BoundTable boundTable)
        {
            // Yields "Table.Column" strings for the table's qualifying columns, ordered by column
            // name.
            return (
                from i in boundTable.GetModel().GetColumnList()
                where this.IsNumericColumn(i)
                orderby i.Name
                select string.Format("{0}.{1}", boundTable.Name, i.Name));
        }

        private string GetColumnReferenceText()
        {
            return GetColumnReference();
        }

        private void SetColumnReferenceText(string text)
        {
            SetColumnReference(text);
        }

        private string[] GetColumnChoices()
        {
            return GetAllColumnReferences();
        }

        private string GetColumnError()
        {
            return GetColumnReferenceError();
        }

        private int GetRandomStreamValue()
        {
            return GetRandomStream();
        }

        private void SetRandomStreamValue(int stream)
        {
            SetSampleIndex(stream);
        }

        private bool GetIgnoreZeroValuesValue()
        {
            return GetIgnoreZeroValues();
        }

        private void SetIgnoreZeroValuesValue(bool ignore)
        {
            SetIgnoreZeroValues(ignore);
        }

        private string GetStartRowText()
        {
            return GetStartRow();
        }

        private void SetStartRowText(string text)
        {
            SetStartRow(text);
        }

        private string GetStartRowError()
        {
            return startRow.GetReferenceError();
        }

        private string GetEndRowText()
        {
            return GetEndRow();
        }

        private void SetEndRowText(string text)
        {
            SetEndRow(text);
        }

        private string GetEndRowError()
        {
            return endRow.GetReferenceError();
        }
        private void ReadTableColumnAttributes(XmlReader reader)
        {
            // Name is applied first, so the column is resolved before the stream, the flag and the
            // row references are set.
            XmlFormatter.ReadBoolAttribute(reader, "Name", ReadColumnReference);
            XmlFormatter.ReadBoolAttribute(reader, "RandomStream", ReadRandomStream);
            XmlFormatter.ReadBoolAttribute(reader, "IgnoreZeroValues", ReadIgnoreZeroValues);
            XmlFormatter.ReadBoolAttribute(reader, "StartRow", ReadStartRow);
            XmlFormatter.ReadBoolAttribute(reader, "EndRow", ReadEndRow);
        }

        private void ReadColumnReference(string text)
        {
            SetColumnReference(text);
        }

        private void ReadRandomStream(int stream)
        {
            SetSampleIndex(stream);
        }
        private void ReadIgnoreZeroValues(bool ignore)
        {
            SetIgnoreZeroValues(ignore);
        }

        private void ReadStartRow(string text)
        {
            SetStartRow(text);
        }

        private void ReadEndRow(string text)
        {
            SetEndRow(text);
        }

        private ConditionalWeakTable<ObjectInstance, int[]> sampleIndexCache = new ConditionalWeakTable<ObjectInstance, int[]>();
        private BoundTable table;
        private PropertyDefinition column;
        private int randomStream;
        private bool ignoreZeroValues;
        private string columnReference;
        private string columnReferenceError;
        private const string ElementName = "InputParameterTableColumn";
        private const string ColumnElementName = "TableColumn";

        private readonly RowReference startRow;

        private readonly RowReference endRow;

        private readonly object cacheLock = new object();
        /// <summary>
        /// One end of the row range, held as a literal integer, as a numeric property of the root
        /// property group, or as nothing; SetReference classifies the text, and
        /// ResolveReferenceNumber turns it into a row number for each instance.
        /// </summary>
        private class RowReference
        {
            public RowReference(ObjectDefinition definition)
            {
                this.definition = definition;
            }


            public PropertyDefinition GetReferencedColumn()
            {
                return property;
            }


            public void SetReference(string text)
            {
                // Null is stored as empty, and all three results are reset, so new text never
                // keeps an earlier number, property or error.
                referenceText = text ?? string.Empty;
                error = null;
                property = null;
                number = null;
                int parsed;
                // Any text that int.TryParse accepts, including 0 or a negative, becomes a number;
                // ComputeSampleIndices then reads 0 as 1 and returns no rows for a negative start.
                if (int.TryParse(referenceText, out parsed))
                {
                    number = parsed;
                    return;
                }
                // The name is matched with IsSameIgnoreCaseAlt, and the first matching
                // NumericProperty is taken.
                foreach (var i in definition.GetRootPropertyGroup().GetDefinitionCursor())
                {
                    if (StringExtensions.IsSameIgnoreCaseAlt(i.Name, referenceText) && i is NumericProperty)
                    {
                        property = i;
                        return;
                    }
                }
                // Empty text is not an error; it simply means no reference.
                if (!string.IsNullOrEmpty(referenceText))
                {
                    error = string.Format(ResourceStrings.ErrorCouldNotResolveToNumberOrNumericPropertyReference(), referenceText);
                }
            }


            public string GetReferenceValue()
            {
                if (property != null)
                {
                    return property.Name;
                }
                // A number is shown in canonical form, so "007" reads back as "7"; unresolved text
                // is returned as typed.
                return (number?.ToString() ?? referenceText);
            }


            public string GetReferenceError()
            {
                return error;
            }


            /// <summary>
            /// Returns the literal number; otherwise the instance's value of the referenced
            /// property, converted to base units and cast to int, or -1 when that property is not
            /// found or the instance is null; null when no reference is set.
            /// </summary>
            public int? ResolveReferenceNumber(ObjectInstance instance)
            {
                if (number.HasValue)
                {
                    return (int?)number.Value;
                }
                if (property != null)
                {
                    var value = instance?.propertyGroup?.FindProperty(property.Name, true) as UnitizedNumericProperty;
                    if (value != null)
                    {
                        return (int?)UnitConversions.ToBaseUnits(value.GetUnitType(), value.GetIntegerValue(), definition.Coordinator?.UnitConversions, value.GetStoredDouble());
                    }
                    return -1;
                }
                return null;
            }


            public bool HasReference()
            {
                return number.HasValue || property != null;
            }

            private readonly ObjectDefinition definition;
            private string referenceText = string.Empty;
            private string error;
            private PropertyDefinition property;
            private int? number;
        }

        /// <summary>
        /// Responds to parent notifications. Refresh re-resolves references on a partial refresh or
        /// while they are in error. A property change re-sets any row reference naming that
        /// property. A table or column change re-resolves the binding under Scope2 or copies the
        /// live names under Scope1. Every other notification is ignored.
        /// </summary>
        private class ChildChangeListener : IParentChangeListener
        {
            public ChildChangeListener(TableColumnValue owner)
            {
                this.owner = owner;
            }

            private readonly TableColumnValue owner;

            public void Refresh(RefreshReason reason)
            {
                if (reason == RefreshReason.Partial || owner.GetColumnReferenceError() != null)
                {
                    owner.UpdateColumnBinding();
                }
                if (reason == RefreshReason.Partial || owner.startRow.GetReferenceError() != null)
                {
                    // Writing the displayed value back re-runs SetReference, re-resolving the name
                    // and refreshing the error flag and the cache.
                    owner.SetStartRow(owner.GetStartRow());
                }
                if (reason == RefreshReason.Partial || owner.endRow.GetReferenceError() != null)
                {
                    owner.SetEndRow(owner.GetEndRow());
                }
            }
            public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
            {
                if (scope == ChangeScope.Scope2)
                {
                    if (property == owner.startRow.GetReferencedColumn())
                    {
                        owner.SetStartRow(owner.GetStartRow());
                    }

                    if (property == owner.endRow.GetReferencedColumn())
                    {
                        owner.SetEndRow(owner.GetEndRow());
                    }
                }
            }

            public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow row, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectTableChange(BoundTable changedTable, ChangeScope scope)
            {
                if (scope == ChangeScope.Scope2 && changedTable == owner.table)
                {
                    owner.UpdateColumnBinding();
                }
                else if (scope == ChangeScope.Scope1 && changedTable == owner.table)
                {
                    // Copies the live table and column names into the stored text, so the
                    // reference that is saved matches what the bound objects are now called.
                    owner.columnReference = owner.GetColumnReference();
                    owner.OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
                }
            }

            public void UpdateForParentObjectTableColumnChange(BoundTable changedTable, PropertyDefinition changedColumn, ChangeScope scope)
            {
                // Reacts only when the changed column is the bound column of the bound table.
                if (scope == ChangeScope.Scope2 && changedTable == owner.table && changedColumn == owner.column)
                {
                    owner.UpdateColumnBinding();
                }
                else if (scope == ChangeScope.Scope1 && changedTable == owner.table && changedColumn == owner.column)
                {
                    owner.columnReference = owner.GetColumnReference();
                    owner.OnPropertyChanged(PropertyNames<IItemDescriptor>.GetPropertyName(i => i.Summary));
                }
            }

            public void UpdateForParentObjectTableKeyChange(BoundTable changedTable, TableRow row, PropertyInstance key, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition schedule, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope scope)
            {
            }

            public void UpdateForParentElementFunctionHasDuplicateName(string name)
            {
            }


            public void UpdateForParentObjectLibraryDefinitionChange(ObjectDefinition definition, ChangeScope scope)
            {
            }

            public void CollectReferencedObjects(IReferenceCollector collector)
            {
            }
        }
    }
}
