/*
 * Nested helper types for BoundTable. DescriptorFilter decides which grid columns a table shows
 * and which it forces read-only, based on the import state, model visibility, editability and the
 * print license. BindingKey and its subclasses give equality keys for the value, status, expected
 * and within-bounds columns derived from each table target. The rest are small state-holding
 * classes whose methods serve as callbacks: they build export columns, write CSV headers and rows,
 * collect auto-complete choices, match bindings to an importer or exporter, and detect table
 * links. AttributeReader applies a table's stored XML attributes to its owner. The CSV writers
 * share one CsvRowWriter, so the separator state carries across the fields of a line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using App.Collections;
using App.Experiments;
using Bindings;
using Calendars;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Properties;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Resources2;
using Schedules;
using Dorvetec;
using Dorvetec.Engine.Tables;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using ValueProviders;
using Xml;
using DataTable2;
using ExportColumnInfo = ModelElements.GridDataExporter.ExportColumnInfo;
using ColumnSuffixes = ComponentExtensions.ColumnSuffixes;

namespace Tables
{
    internal partial class BoundTable : IAutoCompleteProvider, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
    {
        private partial class DescriptorFilter : InterceptingBindingList<TableRow>
        {
            /// <summary>
            /// Returns null to drop a column and otherwise wraps it in a ReadOnlyDescriptor. With
            /// the default importTable state, formatted, derived, percent, colour and plan columns
            /// are removed. With Active, raw value and default columns are removed, and hidden
            /// properties or states survive only under narrow conditions. For any other importTable
            /// value neither branch runs, and only the license check below applies.
            /// </summary>
            protected override PropertyDescriptor WrapDescriptor(PropertyDescriptor reference, DescriptorReason reason)
            {
                // Collects the reasons to force read-only. Each check below can only set this flag
                // and none clears it, so one reason is enough to lock the column.
                bool isNottoplevelsupported = false;
                if (importTable == default(ActiveState))
                {
                    if (reference is FormattedDoubleColumn || reference is FormattedStringColumn || reference is DerivedDoubleColumn || reference is PercentColumn || reference is ColorColumn || reference is PlanValueDescriptor || reference is PlanSuffixedViewDescriptor)
                    {
                        return null;
                    }
                }
                else if (importTable == ActiveState.Active)
                {
                    if (reference is DoubleValueColumn || reference is StringValueColumn || reference is DefaultValueDescriptor || reference is DefaultViewDescriptor)
                    {
                        return null;
                    }
                    // Property columns are filtered by model visibility and locked when the model
                    // says they cannot be edited.
                    if (reference is RowPropertyDescriptor propertyDescriptor2)
                    {
                        if (owner.GetModel().IsHiddenProperty(propertyDescriptor2.GetSource()))
                        {
                            // A hidden property is kept only if this filter already contains it
                            // and the reason is the default one. For example, a hidden property
                            // arriving for the first time is dropped whatever the reason.
                            if (!ContainsDescriptor(propertyDescriptor2) || reason != default(DescriptorReason))
                            {
                                return null;
                            }
                        }
                        if (!owner.GetModel().IsEditableProperty(propertyDescriptor2.GetSource()))
                        {
                            isNottoplevelsupported = true;
                        }
                        // When the table holds imported data with the default import mode and the
                        // default import type, the property is locked as well.
                        if (owner.HasImportData() && owner.ImportMode == default(TableImportMode) && owner.ImportType == default(TableImportType))
                        {
                            isNottoplevelsupported = true;
                        }
                    }
                    if (reference is PlanValueDescriptor propertyDescriptor3)
                    {
                        if (owner.GetModel().IsHiddenState(propertyDescriptor3.GetVariable()))
                        {
                            // Hidden states follow the same rule as hidden properties: keep the
                            // column only if it is already present and the reason is the default
                            // one.
                            if (!ContainsDescriptor(propertyDescriptor3) || reason != default(DescriptorReason))
                            {
                                return null;
                            }
                        }
                        // A plan value column that passes the visibility check is always read-only
                        // while the import state is Active.
                        isNottoplevelsupported = true;
                    }
                }
                // This check sits outside the import-state branches, so for every import state a
                // model that cannot print locks every surviving column.
                if (!Schedules.LicenseManager.Create(owner.GetModelInfo()).CanPrint())
                {
                    isNottoplevelsupported = true;
                }

                return new ReadOnlyDescriptor(reference, this, isNottoplevelsupported);
            }

            /// <summary>
            /// Adds the descriptor to the list on construction and removes it on Dispose, so
            /// wrapping it in a using block keeps it registered only for that scope. List.Remove
            /// drops only the first equal entry, so each registration needs its own Dispose.
            /// </summary>
            private class ListRegistration : IDisposable
            {
                private List<PropertyDescriptor> registry;
                private PropertyDescriptor descriptor;

                public ListRegistration(List<PropertyDescriptor> propertyDescriptorList, PropertyDescriptor propertyDescriptorToAdd)
                {
                    this.registry = propertyDescriptorList;
                    this.descriptor = propertyDescriptorToAdd;
                    registry.Add(descriptor);
                }

                public void Dispose()
                {
                    registry.Remove(descriptor);
                }
            }

            /// <summary>
            /// Wraps a descriptor and can only make it more restrictive: when forceReadOnly is set
            /// the column is read-only; otherwise the wrapped descriptor's own answer applies.
            /// </summary>
            private class ReadOnlyDescriptor : WrappedDescriptor
            {
                private bool forceReadOnly;

                public ReadOnlyDescriptor(PropertyDescriptor reference, DescriptorFilter configurationItemDescriptor, bool v)
                    : base(reference, configurationItemDescriptor)
                {
                    this.forceReadOnly = v;
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        if (forceReadOnly)
                        {
                            return true;
                        }
                        return base.IsReadOnly;
                    }
                }
            }

            /// <summary>
            /// Predicate object that matches descriptors by exact, case-sensitive name against the
            /// stored Descriptor. Descriptor must be assigned before MatchesName is called.
            /// </summary>
            private sealed class NameMatcher
            {
                public PropertyDescriptor Descriptor;

                internal bool MatchesName(PropertyDescriptor candidate)
                {
                    return candidate.Name == Descriptor.Name;
                }
            }
        }

        /// <summary>
        /// Pairs a table with the model run used for tracing, so both can be handed to a callback
        /// as one object.
        /// </summary>
        private class BindingContext
        {
            public BoundTable Table;
            public ModelRun Tracer;
        }

        /// <summary>
        /// Identifies one derived column of a table target. The display name is the target name
        /// plus PostFix. Equality and hashing use the target and IdentityPostFix instead, so a
        /// subclass can change its visible suffix without changing its identity.
        /// </summary>
        private abstract class BindingKey : IEquatable<BindingKey>
        {
            private readonly TableTarget binding;

            public abstract string PostFix { get; }

            public TableTarget GetBinding()
            {
                return binding;
            }

            public BindingKey(TableTarget target)
            {
                binding = target;
            }

            public virtual string IdentityPostFix
            {
                get
                {
                    return PostFix;
                }
            }

            public string GetDisplayName()
            {
                return GetBinding().Name + PostFix;
            }

            public bool Equals(BindingKey exportColumn)
            {
                // Two keys are equal only when they refer to the same target, by the target's ==
                // comparison, and have the same identity suffix; keys of different subclasses with
                // equal suffixes would also compare equal.
                if (GetBinding() == exportColumn.GetBinding())
                {
                    return IdentityPostFix == exportColumn.IdentityPostFix;
                }
                return false;
            }

            public override bool Equals(object exportColumn)
            {
                BindingKey other = exportColumn as BindingKey;
                return other != null && Equals(other);
            }

            public override int GetHashCode()
            {
                // Combines the target's hash and the identity suffix's hash, so keys that Equals
                // treats as equal always hash alike. unchecked lets the multiplications wrap on
                // overflow instead of throwing.
                return unchecked((((1173564684 * -1521134295) + EqualityComparer<TableTarget>.Default.GetHashCode(GetBinding())) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(IdentityPostFix));
            }
        }

        /// <summary>
        /// Key for a target's value column; its suffix comes from ConfigurationColumnNames, and the
        /// static ValueSuffix is reused when export column names are built.
        /// </summary>
        private class ImportPart : BindingKey
        {
            public ImportPart(TableTarget target)
                : base(target)
            {
            }

            public override string PostFix
            {
                get
                {
                    return ValueSuffix();
                }
            }

            public static string ValueSuffix()
            {
                return ConfigurationColumnNames.GetValueColumnName();
            }
        }

        /// <summary>
        /// Key for a target's status column, with the status suffix from ConfigurationColumnNames.
        /// </summary>
        private class ExportPart : BindingKey
        {
            public ExportPart(TableTarget target)
                : base(target)
            {
            }

            public override string PostFix
            {
                get
                {
                    return StatusSuffix();
                }
            }

            public static string StatusSuffix()
            {
                return ConfigurationColumnNames.GetStatusColumnName();
            }
        }

        /// <summary>
        /// Key for a target's expected-value column, with the expected suffix from
        /// ConfigurationColumnNames.
        /// </summary>
        private class ProviderPart : BindingKey
        {
            public ProviderPart(TableTarget target)
                : base(target)
            {
            }

            public override string PostFix
            {
                get
                {
                    return ExpectedSuffix();
                }
            }

            public static string ExpectedSuffix()
            {
                return ConfigurationColumnNames.GetExpectedColumnName();
            }
        }

        /// <summary>
        /// Key for a target's within-bounds probability column. Its display suffix depends on the
        /// target's within-bounds label and text, but its identity suffix is fixed. Keys for the
        /// same target therefore stay equal after the label changes.
        /// </summary>
        private class KeyColumn : BindingKey
        {
            public KeyColumn(TableTarget target)
                : base(target)
            {
            }

            public override string PostFix
            {
                get
                {
                    return WithinBoundsSuffix(GetBinding());
                }
            }

            public override string IdentityPostFix
            {
                get
                {
                    return "_WithinBoundsProbability";
                }
            }

            public static string WithinBoundsSuffix(TableTarget target)
            {
                // Passes whether a label is set together with the target's within-bounds text, so
                // the column name can reflect a custom label.
                return ConfigurationColumnNames.GetProbabilityColumnName(target.WithinBoundsLabel != null, target.GetWithinBoundsText());
            }
        }

        /// <summary>
        /// Yields one integer per source list, counting from zero. For example, three lists yield
        /// 0, 1 and 2; the lists' contents are never read. SourceLists must be assigned before
        /// enumeration.
        /// </summary>
        private sealed class FlattenedEnumerator : IEnumerable<object>
        {
            public List<List<object>> SourceLists;

            public IEnumerator<object> GetEnumerator()
            {
                int index = 0;
                foreach (List<object> sourceList in SourceLists)
                {
                    yield return index;
                    index++;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// A single shared instance whose methods match the signatures of the static delegate
        /// fields, so those fields can hold delegates bound to Instance.
        /// </summary>
        private sealed class BindingDelegateCache
        {
            public static Action<TableKeyProperty> RemoveGroupEntry;
            public static Action<TableIndexProperty> RemoveOwnerEntry;
            public static Func<NamedDataBinding, bool> HasLinkedItem;
            public static Func<NamedDataBinding, ImporterItem> LinkedItemOf;
            public static Func<NamedDataBinding, bool> HasAssignedItem;
            public static Func<NamedDataBinding, ImporterItem> AssignedItemOf;
            public static Action<PropertyDefinition> NotifyPropertyRemoved;
            public static Action<StateVariableDefinition> NotifyStateRemoved;
            public static Action<PropertyDefinition> NotifyPropertyInserted;
            public static Action<StateVariableDefinition> NotifyStateInserted;
            public static Action<ModelRun, Definitions.TokenRunSpace2, ScopeKind, string> TraceRemoved;
            public static Action<ModelRun, Definitions.TokenRunSpace2, ScopeKind, string> TraceInserted;
            public static Func<int, bool> NoIndexPredicate;
            public static Func<Experiment2, IEnumerable<ScenarioInstance>> ListRecordItems;
            public static Func<Experiment2, IEnumerable<ScenarioInstance>> ListRecordItemsCopy;
            public static Func<int, TableBinder, Dictionary<string, TableRow>> BuildNameIndex;

            public static readonly BindingDelegateCache Instance = new BindingDelegateCache();

            /// <summary>
            /// Asks the property's key table to refresh the descriptor for this property. A null
            /// property or a property without a key table is ignored.
            /// </summary>
            internal void RemoveFromGroup(TableKeyProperty property)
            {
                if (property != null && property.KeyTable != null)
                {
                    property.KeyTable.UpdateColumnDescriptor(property);
                }
            }

            /// <summary>
            /// Same pattern as RemoveFromGroup, but it asks the key table to refresh its pair
            /// descriptors for an index property.
            /// </summary>
            internal void RemoveFromOwner(TableIndexProperty property)
            {
                if (property != null && property.KeyTable != null)
                {
                    property.KeyTable.UpdatePairDescriptors(property);
                }
            }

            /// <summary>
            /// A binding counts as linked, and as assigned, whenever its Connector is set; the item
            /// getters return that same Connector.
            /// </summary>
            internal bool IsLinked(NamedDataBinding binding)
            {
                return binding.Connector != null;
            }

            internal ImporterItem GetLinkedItem(NamedDataBinding binding)
            {
                return binding.Connector;
            }

            internal bool IsAssigned(NamedDataBinding binding)
            {
                return binding.Connector != null;
            }

            internal ImporterItem GetAssigned(NamedDataBinding binding)
            {
                return binding.Connector;
            }

            internal void OnPropertyRemoved(PropertyDefinition property)
            {
                property.NotifyPropertyRemoved();
            }

            internal void OnStateRemoved(StateVariableDefinition state)
            {
                state.NotifyStateRemoved();
            }

            internal void OnPropertyInserted(PropertyDefinition property)
            {
                property.NotifyPropertyInserted();
            }

            internal void OnStateInserted(StateVariableDefinition state)
            {
                state.NotifyStateInserted();
            }

            /// <summary>
            /// Removal and insertion tracing both forward to the run's trace method; with a null
            /// run nothing is traced.
            /// </summary>
            internal void TraceRemoval(ModelRun run, Definitions.TokenRunSpace2 token, ScopeKind scope, string text)
            {
                run?.traceMethod(token, scope, text);
            }

            internal void TraceInsertion(ModelRun run, Definitions.TokenRunSpace2 token, ScopeKind scope, string text)
            {
                run?.traceMethod(token, scope, text);
            }

            /// <summary>
            /// -1 is the value treated as "no index".
            /// </summary>
            internal bool IsNoIndex(int index)
            {
                return index == -1;
            }

            /// <summary>
            /// Keeps only the ScenarioInstance entries of the experiment's instances. The result is
            /// lazy, so each enumeration reads GetInstances again.
            /// </summary>
            internal IEnumerable<ScenarioInstance> ListRecords(Experiment2 experiment)
            {
                return experiment.GetInstances().OfType<ScenarioInstance>();
            }

            internal IEnumerable<ScenarioInstance> ListRecordsCopy(Experiment2 experiment)
            {
                return experiment.GetInstances().OfType<ScenarioInstance>();
            }

            /// <summary>
            /// Maps each row's text in the given column to the row, ignoring case. When keys
            /// repeat, the later row wins: rows with "A" and then "a" leave one entry pointing to
            /// the second row. A null cell value makes the dictionary indexer throw.
            /// </summary>
            internal Dictionary<string, TableRow> BuildIndex(int columnIndex, TableBinder binder)
            {
                Dictionary<string, TableRow> index = new Dictionary<string, TableRow>(ComponentExtensions.StringExtensions.IgnoreCaseComparer());
                foreach (TableRow row in binder.Rows)
                {
                    string key = row[columnIndex].Value;
                    index[key] = row;
                }
                return index;
            }
        }

        /// <summary>
        /// Finds the row index that an index-typed state points to in its key table, using Resolver
        /// within Scope. It returns null when the state is not a TableIndexProperty, has no key
        /// table, Resolver is null (treated as Missing), or the lookup misses.
        /// </summary>
        private sealed class OwnerLookup
        {
            public RunSpaceTableCache Resolver;
            public ObjectRunSpace Scope;

            internal int? FindOwnerIndex(StateVariableDefinition state)
            {
                TableIndexProperty indexProperty = state as TableIndexProperty;
                if (indexProperty != null && indexProperty.KeyTable != null)
                {
                    LookupResult result = Resolver?.Locate(indexProperty.KeyTable, null, Scope, null) ?? LookupResult.Missing;
                    if (!result.IsMissing())
                    {
                        return result.Index;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Has the trace callback signature but keeps only the text, adding it as a line to Output.
        /// </summary>
        private sealed class TextSink
        {
            public StringBuilder Output;

            internal void WriteLine(ModelRun run, Definitions.TokenRunSpace2 token, ScopeKind scope, string text)
            {
                Output.AppendLine(text);
            }
        }

        /// <summary>
        /// Builds the export column description for one state. It starts from CurrentValue, its
        /// text and TableType, then overrides value, text or type for particular kinds of state.
        /// </summary>
        private sealed class ColumnBuilder
        {
            public TableExportReason ExportReason;
            public BoundTable Table;

            internal ExportColumnInfo BuildColumn(StateVariableDefinition state)
            {
                object value = state.CurrentValue;
                string text = value.ToString();
                Type dataType = state.TableType;
                // String states and conveyor elements export a stored value in place of the
                // current value.
                if (state is StringStateDefinition stringState)
                {
                    value = stringState.GetAutoCompleteGroup();
                    text = stringState.GetAutoCompleteGroup();
                }
                else if (state is ConveyorElement conveyor)
                {
                    value = conveyor.InitialStateValue;
                    text = conveyor.InitialStateValue;
                }
                else if (state is TimeOffset || state is ElementTypeGridItem || state is ServerElement)
                {
                    // These kinds of state export an empty value and empty text.
                    value = string.Empty;
                    text = string.Empty;
                }
                else if (state is TableIndexProperty indexProperty)
                {
                    value = null;
                    text = null;
                    // An index property exports no value; its column type follows the key column's
                    // native type, or string when there is no key column.
                    dataType = indexProperty.KeyColumn?.NativeObjectType ?? typeof(string);
                }
                else if (state.DataType == NumericDataType.Boolean)
                {
                    // A boolean is true only for a value in units above zero: 0.5 gives true,
                    // while 0 and -1 give false.
                    bool booleanValue = state.GetValueInUnits() > 0d;
                    value = booleanValue;
                    text = booleanValue.ToString();
                }
                else if (state.DataType == NumericDataType.DateTime)
                {
                    DateTime? dateValue = state.GetInitialDateTime();
                    value = dateValue;
                    text = dateValue.ToString();
                }
                else if (state.DataType == NumericDataType.Integer)
                {
                    int integerValue = (int)state.CurrentValue;
                    value = integerValue;
                    text = integerValue.ToString();
                }
                // The column kind depends on whether the export reason includes data; the key flag
                // comes from whether the model treats the state as a key.
                if (!GridDataExporter.ShouldExportData(ExportReason))
                {
                    return new ExportColumnInfo(state.Name, state.DisplayName, dataType, (GridDataExportColumnType)2, Table.GetModel().IsKeyState(state), value, text);
                }
                return new ExportColumnInfo(state.Name, state.DisplayName, dataType, (GridDataExportColumnType)3, Table.GetModel().IsKeyState(state), value, text);
            }
        }

        private sealed class ColumnEnumerator
        {
            public TableExportReason ExportReason;

            /// <summary>
            /// Yields the columns derived from one target. The value and status columns always
            /// appear; the expected and within-bounds columns are added only when ShouldExportData
            /// holds for the ExportReason field. For example, a target named Cost exporting data
            /// gives four columns named Cost plus the value, status, expected and within-bounds
            /// suffixes.
            /// </summary>
            internal IEnumerable<ExportColumnInfo> EnumerateColumns(TableTarget target, TableExportReason exportReason)
            {
                // The value and expected columns take their type from the target's data format,
                // with double for any format not listed. The within-bounds column is always double
                // and the status column always string.
                Type dataType = typeof(double);
                switch (target.GetDataFormat())
                {
                    case TargetExpressionDataFormat.Boolean:
                        dataType = typeof(bool);
                        break;
                    case TargetExpressionDataFormat.DateTime:
                        dataType = typeof(DateTime);
                        break;
                    case TargetExpressionDataFormat.Integer:
                        dataType = typeof(int);
                        break;
                }
                yield return new ExportColumnInfo(target.Name + ImportPart.ValueSuffix(), target.Name + ImportPart.ValueSuffix(), dataType, GridDataExporter.ShouldExportData(ExportReason) ? (GridDataExportColumnType)7 : (GridDataExportColumnType)5, false, 0, "0");
                yield return new ExportColumnInfo(target.Name + ExportPart.StatusSuffix(), target.Name + ExportPart.StatusSuffix(), typeof(string), GridDataExporter.ShouldExportData(ExportReason) ? (GridDataExportColumnType)8 : (GridDataExportColumnType)6, false, string.Empty, string.Empty);
                if (GridDataExporter.ShouldExportData(ExportReason))
                {
                    yield return new ExportColumnInfo(target.Name + ProviderPart.ExpectedSuffix(), target.Name + ProviderPart.ExpectedSuffix(), dataType, (GridDataExportColumnType)9, false, 0, "0");
                    yield return new ExportColumnInfo(target.Name + KeyColumn.WithinBoundsSuffix(target), target.Name + KeyColumn.WithinBoundsSuffix(target), typeof(double), (GridDataExportColumnType)10, false, 0, "0");
                }
            }

            /// <summary>
            /// Uses the ExportReason held by this instance, so the method fits a single-argument
            /// callback.
            /// </summary>
            internal IEnumerable<ExportColumnInfo> EnumerateDefaultColumns(TableTarget target)
            {
                return EnumerateColumns(target, ExportReason);
            }
        }

        /// <summary>
        /// Appends auto-complete choices to the shared Choices list, which must be assigned first.
        /// </summary>
        private sealed class AutoCompleteCollector
        {
            public List<AutoCompleteChoice> Choices;

            internal void CollectState(StateVariableDefinition state)
            {
                // States are offered only when they are statistics or carry statistic variables or
                // functions. The preferred and marked flags record which of the two applies.
                if (state.IsStatisticVariable() || state.HasStatisticVariablesOrFunctions)
                {
                    AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteGroup(), state.Description, null);
                    choice.SetPreferred(state.IsStatisticVariable());
                    choice.SetMarked(state.HasStatisticVariablesOrFunctions);
                    Choices.Add(choice);
                }
            }

            /// <summary>
            /// Properties, and states passed to CollectStateChoice, are always added with both
            /// flags set.
            /// </summary>
            internal void CollectProperty(PropertyDefinition property)
            {
                AutoCompleteChoice choice = new AutoCompleteChoice(property.Name, AutoCompleteChoiceType.Property, 0, property.Description, null);
                choice.SetPreferred(true);
                choice.SetMarked(true);
                Choices.Add(choice);
            }

            internal void CollectStateChoice(StateVariableDefinition state)
            {
                AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteGroup(), state.Description, null);
                choice.SetPreferred(true);
                choice.SetMarked(true);
                Choices.Add(choice);
            }
        }

        /// <summary>
        /// Writes CSV fields with Separator. HasWritten stays true after the first field, so every
        /// later field gets a leading separator; a line starts without one only when HasWritten is
        /// false. ValueIndex selects which row's values WriteValue reads.
        /// </summary>
        private sealed class CsvRowWriter
        {
            public bool HasWritten;
            public StreamWriter Writer;
            public char Separator;
            public bool UseExtendedNames;
            public BoundTable Table;
            public int ValueIndex;
            public Action<StateVariableDefinition> RowCallback;

            /// <summary>
            /// Property, state and binding writers produce header cells, using each name as the
            /// field text.
            /// </summary>
            internal void WriteProperty(PropertyDefinition property)
            {
                if (HasWritten)
                {
                    Writer.Write(Separator);
                }
                HasWritten = true;
                Writer.Write(Support.StringExtensions.ToCsvField(property.Name, Separator));
            }

            internal void WriteState(StateVariableDefinition state)
            {
                if (HasWritten)
                {
                    Writer.Write(Separator);
                }
                HasWritten = true;
                Writer.Write(Support.StringExtensions.ToCsvField(state.Name, Separator));
            }

            /// <summary>
            /// Writes a target's header cells as "Target" plus the name plus a suffix. The simple
            /// layout gives two fields (value and status); the extended layout gives four (plan
            /// value, plan status, risk average and risk probability). For a target named Cost the
            /// simple layout writes TargetCost with the value suffix, then TargetCost with the
            /// status suffix.
            /// </summary>
            internal void WriteBinding(TableTarget target)
            {
                if (HasWritten)
                {
                    Writer.Write(Separator);
                }
                HasWritten = true;
                if (!UseExtendedNames)
                {
                    Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.ValueSuffix, Separator));
                    Writer.Write(Separator);
                    Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.StatusSuffix, Separator));
                    return;
                }
                Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.PlanValueSuffix, Separator));
                Writer.Write(Separator);
                Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.PlanStatusSuffix, Separator));
                Writer.Write(Separator);
                Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.RiskAverageSuffix, Separator));
                Writer.Write(Separator);
                Writer.Write(Support.StringExtensions.ToCsvField("Target" + target.Name + ColumnSuffixes.RiskProbabilitySuffix, Separator));
            }

            /// <summary>
            /// Writes one state's cell for row ValueIndex, taking the plan value in extended mode
            /// and the interactive value otherwise. Index property values are converted to their
            /// display form, and a null value becomes an empty field.
            /// </summary>
            internal void WriteValue(StateVariableDefinition state)
            {
                object value = null;
                if (UseExtendedNames)
                {
                    value = Table.GetChangeTracker().GetPlanValue(ValueIndex, state);
                }
                else
                {
                    value = Table.GetChangeTracker().GetInteractiveValue(ValueIndex, state);
                }
                TableIndexProperty indexProperty = state as TableIndexProperty;
                if (indexProperty != null && value != null)
                {
                    value = indexProperty.ConvertToDisplay(value);
                }
                string text = value != null ? value.ToString() : string.Empty;
                if (HasWritten)
                {
                    Writer.Write(Separator);
                }
                HasWritten = true;
                Writer.Write(Support.StringExtensions.ToCsvField(text, Separator));
            }
        }

        /// <summary>
        /// Writes one row's results for a target in the same field order WriteBinding used for the
        /// header. It shares the CsvRowWriter's HasWritten flag so separators continue across the
        /// line.
        /// </summary>
        private sealed class BindingDetailWriter
        {
            public TableRow Row;
            public CsvRowWriter RowWriter;

            internal void WriteBindingDetails(TableTarget target)
            {
                TargetResult result = RowWriter.Table.GetBindingHub().GetResult(Row.RowIndex, target);
                if (!RowWriter.UseExtendedNames)
                {
                    if (RowWriter.HasWritten)
                    {
                        RowWriter.Writer.Write(RowWriter.Separator);
                    }
                    RowWriter.HasWritten = true;
                    // A missing target value becomes an empty field instead of failing.
                    RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(target.GetTargetValue(result.InteractiveValue)?.ToString() ?? string.Empty, RowWriter.Separator));
                    RowWriter.Writer.Write(RowWriter.Separator);
                    RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(result.InteractiveStatus, RowWriter.Separator));
                    return;
                }
                if (RowWriter.HasWritten)
                {
                    RowWriter.Writer.Write(RowWriter.Separator);
                }
                RowWriter.HasWritten = true;
                RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(target.GetTargetValue(result.PlanValue)?.ToString() ?? string.Empty, RowWriter.Separator));
                RowWriter.Writer.Write(RowWriter.Separator);
                RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(result.PlanStatus, RowWriter.Separator));
                RowWriter.Writer.Write(RowWriter.Separator);
                RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(target.GetTargetValue(result.Mean)?.ToString() ?? string.Empty, RowWriter.Separator));
                RowWriter.Writer.Write(RowWriter.Separator);
                // The in-bounds confidence is computed for the target's own confidence interval
                // type and written as text.
                RowWriter.Writer.Write(Support.StringExtensions.ToCsvField(result.ComputeInBoundsConfidence(target.GetConfidenceIntervalType()).ToString(), RowWriter.Separator));
            }
        }

        /// <summary>
        /// Reports an import type change for each property passed in, wrapping the property in a
        /// new RowPropertyDescriptor with the stored from and to types.
        /// </summary>
        private sealed class TypeImportInvoker
        {
            public BoundTable Table;
            public TableImportType FromType;
            public TableImportType ToType;

            internal void InvokeTypeAction(PropertyDefinition property)
            {
                Table.importTypeChanged(new RowPropertyDescriptor(property), FromType, ToType);
            }
        }

        /// <summary>
        /// Same as TypeImportInvoker, but it reports an import mode change for each property.
        /// </summary>
        private sealed class ModeImportInvoker
        {
            public BoundTable Table;
            public TableImportMode FromMode;
            public TableImportMode ToMode;

            internal void InvokeModeAction(PropertyDefinition property)
            {
                Table.importModeChanged(new RowPropertyDescriptor(property), FromMode, ToMode);
            }
        }

        /// <summary>
        /// Matches bindings whose Connector is the stored importer. The cast to object forces a
        /// reference comparison, so any == overload on the connector type is bypassed.
        /// </summary>
        private sealed class ItemMatcherI
        {
            public GridDataImporter Importer;

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Importer;
            }
        }

        /// <summary>
        /// Matches bindings whose Connector is the stored exporter, by reference.
        /// </summary>
        private sealed class ExportBindingFilter
        {
            public GridDataExporter Exporter;

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Exporter;
            }
        }

        private sealed class ImportBindingFinder
        {
            public GridDataImporter Importer;

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Importer;
            }
        }

        private sealed class ExportBindingFinder
        {
            public GridDataExporter Exporter;

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Exporter;
            }
        }

        /// <summary>
        /// Offers two predicates: an exact, case-sensitive name match against the importer's name,
        /// and a reference match against the importer itself.
        /// </summary>
        private sealed class ImportBindingRemover
        {
            public GridDataImporter Importer;

            internal bool MatchesName(NamedDataBinding binding)
            {
                return binding.Name == Importer.Name;
            }

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Importer;
            }
        }

        /// <summary>
        /// Export counterpart of ImportBindingRemover: an exact name match or a reference match
        /// against the exporter.
        /// </summary>
        private sealed class ExportBindingRemover
        {
            public GridDataExporter Exporter;

            internal bool MatchesName(NamedDataBinding binding)
            {
                return binding.Name == Exporter.Name;
            }

            internal bool MatchesItem(NamedDataBinding binding)
            {
                return (object)binding.Connector == Exporter;
            }
        }

        /// <summary>
        /// Matches bindings by exact, case-sensitive name.
        /// </summary>
        private sealed class NameMatcherW
        {
            public string Name;

            internal bool MatchesName(NamedDataBinding binding)
            {
                return binding.Name == Name;
            }
        }

        /// <summary>
        /// Sets Found when a key or index property points to Table or to a table that depends on
        /// it. Found is never reset, so after a run of calls it shows whether any item matched.
        /// </summary>
        private sealed class LinkMarker
        {
            public BoundTable Table;
            public bool Found;

            internal void MarkIfLinked(PropertyDefinition property)
            {
                TableKeyProperty keyProperty = property as TableKeyProperty;
                if (keyProperty != null && keyProperty.KeyTable != null)
                {
                    if (keyProperty.KeyTable == Table || keyProperty.KeyTable.DependsOn(Table))
                    {
                        Found = true;
                    }
                }
            }

            internal void MarkIfLinkedState(StateVariableDefinition state)
            {
                TableIndexProperty indexProperty = state as TableIndexProperty;
                if (indexProperty != null && indexProperty.KeyTable != null)
                {
                    if (indexProperty.KeyTable == Table || indexProperty.KeyTable.DependsOn(Table))
                    {
                        Found = true;
                    }
                }
            }
        }

        private sealed partial class AttributeReader
        {
            public BoundTable Owner;
            public XmlReadContext Context;
            public XmlReader Reader;
            public Action<bool> SetOutputOnly;
            public Action<bool> SetPersistBetweenRuns;
            public Action<KeepValuesBetweenRunsOption> SetKeepValues;
            public Action<bool> SetTimeIndexed;
            public Action<DateTime> SetTimeIndexedStart;
            public Action<int> SetTimeIndexedIntervalSize;
            public Action<string> SetIntervalType;
            public Action<string> SetIntervalProcess;
            public Action<DateTime> SetLastImportTime;

            /// <summary>
            /// Applies stored attributes to Owner. Name, Description and Category are read from the
            /// reader passed in; the remaining attributes are read from the Reader field. An empty
            /// Name, or one equal to the current name ignoring case, leaves the name unchanged, and
            /// empty Description or Category values are skipped.
            /// </summary>
            internal void ReadAttributes(XmlReader reader)
            {
                string attribute = reader.GetAttribute("Name");
                if (!string.IsNullOrEmpty(attribute) && !ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(Owner.Name, attribute))
                {
                    // Asks the parent for a name that does not clash; with no parent the stored
                    // name is used as is. For example, pasting a table named Orders beside an
                    // existing Orders takes the parent's unique name.
                    string uniqueName = Owner.Parent?.GetUniqueName(attribute, false) ?? attribute;
                    if (Context.GetImportMode() == XmlReadContext.ImportMode.Paste && Owner.Parent != null)
                    {
                        Owner.Name = uniqueName;
                    }
                    else
                    {
                        // On a normal load the name is replaced only when it clashes with an
                        // object placed in the model, and a warning records the change. Otherwise
                        // the stored name is kept as written.
                        if (attribute != uniqueName && Owner.Parent?.FindFirstModelObject(attribute) != null)
                        {
                            Context.AddWarning(string.Format(ResourceStrings.LoadWarningTableNameNotUnique(), attribute, uniqueName), null);
                            Owner.Name = uniqueName;
                        }
                        else
                        {
                            Owner.Name = attribute;
                        }
                    }
                }
                string attribute2 = reader.GetAttribute("Description");
                if (!string.IsNullOrEmpty(attribute2))
                {
                    Owner.Description = attribute2;
                }
                string attribute3 = reader.GetAttribute("Category");
                if (!string.IsNullOrEmpty(attribute3))
                {
                    Owner.Category = attribute3;
                }
                // ??= stores each callback in its field on first use, so later reads reuse the
                // same delegate.
                XmlFormatter.ReadBoolAttribute(Reader, "OutputOnly", SetOutputOnly ??= ApplyOutputOnly);
                // Run-persistence options are read only for editable models and time-indexing
                // options only for non-editable ones. KeepValuesBetweenRuns is read after
                // PersistBetweenRuns, so when both are present the second one decides the option.
                if (Owner.IsModelEditable())
                {
                    XmlFormatter.ReadBoolAttribute(Reader, "PersistBetweenRuns", SetPersistBetweenRuns ??= ApplyPersistBetweenRuns);
                    XmlFormatter.ReadBoolAttribute<KeepValuesBetweenRunsOption>(Reader, "KeepValuesBetweenRuns", SetKeepValues ??= ApplyKeepValues);
                }
                if (!Owner.IsModelEditable())
                {
                    XmlFormatter.ReadBoolAttribute(Reader, "TimeIndexed", SetTimeIndexed ??= ApplyTimeIndexed);
                    XmlFormatter.ReadBoolAttribute(Reader, "TimeIndexedStartTime", SetTimeIndexedStart ??= ApplyTimeIndexedStart);
                    XmlFormatter.ReadBoolAttribute(Reader, "TimeIndexedIntervalSize", SetTimeIndexedIntervalSize ??= SetIntervalSize);
                    XmlFormatter.ReadBoolAttribute(Reader, "TimeIndexedIntervalType", SetIntervalType ??= SetIntervalUnitSubType);
                    XmlFormatter.ReadBoolAttribute(Reader, "TimeIndexedIntervalProcessName", SetIntervalProcess ??= SetIntervalProcessName);
                }
                XmlFormatter.ReadRoundTripDateTimeAttribute(Reader, "LastImportTimeUTC", SetLastImportTime ??= SetLimitDate);
            }

            /// <summary>
            /// Only a true value has an effect; false leaves the model as it is.
            /// </summary>
            internal void ApplyOutputOnly(bool arg)
            {
                if (arg)
                {
                    Owner.GetModel().MarkOutputOnly();
                }
            }

            /// <summary>
            /// Maps the older boolean onto the keep-values option: true gives Always, false gives
            /// Never.
            /// </summary>
            internal void ApplyPersistBetweenRuns(bool arg)
            {
                Owner.SetKeepValuesOption(arg ? KeepValuesBetweenRunsOption.Always : KeepValuesBetweenRunsOption.Never);
            }

            internal void ApplyKeepValues(KeepValuesBetweenRunsOption arg)
            {
                Owner.SetKeepValuesOption(arg);
            }

            internal void ApplyTimeIndexed(bool arg)
            {
                Owner.TimeIndexed = arg;
            }

            internal void ApplyTimeIndexedStart(DateTime arg)
            {
                Owner.TimeIndexedStartTime = arg;
            }
        }
    }
}
