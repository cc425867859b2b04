/*
 * Connects a bound table to simulation runs and to grid export, and holds the property-grid
 * accessors for its settings. At run start, ProcessRows records each row on the run-space objects
 * that its auto row-reference cells resolve to. If the table is time-indexed, it also schedules a
 * repeating calendar event whose callback runs the table's process entry once per interval. For
 * export, GetColumns lists the column definitions, then the state variables, then four computed
 * parts per target. The cell methods map a column index back through that same order, so these
 * methods must agree on it. Key lookups go through a per-column row index that is built lazily and
 * cached until ClearCachedColumn drops it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AddInLoading;
using Allocation;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Resources2;
using Schedules;
using Scheduling;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using Textures;
using ValueProviders;
using DataTable2;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ElementPropertyInstance = LogExpressions.ElementPropertyInstance;
using StepSequence = Definitions.StepSequence;

namespace Tables
{
	internal partial class BoundTable : IAutoCompleteProvider, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, System.Collections.IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
	{
		/// <summary>
		/// Only columns whose definitions the model marks as auto-setting a row reference take
		/// part. For each such column, every row's cell is resolved in the run space, and the row
		/// index is recorded in the resolved object's tableRowReferences. A cell that does not
		/// resolve is skipped through the null-conditional call.
		/// </summary>
		internal void ProcessRows(ObjectRunSpace runSpace)
		{
			using (List<PropertyDefinition>.Enumerator properties = GetModel().GetColumnDefinitions().GetDefinitionCursor())
			{
				while (properties.MoveNext())
				{
					PropertyDefinition propertyDefinition = properties.Current;
					// Columns that do not auto-set row references are skipped before any row is
					// read.
					if (!GetModel().AutoSetsRowReference(propertyDefinition))
					{
						continue;
					}
					foreach (TableRow dataRow in GetTableInfo().Rows)
					{
						PropertyInstance propertyData = dataRow[propertyDefinition.PropertyIndex];
						ElementPropertyInstance taskSequenceProperty = propertyData as ElementPropertyInstance;
						if (taskSequenceProperty != null)
						{
							ElementRunSpace elementRunSpace = global::Properties.ElementResolver.ResolveSpecificElementInRunSpace<ElementRunSpace>(runSpace, taskSequenceProperty, runSpace, false, true);
							elementRunSpace?.tableRowReferences.FormatTable(this, runSpace, (FenceToken)dataRow.RowIndex, null);
							// The continue keeps an element cell from also being tested as a
							// CollectionArgument below.
							continue;
						}
						CollectionArgument ent = propertyData as CollectionArgument;
						if (ent == null)
						{
							continue;
						}
						ObjectRunSpace objectRunSpace = global::Properties.ElementResolver.ResolveSpecificElementInRunSpace<ObjectRunSpace>(runSpace, ent, runSpace, false, true);
						objectRunSpace?.tableRowReferences.FormatTable(this, runSpace, (FenceToken)dataRow.RowIndex, null);
						PopulationAgent agent = objectRunSpace as PopulationAgent;
						// A non-agent object reaches here as null, and the ?? false treats it like
						// an agent that is not a static population parent, so both are skipped.
						if (!(agent?.IsAgentPopulationStaticParent ?? false))
						{
							continue;
						}
						// Each agent in the static parent's population also receives the same row
						// index, so every member sees the row, not only the parent.
						using var agents = agent.GetDisplayPath().Agents.GetListEnumerator();
						while (agents.MoveNext())
						{
							agents.CurrentItem.tableRowReferences.FormatTable(this, runSpace, (FenceToken)dataRow.RowIndex, null);
						}
					}
				}
			}
			// The time-indexed schedule is set up once, after all row references have been
			// recorded.
			if (TimeIndexed)
			{
				ModelRun scenario = ((ElementRunSpace)runSpace).GetRunContext();
				// This is the gap in hours from the run's current clock time to the configured
				// start time. It is negative when the start time lies before the current time.
				double delay = (TimeIndexedStartTime - scenario.Clock().CurrentTime()).TotalHours;
				if (delay < 0.0)
				{
					// The interval size is converted with the run's unit conversions, so it
					// follows the chosen time unit.
					double interval = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, (ICurrencyAware)scenario.UnitConversions(), TimeIndexedIntervalSize);
					if (interval > 0.0)
					{
						// Whole intervals are added until the delay is no longer negative, which
						// lands the first event on the first interval boundary at or after the
						// current time. For example, a delay of -2.5 with an interval of 1.0 steps
						// through -1.5 and -0.5 to 0.5.
						while (delay < 0.0)
						{
							delay += interval;
						}
					}
					else
					{
						// With an interval of zero or less, the loop above could never leave the
						// negative range, so a start time in the past is reported as an error
						// instead.
						throw new DorvetecRuntimeException(string.Format("The Start Time of table '{0}' is before the start time of the simulation.", Name));
					}
				}
				// The event is rented from the run's pool and carries the table and the run in its
				// BindingContext payload. OnTimeIndexedEvent reads both back from that payload
				// when the event fires.
				CalendarEvent calendarEvent = scenario.GetEventPool().Rent();
				calendarEvent.SetActive(false);
				calendarEvent.SetCallback(OnTimeIndexedEvent);
				calendarEvent.SetPayload(new BindingContext
				{
					Table = this,
					Tracer = scenario
				});
				calendarEvent.SetPriority(delay);
				scenario.Clock().Schedule(calendarEvent);
			}
		}

		/// <summary>
		/// Runs the table's process entry for the run's site-objects run space, if the table has
		/// one, and then reschedules the same event instance. The event repeats only while
		/// TimeIndexed stays true. Once it is false, the event is not scheduled again and the
		/// repetition ends.
		/// </summary>
		private void OnTimeIndexedEvent(CalendarEvent calendarEvent)
		{
			BindingContext context = calendarEvent.Payload() as BindingContext;
			if (context.Table.TimeIndexed)
			{
				StepSequence stepSequence = context.Table.GetProcessEntry((ObjectRunSpace)context.Tracer.SiteObjectsRunSpace());
				stepSequence?.ExecuteEntity((ObjectRunSpace)context.Tracer.SiteObjectsRunSpace(), null, null, null, null, default(ColumnValue), false, false);
				// The next firing is set to the current hours plus one interval in base units. For
				// example, at hour 10 with an interval of 2, the event is scheduled at 12.
				calendarEvent.SetPriority(context.Tracer.Clock().CurrentHours() + ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, context.Table.TimeIndexedIntervalUnitSubType, (ICurrencyAware)context.Tracer.UnitConversions(), context.Table.TimeIndexedIntervalSize));
				context.Tracer.Clock().Schedule(calendarEvent);
			}
		}

		/// <summary>
		/// Scans every object-reference column and every row, comparing the referenced instance's
		/// name with portalProcessName through IsSameIgnoreCaseAlt. Each match is recorded in
		/// dataImportResult with no run space. A row that matches in several columns is recorded
		/// once per column.
		/// </summary>
		internal void MarkRowsForProcess(string portalProcessName, RunSpaceTableCache dataImportResult)
		{
			foreach (var propertyDefinition in GetModel().GetColumnList().OfType<ObjectReferenceProperty>())
			{
				for (int rowID = 0; rowID < GetTableInfo().Rows.Count; rowID++)
				{
					if (GetTableInfo().Rows[rowID][propertyDefinition.PropertyIndex] is CollectionArgument ent && ent.GetReferencedInstance() != null && StringExtensions.IsSameIgnoreCaseAlt(ent.GetReferencedInstance().Name, portalProcessName))
					{
						dataImportResult.FormatTable(this, null, (FenceToken)rowID, null);
					}
				}
			}
		}

		/// <summary>
		/// Considers only key columns that auto-set row references, and finds rows through the
		/// cached key index rather than by scanning rows. Only the first row found is recorded, and
		/// the search then stops, even if a later column would also match.
		/// </summary>
		internal void MarkFirstRowForProcess(string portalProcessName, RunSpaceTableCache dataImportResult, ObjectRunSpace tableOwnerRunSpace)
		{
			foreach (var propertyDefinition in GetModel().GetColumnList().OfType<ObjectReferenceProperty>().Where(IsIncludedObjectReference))
			{
				var row = GetRowByKey(propertyDefinition, portalProcessName);
				if (row != null)
				{
					dataImportResult.FormatTable(this, tableOwnerRunSpace, (FenceToken)row.RowIndex, null);
					break;
				}
			}
		}

		/// <summary>
		/// A null definition clears the cached key index of every column. Otherwise only that
		/// column's entry is removed, and the removed value is discarded. GetCache rebuilds an
		/// entry the next time it is asked for.
		/// </summary>
		private void ClearCachedColumn(PropertyDefinition propertyDefinition)
		{
			if (propertyDefinition != null)
			{
				cachedColumnsByRun.TryRemove(propertyDefinition.PropertyIndex, out var removed);
			}
			else
			{
				cachedColumnsByRun.Clear();
			}
		}

		/// <summary>
		/// Gets the collection of columns in this table.
		/// </summary>
		/// <returns></returns>
		public object[] GetColumns()
		{
			// The array size is the number of column definitions, plus the number of states, plus
			// four parts per target. For example, 3 columns, 2 states and 1 target give 9 slots: 0
			// to 2 hold definitions, 3 to 4 hold states and 5 to 8 hold the target parts.
			object[] result = new object[GetModel().GetColumnDefinitions().Count + GetModel().GetStateCount() + GetModel().GetTargets().Count * 4];
			int currentIndex = 0;
			using (List<PropertyDefinition>.Enumerator properties = GetModel().GetColumnDefinitions().GetDefinitionCursor())
			{
				while (properties.MoveNext())
				{
					PropertyDefinition propertyDefinition = properties.Current;
					result[currentIndex] = propertyDefinition;
					currentIndex++;
				}
			}
			foreach (StateVariableDefinition state in GetModel().GetStates())
			{
				result[currentIndex] = state;
				currentIndex++;
			}
			foreach (TableTarget outputStat in GetModel().GetTargets())
			{
				foreach (object col in EnumerateColumnValues(outputStat))
				{
					result[currentIndex] = col;
					currentIndex++;
				}
			}
			return result;
		}

		/// <summary>
		/// The four parts come in a fixed order. GetTargetCellValue reads the same positions 0 to 3
		/// as value, status, mean and in-bounds confidence, and GetColumnByName matches them by the
		/// value, status, expected and within-bounds suffixes.
		/// </summary>
		internal IEnumerable<object> EnumerateColumnValues(TableTarget outputStatistic)
		{
			yield return new ImportPart(outputStatistic);
			yield return new ExportPart(outputStatistic);
			yield return new ProviderPart(outputStatistic);
			yield return new KeyColumn(outputStatistic);
		}

		/// <summary>
		/// Gets the column name for the specified column.
		/// </summary>
		/// <param name="column">The column object returned from GetColumns.</param>
		/// <returns></returns>
		public string GetColumnName(object column)
		{
			// The object is tested against each known column kind in turn. An object of any other
			// type yields null.
			PropertyDefinition propertyDefinition = column as PropertyDefinition;
			if (propertyDefinition != null)
			{
				return propertyDefinition.Name;
			}
			StateVariableDefinition state = column as StateVariableDefinition;
			if (state != null)
			{
				return state.Name;
			}
			ImportPart importPart = column as ImportPart;
			if (importPart != null)
			{
				return importPart.GetDisplayName();
			}
			ExportPart exportPart = column as ExportPart;
			if (exportPart != null)
			{
				return exportPart.GetDisplayName();
			}
			ProviderPart providerPart = column as ProviderPart;
			if (providerPart != null)
			{
				return providerPart.GetDisplayName();
			}
			KeyColumn keyColumn = column as KeyColumn;
			if (keyColumn != null)
			{
				return keyColumn.GetDisplayName();
			}
			return null;
		}

		/// <summary>
		/// Gets the column object with the specified name.
		/// </summary>
		/// <param name="name">The column name.</param>
		/// <returns></returns>
		public object GetColumnByName(string name)
		{
			// Names are compared with ==, which is ordinal and case-sensitive. Definitions are
			// searched first, then states, then target parts, and the first match wins.
			using (List<PropertyDefinition>.Enumerator properties = GetModel().GetColumnDefinitions().GetDefinitionCursor())
			{
				while (properties.MoveNext())
				{
					PropertyDefinition propertyDefinition = properties.Current;
					if (propertyDefinition.Name == name)
					{
						return propertyDefinition;
					}
				}
			}
			foreach (StateVariableDefinition state in GetModel().GetStates())
			{
				if (state.Name == name)
				{
					return state;
				}
			}
			foreach (TableTarget outputStat in GetModel().GetTargets())
			{
				// Target parts are not stored anywhere. A new part object is created for each
				// match, built from the target name plus that part's suffix.
				if (outputStat.Name + ImportPart.ValueSuffix() == name)
				{
					return new ImportPart(outputStat);
				}
				if (outputStat.Name + ExportPart.StatusSuffix() == name)
				{
					return new ExportPart(outputStat);
				}
				if (outputStat.Name + ProviderPart.ExpectedSuffix() == name)
				{
					return new ProviderPart(outputStat);
				}
				// The within-bounds suffix is computed from the target itself, so it can differ
				// from one target to another.
				if (outputStat.Name + KeyColumn.WithinBoundsSuffix(outputStat) == name)
				{
					return new KeyColumn(outputStat);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the 0-based index of the column with the specified name.
		/// </summary>
		/// <param name="name">The column name.</param>
		/// <returns>Returns -1 if not found.</returns>
		public int GetColumnIndex(string name, out string error)
		{
			// No path in this method sets error, so it always comes back null.
			error = null;
			PropertyDefinition propertyDefinition = GetModel().FindProperty(name);
			if (propertyDefinition != null)
			{
				return propertyDefinition.PropertyIndex;
			}
			foreach (StateVariableDefinition state in GetModel().GetStates())
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(state.Name, name))
				{
					// A state's index comes after all column definitions. For example, with 4
					// definitions, a state whose SortOrder is 1 gets index 5. States are matched
					// ignoring case, and target parts never produce an index.
					return state.SortOrder + GetModel().GetColumnDefinitions().Count;
				}
			}
			return -1;
		}

		/// <summary>
		/// The explicit interface member exposes exportBindingList directly, not a copy.
		/// </summary>
		IEnumerable<NamedDataBinding> ITableBindingManager.ExportBindings => exportBindingList;

		public Func<RowProvider> GetSettingsFactory()
		{
			return rowProviderFactory;
		}

		private void ImportFromStreamFactory(Func<RowProvider> value)
		{
			rowProviderFactory = value;
		}

		/// <summary>
		/// Gets the collection of objects for each row.
		/// </summary>
		public IEnumerable<object> GetRows(TableExportReason reason)
		{
			return GetRowsForExport(reason, null);
		}

		/// <summary>
		/// Input tables, or calls without supplied lists, return the table's own TableRow objects.
		/// Otherwise the supplied lists are flattened lazily in order, and their items can be ints
		/// rather than rows.
		/// </summary>
		public IEnumerable<object> GetRowsForExport(TableExportReason reason, List<List<object>> rows)
		{
			if (GetModel().IsInputTable() || rows == null)
			{
				return GetTableInfo().Rows.OfType<object>();
			}
			return EnumerateRows(rows);
		}

		/// <summary>
		/// Get the string representation of the piece of data in the specified row and column.
		/// </summary>
		public string GetString(int columnIndex, object row, int orderedRowIndex, TableExportReason reason)
		{
			return GetCellString(columnIndex, row, orderedRowIndex, reason, null, null);
		}

		/// <summary>
		/// The row must be either an int or a TableRow, and anything else gives null. With an int
		/// row, the definition columns have no data and return null, and only the computed state
		/// and target columns produce a value. A null computed value stays null instead of becoming
		/// a string.
		/// </summary>
		public string GetCellString(int columnIndex, object row, int orderedRowIndex, TableExportReason reason, Func<int, StateVariableDefinition, object> stateValueProvider, Func<int, TableTarget, bool, TargetResult> targetResultProvider)
		{
			TableRow dataRow = null;
			if (!(row is int))
			{
				dataRow = row as TableRow;
				if (dataRow == null)
				{
					return null;
				}
			}
			if (columnIndex < GetModel().GetColumnDefinitions().Count)
			{
				if (dataRow == null)
				{
					return null;
				}
				return dataRow[columnIndex].RawValue;
			}
			return GetComputedCellValue(columnIndex, reason, orderedRowIndex, stateValueProvider, targetResultProvider)?.ToString();
		}

		/// <summary>
		/// Gets the native object representation of a cell value.
		/// </summary>
		public object GetNativeObject(int columnIndex, object row, int orderedRowIndex, TableExportReason reason)
		{
			return GetCellNativeObject(columnIndex, row, orderedRowIndex, reason, null, null);
		}

		/// <summary>
		/// Follows the same row and column rules as GetCellString, but returns typed values.
		/// </summary>
		public object GetCellNativeObject(int columnIndex, object row, int orderedRowIndex, TableExportReason reason, Func<int, StateVariableDefinition, object> stateValueProvider, Func<int, TableTarget, bool, TargetResult> targetResultProvider)
		{
			TableRow dataRow = null;
			if (!(row is int))
			{
				dataRow = row as TableRow;
				if (dataRow == null)
				{
					return null;
				}
			}
			if (columnIndex < GetModel().GetColumnDefinitions().Count)
			{
				if (dataRow == null)
				{
					return null;
				}
				PropertyInstance rowItem = dataRow[columnIndex];
				IReferenceSupport referenceSupport = rowItem as IReferenceSupport;
				// For a reference cell that has resolved to a row, the value is the referenced
				// row's key-column value, not the reference itself. The key column is taken from
				// the cell's definition read as a TableKeyProperty.
				if (referenceSupport != null && referenceSupport.GetResolvedRow() != null)
				{
					return referenceSupport.GetResolvedRow()[(rowItem.GetDefinition() as TableKeyProperty).KeyColumn.PropertyIndex].GetNativeObject();
				}
				// Model-object cells return their raw value instead of a native object.
				if (rowItem is ModelObjectProperty)
				{
					return rowItem.RawValue;
				}
				return rowItem.GetNativeObject();
			}
			return GetComputedCellValue(columnIndex, reason, orderedRowIndex, stateValueProvider, targetResultProvider);
		}

		private object GetComputedCellValue(int columnIndex, TableExportReason reason, int rowIndex, Func<int, StateVariableDefinition, object> stateValueProvider, Func<int, TableTarget, bool, TargetResult> targetResultProvider)
		{
			// State columns directly follow the column definitions, so subtracting the definition
			// count gives the state position.
			if (columnIndex < GetModel().GetColumnDefinitions().Count + GetModel().GetStateCount())
			{
				int stateIndex = columnIndex - GetModel().GetColumnDefinitions().Count;
				return GetStateCellValue(rowIndex, GridDataExporter.ShouldExportData(reason), GetModel().GetState(stateIndex), stateValueProvider);
			}
			// There are four parts per target when ShouldExportData(reason) is true and two
			// otherwise, so only positions 0 and 1 are reachable when it is false. For example,
			// with 3 definitions and 2 states, column 11 gives offset 6. When exporting, that is
			// target 1, part 2. Otherwise it is target 3, part 0.
			int columnsPerTarget = ((!GridDataExporter.ShouldExportData(reason)) ? 2 : 4);
			int targetColumn = columnIndex - (GetModel().GetColumnDefinitions().Count + GetModel().GetStateCount());
			int targetIndex = targetColumn / columnsPerTarget;
			int targetColumnIndex = targetColumn % columnsPerTarget;
			TableTarget outputStatistic = GetModel().GetTargets()[targetIndex];
			return GetTargetCellValue(rowIndex, GridDataExporter.ShouldExportData(reason), outputStatistic, targetColumnIndex, targetResultProvider);
		}

		/// <summary>
		/// A supplied provider always wins. Without one, export reads the change tracker's plan
		/// value and any other reason reads its interactive value.
		/// </summary>
		private object GetStateCellValue(int rowIndex, bool forExport, StateVariableDefinition state, Func<int, StateVariableDefinition, object> stateValueProvider)
		{
			object value = null;
			if (forExport)
			{
				if (stateValueProvider != null)
				{
					value = stateValueProvider(rowIndex, state);
				}
				else
				{
					value = GetChangeTracker().GetPlanValue(rowIndex, state);
				}
			}
			else if (stateValueProvider != null)
			{
				value = stateValueProvider(rowIndex, state);
			}
			else
			{
				value = GetChangeTracker().GetInteractiveValue(rowIndex, state);
			}
			// An index-type state stores an integer position. The matching column's native object
			// is returned instead, or null if no column matches.
			if (state is TableIndexProperty && value != null)
			{
				int index = Convert.ToInt32(value);
				return (state as TableIndexProperty).FindMatchingColumn(index)?.GetNativeObject();
			}
			return value;
		}

		private object GetTargetCellValue(int rowIndex, bool forExport, TableTarget target, int columnIndex, Func<int, TableTarget, bool, TargetResult> targetResultProvider)
		{
			// Only the provider receives the forExport flag. The binding hub's fallback result is
			// looked up by row and target alone.
			TargetResult cache = ((targetResultProvider != null) ? targetResultProvider(rowIndex, target, forExport) : GetBindingHub().GetResult(rowIndex, target));
			// The plan figures are used for export and the interactive ones otherwise. The value
			// and the mean pass through the target's GetTargetValue, and any position outside 0 to
			// 3 yields 0.0.
			return columnIndex switch
			{
				0 => target.GetTargetValue(forExport ? cache.PlanValue : cache.InteractiveValue), 
				1 => forExport ? cache.PlanStatus : cache.InteractiveStatus, 
				2 => target.GetTargetValue(cache.Mean), 
				3 => cache.ComputeInBoundsConfidence(target.GetConfidenceIntervalType()), 
				_ => 0.0, 
			};
		}

		/// <summary>
		/// Called to update this object or any owned object when a referenced object has changed.
		/// </summary>
		public void Refresh(RefreshReason reason)
		{
			if (TimeIndexed)
			{
				// Assigning the property to itself makes its setter run again with the current
				// value. This happens only for time-indexed tables.
				TimeIndexedIntervalProcessName = TimeIndexedIntervalProcessName;
			}
		}

		/// <summary>
		/// Of the parent-change handlers in this file, only the member-element handler and Refresh
		/// do any work. The others ignore the change.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition propertyDefinition, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectEventChange(EventDefinition parentEventDefinition, ChangeScope reporter)
		{
		}

		/// <summary>
		/// Treats a member-element change the same way as Refresh, by re-running the process-name
		/// setter when the table is time-indexed.
		/// </summary>
		public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope scope)
		{
			if (TimeIndexed)
			{
				TimeIndexedIntervalProcessName = TimeIndexedIntervalProcessName;
			}
		}

		public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow row, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow row, PropertyInstance key, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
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

		public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition tokenDefinition, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
		{
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
		{
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string oldName)
		{
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope scope)
		{
		}

		/// <summary>
		/// Adds nothing to the collector.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector collector)
		{
		}

		/// <summary>
		/// These resource strings are read once, when the type is initialized, so later changes to
		/// the resource values are not picked up.
		/// </summary>
		private readonly static string boundImportWarning = ResourceStrings.AutomaticBoundTableImportingDisabledNotification;

		private readonly static string defaultDescriptionLabel = ResourceStrings.AutomaticBoundTableImportAgeNoImport();

		private readonly static string defaultCategoryLabel = ResourceStrings.AutomaticBoundTableImportAgeLessThanOneMinute();

		private readonly static string defaultTimeLabel = ResourceStrings.AutomaticBoundTableImportAge();

		public static bool UseLegacyTimeIndex = false;

		private readonly static object OnInternalProcessNameKey = "OnInternalProcessName";

		/// <summary>
		/// Builds the export description of one column, parsing its default string into a typed
		/// default value. A color that parses to Color.Empty gives no default. An optional
		/// date-time column whose default is blank or "NaN", in any case and with surrounding
		/// spaces, also gives none.
		/// </summary>
		private GridDataExporter.ExportColumnInfo BuildDescriptor(PropertyDefinition propertyDefinition)
		{
			object defaultValue = null;
			if (propertyDefinition is ColorProperty)
			{
				Color color = ColorHelper.Parse((propertyDefinition as ColorProperty).DefaultString);
				if (color != Color.Empty)
				{
					defaultValue = color;
				}
			}
			else if (propertyDefinition is DateTimePropertyDefinition)
			{
				if (!(propertyDefinition as DateTimePropertyDefinition).RequiredValue && (string.IsNullOrWhiteSpace(propertyDefinition.DefaultString) || StringExtensions.IsSameIgnoreCase(propertyDefinition.DefaultString.Trim(), "NaN")))
				{
					defaultValue = null;
				}
				else
				{
					// Any conversion exception leaves the default as null. For example, a null
					// default string cannot become a DateTime, so it throws and the default stays
					// null.
					try
					{
						defaultValue = Convert.ChangeType(propertyDefinition.DefaultString, typeof(DateTime));
					}
					catch
					{
						defaultValue = null;
					}
				}
			}
			else
			{
				try
				{
					defaultValue = Convert.ChangeType(propertyDefinition.DefaultString, propertyDefinition.NativeObjectType);
				}
				catch
				{
					defaultValue = null;
				}
			}
			// A key-reference column is exported with the data type of the key column it points
			// to, not its own type.
			Type actualDataType = propertyDefinition.NativeObjectType;
			if (propertyDefinition is TableKeyProperty && ((TableKeyProperty)propertyDefinition).KeyColumn != null)
			{
				actualDataType = ((TableKeyProperty)propertyDefinition).KeyColumn.NativeObjectType;
			}
			return new GridDataExporter.ExportColumnInfo(propertyDefinition.Name, propertyDefinition.DisplayName, actualDataType, GridDataExportColumnType.TableColumn, GetModel().IsKeyProperty(propertyDefinition), defaultValue, propertyDefinition.DefaultString);
		}

		private void NotifyParentName(string name)
		{
			Parent.SetStatusMessage(name, SortDirection.Direction1);
		}

		private void SetTableBinding(NamedDataBinding binding)
		{
			activeImportBinding = binding;
		}

		private void SetPendingBinding(NamedDataBinding binding)
		{
			exportBinding = binding;
		}

		private string GetNameValue()
		{
			return Name;
		}

		private void SetNameValue(string value)
		{
			Name = value;
		}

		private string GetDescriptionValue()
		{
			return Description;
		}

		private void SetDescriptionValue(string value)
		{
			Description = value;
		}

		private string GetCategoryValue()
		{
			return Category;
		}

		private void SetCategoryValue(string value)
		{
			// Surrounding spaces are trimmed before the category is stored, and a null value stays
			// null.
			Category = value?.Trim();
		}

		/// <summary>
		/// Gathers the non-blank categories of every table from the parent's schedule helper. The
		/// dictionary keys act as a set, so duplicates are removed. The default comparer is
		/// case-sensitive, so "A" and "a" both remain, and the result is not sorted.
		/// </summary>
		private string[] GetCategoryChoices()
		{
			Dictionary<string, string> categoryNameHash = new Dictionary<string, string>();
			foreach (BoundTable item in Parent.GetScheduleHelper())
			{
				if (!string.IsNullOrWhiteSpace(item.Category))
				{
					categoryNameHash[item.Category] = string.Empty;
				}
			}
			return new List<string>(categoryNameHash.Keys).ToArray();
		}

		private bool GetTimeIndexedValue()
		{
			return TimeIndexed;
		}

		private void SetTimeIndexedValue(bool value)
		{
			TimeIndexed = value;
		}

		private Dorvetec.Engine.Tables.TableStartTimeType GetStartTimeType2()
		{
			return GetStartTimeType();
		}

		private void SetStartTimeType2(Dorvetec.Engine.Tables.TableStartTimeType value)
		{
			SetStartTimeType(value);
		}

		/// <summary>
		/// The time-indexed editors are shown and editable only while TimeIndexed is true.
		/// </summary>
		private bool IsStartTimeTypeVisible()
		{
			return TimeIndexed;
		}

		private bool IsStartTimeTypeEditable()
		{
			return TimeIndexed;
		}

		private DateTime GetTimeIndexedStartTime()
		{
			return TimeIndexedStartTime;
		}

		private void SetTimeIndexedStartTime(DateTime value)
		{
			TimeIndexedStartTime = value;
		}

		private bool IsStartTimeVisible()
		{
			// The start-time editor additionally requires the Specific start-time type.
			return TimeIndexed && GetStartTimeType() == Dorvetec.Engine.Tables.TableStartTimeType.Specific;
		}

		private bool IsStartTimeEditable()
		{
			return TimeIndexed && GetStartTimeType() == Dorvetec.Engine.Tables.TableStartTimeType.Specific;
		}

		private int GetIntervalSize()
		{
			return TimeIndexedIntervalSize;
		}

		private void SetIntervalSize(int value)
		{
			TimeIndexedIntervalSize = value;
		}

		private bool IsIntervalSizeVisible()
		{
			return TimeIndexed;
		}

		private bool IsIntervalSizeEditable()
		{
			return TimeIndexed;
		}

		private string GetIntervalUnitName()
		{
			return ComponentExtensions.UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType);
		}

		private void SetIntervalUnitName(string value)
		{
			// The typed unit name is converted into the time unit id that is stored, and
			// GetIntervalUnitName converts it back for display.
			TimeIndexedIntervalUnitSubType = ComponentExtensions.UnitConversions.FindUnitId(Dorvetec.DorvetecEnums.UnitType.Time, value, false);
		}

		private string[] GetIntervalUnitChoices()
		{
			// The offered unit names are filtered through the parent's currency settings.
			return ComponentExtensions.UnitConversions.UnitNames(Dorvetec.DorvetecEnums.UnitType.Time, (ICurrencyFilterProvider)Parent.GetCurrencySettings(), ComponentExtensions.UnitConversions.UnitNameStyle.Default);
		}

		private string GetIntervalProcessName()
		{
			return TimeIndexedIntervalProcessName;
		}

		private void SetIntervalProcessName(string value)
		{
			TimeIndexedIntervalProcessName = value;
		}

		private string[] GetKeyColumnNames()
		{
			return fieldSet.GetPossibleValues();
		}

		private string GetKeyColumnLabel()
		{
			return fieldSet.ErrorMessage();
		}

		private bool IsProcessNameVisible()
		{
			return TimeIndexed;
		}

		private bool IsProcessNameEditable()
		{
			return TimeIndexed;
		}

		private Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption GetKeepValuesOption2()
		{
			return GetKeepValuesOption();
		}

		private void SetKeepValuesOption2(Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption value)
		{
			SetKeepValuesOption(value);
		}

		/// <summary>
		/// A column is included only if it auto-sets row references and is also a key column.
		/// </summary>
		private bool IsIncludedObjectReference(ObjectReferenceProperty propertyDefinition)
		{
			if (GetModel().AutoSetsRowReference(propertyDefinition))
			{
				return propertyDefinition.IsKeyColumn();
			}
			return false;
		}

		/// <summary>
		/// Despite the parameter name, the text is split on '.', and exactly two parts are
		/// required. For example, "Orders.Qty" selects table Orders and column Qty, while "A.B.C"
		/// gives the invalid-reference error.
		/// </summary>
		internal static Tuple<BoundTable, PropertyDefinition> ParseTableReference(string commaSeparatedTableNameAndColumnNames, Storage.ObjectDefinition owningLibrary, BoundTable tableToIgnore, out string errorMessage, out string columnName)
		{
			errorMessage = null;
			columnName = null;
			BoundTable table = null;
			PropertyDefinition propertyDefinition = null;
			if (commaSeparatedTableNameAndColumnNames != null)
			{
				string[] tokens = commaSeparatedTableNameAndColumnNames.Split(new char[1] { '.' });
				if (tokens.Length == 2)
				{
					// With no owning library, the result is a pair of nulls with no error message.
					if (owningLibrary != null)
					{
						table = owningLibrary.GetScheduleHelper().FindTable(tokens[0]);
						if (table != null)
						{
							// A table that depends on tableToIgnore is dropped without an error
							// message, and columnName stays null in that case.
							if (tableToIgnore != null && table.DependsOn(tableToIgnore))
							{
								table = null;
							}
						}
						else
						{
							errorMessage = string.Format(ResourceStrings.InputParameterTableColumnErrorInvalidTable(), tokens[0]);
						}
						if (table != null)
						{
							columnName = tokens[1];
							// An unknown column name yields a null definition but no error
							// message.
							propertyDefinition = table.GetModel().FindProperty(tokens[1]);
						}
					}
				}
				else
				{
					errorMessage = ResourceStrings.InputParameterTableColumnErrorInvalidReference();
				}
			}
			else
			{
				errorMessage = ResourceStrings.InputParameterTableColumnErrorInvalidReference();
			}
			return Tuple.Create(table, propertyDefinition);
		}

		/// <summary>
		/// Discards the error text. The column is returned only when it is a key property of the
		/// table. For any other column the table is kept and the column comes back null.
		/// </summary>
		internal static Tuple<BoundTable, PropertyDefinition> ResolveTableReference(string commaSeparatedTableNameAndColumnNames, Storage.ObjectDefinition owningLibrary, BoundTable tableToIgnore)
		{
			string errorMessage = null;
			string columnName = null;
			Tuple<BoundTable, PropertyDefinition> result = ParseTableReference(commaSeparatedTableNameAndColumnNames, owningLibrary, tableToIgnore, out errorMessage, out columnName);
			if (result.Item1 != null && result.Item2 != null && !result.Item1.GetModel().IsKeyProperty(result.Item2))
			{
				return Tuple.Create(result.Item1, (PropertyDefinition)null);
			}
			return result;
		}

		internal void NotifyBindingRenamed(NamedDataBinding binding, string name)
		{
			Parent.AddLinkBinding(binding, this, name);
		}

		/// <summary>
		/// Each column index gets its key-to-row index built once by
		/// BindingDelegateCache.Instance.BuildIndex from the table info. Later calls reuse that
		/// index until ClearCachedColumn removes it.
		/// </summary>
		public Dictionary<string, TableRow> GetCache(PropertyDefinition propertyDefinition)
		{
			return cachedColumnsByRun.GetOrAdd<TableBinder>(propertyDefinition.PropertyIndex, BindingDelegateCache.Instance.BuildIndex, GetTableInfo());
		}

		public TableRow GetRowByKey(PropertyDefinition propertyDefinition, string key)
		{
			// A null key returns null without building or reading the cache. A key with no entry
			// also returns null.
			if (key == null)
			{
				return null;
			}
			if (this.GetCache(propertyDefinition).TryGetValue(key, out var value))
			{
				return value;
			}
			return null;
		}

		public int ResolveValue(ObjectRunSpace runSpace, StateVariableDefinition state, ExpressionValue value)
		{
			// Reads the behavior for the current build state from the run space and lets it find
			// the index of the value for the state.
			return runSpace.Behaviors[GetBuildState()].FindValueIndex(state, value);
		}

		/// <summary>
		/// The lists are read only when the result is enumerated, so changes made to them before
		/// enumeration are visible.
		/// </summary>
		internal static IEnumerable<object> EnumerateRows(List<List<object>> sourceLists)
		{
			foreach (List<object> list in sourceLists)
			{
				foreach (object item in list)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Holds the provider, its settings bytes, the importer and the data-source name, with
		/// plain getters and setters that do no checking.
		/// </summary>
		public class GridDataSource
		{
			public IGridDataProvider GetProvider()
			{
				return provider;
			}

			public void SetProvider(IGridDataProvider value)
			{
				provider = value;
			}

			public byte[] GetSettings()
			{
				return settings;
			}

			public void SetSettings(byte[] value)
			{
				settings = value;
			}

			public GridDataImporter GetImporter()
			{
				return importer;
			}

			public void SetImporter(GridDataImporter value)
			{
				importer = value;
			}

			/// <summary>
			/// The name of the data (file, sheet or query) the provider or importer opens.
			/// </summary>
			public string GetDataSourceName()
			{
				return dataSourceName;
			}

			public void SetDataSourceName(string value)
			{
				dataSourceName = value;
			}

			private IGridDataProvider provider;
			private byte[] settings;
			private GridDataImporter importer;
			private string dataSourceName;
		}

		/// <summary>
		/// Outcome of an import from a data source: the failure message (null on success) and
		/// whether the import was canceled.
		/// </summary>
		public readonly struct ColumnKey
		{
			public ColumnKey(string failureMessage, bool canceled)
			{
				this.failureMessage = failureMessage;
				this.canceled = canceled;
			}

			public string GetFailureMessage()
			{
				return failureMessage;
			}

			public bool IsCanceled()
			{
				return canceled;
			}

			private readonly string failureMessage;
			private readonly bool canceled;
		}

		/// <summary>
		/// Outcome of an import of grid records: the failure message (null on success) and the
		/// number of records imported.
		/// </summary>
		public readonly struct NameIndexPair
		{
			public NameIndexPair(string failureMessage, int recordCount)
			{
				this.failureMessage = failureMessage;
				this.recordCount = recordCount;
			}

			public string GetFailureMessage()
			{
				return failureMessage;
			}

			public int GetRecordCount()
			{
				return recordCount;
			}

			private readonly string failureMessage;
			private readonly int recordCount;
		}

		public readonly struct ImportResult : IDataImportResult
		{
			/// <summary>
			/// Unavailable is neither complete nor successful. Canceled is marked complete,
			/// successful and cancelled all at once, so callers must check Cancelled and cannot
			/// rely on the success flag alone.
			/// </summary>
			public static readonly ImportResult Unavailable = new ImportResult(false, false, null, null, false);

			public static readonly ImportResult Canceled = new ImportResult(true, true, null, null, true);

			private readonly bool complete;
			private readonly bool succeeded;
			private readonly string message;
			private readonly bool cancelled;
			private readonly NamedDataBinding binding;

			public readonly bool Complete => complete;

			public readonly bool GetSucceeded()
			{
				return succeeded;
			}

			public readonly string Message => message;

			public readonly bool Cancelled => cancelled;

			public readonly NamedDataBinding GetBinding()
			{
				return binding;
			}

			/// <summary>
			/// The cancelled argument defaults to false, so only results that pass it explicitly
			/// are marked cancelled.
			/// </summary>
			public ImportResult(bool complete, bool succeeded, string message, NamedDataBinding binding, bool cancelled = false)
			{
				this.complete = complete;
				this.succeeded = succeeded;
				this.message = message;
				this.binding = binding;
				this.cancelled = cancelled;
			}
		}

		/// <summary>
		/// An immutable pair of a name and a flag, set only through the constructor.
		/// </summary>
		public readonly struct ExportName
		{
			public ExportName(string name, bool flag)
			{
				this.name = name;
				this.flag = flag;
			}

			public string GetName()
			{
				return name;
			}

			public bool GetFlag()
			{
				return flag;
			}

			private readonly string name;
			private readonly bool flag;
		}

		/// <summary>
		/// A mutable pairing of a binding with an integer index.
		/// </summary>
		private class BindingIndexEntry
		{
			public NamedDataBinding GetBinding()
			{
				return binding;
			}

			public void SetBinding(NamedDataBinding value)
			{
				binding = value;
			}

			public int GetIndex()
			{
				return index;
			}

			public void SetIndex(int value)
			{
				index = value;
			}

			private NamedDataBinding binding;
			private int index;
		}

		private partial class BindingRemovalRecord
		{
			/// <summary>
			/// Pairs an index with a binding through plain accessors.
			/// </summary>
			public int GetIndex()
			{
				return index;
			}

			public void SetIndex(int value)
			{
				index = value;
			}

			public NamedDataBinding GetBinding()
			{
				return binding;
			}

			public void SetBinding(NamedDataBinding value)
			{
				binding = value;
			}

			private int index;
			private NamedDataBinding binding;
			private bool enabled;
		}
	}
}
