/*
 * Imports external grid data into the table's rows, exports the table, and supplies the table's
 * autocomplete, descriptor and rename members. An import starts in TryImport: it checks the active
 * import binding, builds a GridDataSource from it and hands that to ImportFromSource.
 * ImportFromSource opens an add-in import scope, lets OpenImportData choose a provider or an
 * importer, and passes the opened records to ImportGridRecords. ImportGridRecords maps record
 * columns onto model columns and updates, appends or deletes rows under a stack of suspension
 * scopes. ImportFromStream writes opened records to a binary stream, and ImportFromStreamFactory
 * reads such a stream back through the same row-merging path. The fields lastImportTime,
 * lastImportedBinding, importType, importMode and automaticImportEnabled are shared between these
 * paths and the import-age, warning and change-notification members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AddInLoading;
using Bindings;
using Constraints;
using Descriptors;
using Expressions2;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using Xml;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Tables
{
	/// <summary>
	/// BoundTable represents a table defined in the model.
	/// </summary>
	internal partial class BoundTable
		: IAutoCompleteProvider, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, IDataExportBindings,
		  ISearchableItem, IOwnedByBag, IParentChangeListener, ITableBindingManager, ITableExporter
	{
		/// <summary>
		/// Fills the caller's list in place, because helper.Choices is the same list object. When
		/// IncludeTables is set, only state entries are collected through CollectState and the
		/// method returns early. Otherwise it adds the model's properties, then state entries
		/// through CollectStateChoice, then five fixed table function keywords.
		/// </summary>
		public void                                   GetAutoCompleteChoices( List<AutoCompleteChoice> choices, AutoCompleteOptions autoCompleteOptions, Storage.ObjectDefinition context )
		{
			AutoCompleteCollector helper = new AutoCompleteCollector();
			helper.Choices = choices;

			// This early return skips the property entries and the function keywords, so a
			// table-level completion offers state names only.
			if( autoCompleteOptions.HasFlag( AutoCompleteOptions.IncludeTables ) )
			{
				GetModel().ForEachState( helper.CollectState );

				return;
			}

			GetModel().ForEachProperty( helper.CollectProperty );
			GetModel().ForEachState( helper.CollectStateChoice );

			// Each function keyword is marked preferred. The five are always appended after the
			// model members, in the order shown.
			AutoCompleteChoice availableRowCount = new AutoCompleteChoice( ReferenceNames.AvailableRowCountKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableFunctionAvailableRowCount, null );
			availableRowCount.SetPreferred( true );
			helper.Choices.Add( availableRowCount );

			AutoCompleteChoice timeIndexedRow = new AutoCompleteChoice( ReferenceNames.TimeIndexedRowKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableFunctionTimeIndexedRow, null );
			timeIndexedRow.SetPreferred( true );
			helper.Choices.Add( timeIndexedRow );

			AutoCompleteChoice timeIndexedInterval = new AutoCompleteChoice( ReferenceNames.TimeIndexedIntervalKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableFunctionTimeIndexedInterval, null );
			timeIndexedInterval.SetPreferred( true );
			helper.Choices.Add( timeIndexedInterval );

			AutoCompleteChoice timeIndexedOffset = new AutoCompleteChoice( ReferenceNames.TimeIndexedOffsetKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableFunctionTimeIndexedOffset, null );
			timeIndexedOffset.SetPreferred( true );
			helper.Choices.Add( timeIndexedOffset );

			// This entry's text is a literal that includes its argument placeholder. The four
			// keywords above come from ReferenceNames constants instead.
			AutoCompleteChoice columnForName = new AutoCompleteChoice( "ColumnForName( columnName )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForTableFunctionColumnForName, null );
			columnForName.SetPreferred( true );
			helper.Choices.Add( columnForName );
		}

		/// <summary>
		/// The given autocompletion string was chosen, so return the appropriate object.
		/// </summary>
		public IAutoCompleteProvider GetAutoCompleteObject( string startingString, AutoCompleteOptions autoCompleteOptions, Storage.ObjectDefinition context )
		{
			// Properties are looked up before state variables, so a name that matches both
			// resolves to the property. Null is returned when neither lookup finds the name.
			PropertyDefinition completable = GetModel().FindProperty( startingString );

			if( completable != null )
			{
				return completable;
			}

			StateVariableDefinition completable2 = GetModel().FindState( startingString );
			if( completable2 != null )
			{
				return completable2;
			}

			return null;
		}
		/// <summary>
		/// object that this descriptor wraps
		/// </summary>
        public object Item
       {
       	get
       	{
       		// The table acts as its own descriptor, so Item is the table itself.
       		return this;
       	}
       }
		/// <summary>
		/// associated group for this item
		/// </summary>
       public string Group
       {
       	get
       	{
       		// Every bound table reports the same fixed group, and all tables share group
       		// importance 0.
       		return "Tables";
       	}
       }
		/// <summary>
		/// group item importance integer
		/// </summary>
		public int GroupImportance
		{
			get
			{
				return 0;
			}
		}
		/// <summary>
		/// Name to be displayed to the user
		/// </summary>
        public string DisplayName
       {
       	get
       	{
       		return Name;
       	}
       }
		/// <summary>
		/// Name used to describe the object used for labeling
		/// </summary>
        public string ObjectType
		{
			get
			{
				return TypeLabel;
			}
		}
		/// <summary>
		/// index of icon to display to the user.  -1 indicates not specified
		/// </summary>
		public int IconIndex
       {
       	get
       	{
       		// Both icon indexes are -1 and Icon is null, so no table-specific image is supplied.
       		return -1;
       	}
       }
		/// <summary>
		/// Image to be displayed.  Can be null to use the icon index or default
		/// </summary>
		public Image Icon
       {
       	get
       	{
       		return null;
       	}
       }
		/// <summary>
		/// index of in-progress state icon to display to the user. -1 indicates not specified
		/// </summary>
		public int StateIconIndex
       {
       	get
       	{
       		return -1;
       	}
       }
		/// <summary>
		/// A string of text or HTML used for additional information about the item
		/// </summary>
		public string Summary
       {
       	get
       	{
       		return null;
       	}
       }
		/// <summary>
		/// Rename the item.
		/// </summary>
        public void Rename( string newName )
       {
       	// Assigns Name directly. CanRenameTo is not called here, so any validation has to be done
       	// before Rename is called.
       	Name = newName;
       }
		/// <summary>
		/// Return true if an item can be renamed to the requested name.
		/// </summary>
        public bool CanRenameTo( string proposedName, ref string failureReason )
       {
       	// Name syntax is checked first, and a failure there sets failureReason and returns false.
       	if( !NameValidator.IsValidName( proposedName, ref failureReason ) )
       	{
			return false;
       	}
       	// The owner's uniqueness check is skipped when the proposed name equals the current name
       	// under IsSameIgnoreCaseAlt. This lets a table change the letter case of its own name
       	// without colliding with itself. Any other name must pass
       	// ownerDefinition.IsValidIdentifier, which can set failureReason.
       	if( !global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt( Name, proposedName ) && !ownerDefinition.IsValidIdentifier( proposedName, ref failureReason ) )
       	{
       		return false;
       	}
       	return true;
       }

		/// <summary>
		/// Gets or sets the UTC when the table was last successfully imported
		/// </summary>
		[Obfuscation(Exclude=true)] // Obfuscation: Published API
		public DateTime? LastImportTimeUTC
		{
			get
			{
				// Backed by lastImportTime. ImportFromSource sets this field only after a
				// first-phase import that reports no failure message.
				return lastImportTime;
			}
			set
			{
				lastImportTime = value;
			}
		}

		/// <summary>
		/// Gets the timespan between now and the LastImportTimeUTC if the last import used the current import binding.  Null otherwise.
		/// </summary>
		/// <returns>Timespan</returns>
		public TimeSpan? GetTimeSinceLastImport()
		{
			// An age is reported only while the current ImportBinding compares equal to
			// lastImportedBinding, the binding recorded by the last first-phase import. After the
			// binding changes, the result is null even though lastImportTime keeps its value.
			if( ImportBinding == lastImportedBinding && lastImportTime.HasValue )
			{
				DateTime now = DateTime.UtcNow;
				DateTime? lastImport = lastImportTime;
				if( !lastImport.HasValue )
				{
					return null;
				}
				// Elapsed UTC time. For example, a last import at 10:00:00 and a current time of
				// 10:02:30 give a TimeSpan of 2 minutes 30 seconds.
				return new TimeSpan?( now - lastImport.GetValueOrDefault() );
			}
			return null;
		}

		/// <summary>
		/// Used to actually import the data
		/// </summary>
		private OpenImportDataResult OpenImportData(GridDataSource choice, TableImportReason reason, ValueSource context, IAddInDataCache sessionCache, 
			ObjectInstance instance, string importScriptDataFolder, Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc = null )
		{
			// A provider takes precedence over an importer. The provider receives only the data
			// source name and the project's add-in data cache, cast to IGridDataOpenContext, so
			// reason, context, instance and folder are not passed on that path.
			if( choice.GetProvider() != null )
			{
				return OpenImportDataResult.Succeeded(choice.GetProvider().OpenData(choice.GetDataSourceName(), (IGridDataOpenContext)Parent.Coordinator?.Project?.GetAddInDataCache()) );
			}
			else if( choice.GetImporter() != null )
			{
				// The importer path passes every argument through. It also builds FileServices on
				// the parent, rooted at importScriptDataFolder, so an import script can reach
				// files.
				return choice.GetImporter().OpenImportData( this, choice.GetDataSourceName(), (IAddInDataCache)Parent.Coordinator?.Project?.GetAddInDataCache(), sessionCache,
					new FileServices( Parent, null, importScriptDataFolder, null),
					reason, context, instance, getOpenTableInMemoryGridDataRecordsStreamByNameFunc );
			}

            // When the source has neither a provider nor an importer, the result is Failure with a
            // message naming this table and carries no records.
            return new OpenImportDataResult()
            {
                Result = GridDataOperationResult.Failure,
                Message = string.Format(ResourceStrings.ErrorNoProviderForImporter(), Name)
			};
		}

		private void LogMessage(string callStatus)
		{
			// Sends the text to the parent's status output. SortDirection.Direction1 is passed as
			// given.
			Parent.SetStatusMessage(callStatus, SortDirection.Direction1);
		}

		/// <summary>
		/// Runs a complete import from a source and turns every outcome into a ColumnKey. The
		/// ColumnKey holds a message, which is null on success, plus a flag. All paths log a status
		/// message first, and a failure path does not throw unless it meets the interactive
		/// data-not-ready case or an excluded exception type.
		/// </summary>
		private ColumnKey ImportFromSource(GridDataSource genericDataProviderChoice, ImportPhase phase, TableImportReason reason,
			ValueSource context, IAddInDataCache sessionCache, ScriptRunnerCache pyRunSpace = null)
		{
            try
            {
                // The scope is disposed on every exit from the block, including returns and
                // exceptions.
                using (ModelHelperAddInManager.TableImportScope sim = Parent.GetAddInManager().BeginTableImport(Parent.Coordinator?.Project, Parent, this, reason, pyRunSpace))
                {
                    // If the add-in manager reports the scope closed, nothing is opened. The
                    // scope's error message is returned with the flag set to true.
                    if (sim.IsClosed())
                    {
                        return new ColumnKey(sim.ErrorMessage, true);
                    }
                    // When no importer is present the log shows "None", and when no source name is
                    // set it shows "[Default]". The same placeholders are used in every log line
                    // below.
                    LogMessage(string.Format(ResourceStrings.OutputMessageDataImportImportingData(), genericDataProviderChoice.GetImporter()?.Name ?? "None", genericDataProviderChoice.GetDataSourceName() ?? "[Default]", Name));

					// The root instance is passed as the instance argument. The script folder and
					// the in-memory stream lookup are null on this path.
					var result = OpenImportData(genericDataProviderChoice, reason, context, sessionCache, Parent?.RootInstance, null, null);
                    switch (result.Result)
                    {
                        // A blank message becomes "Import failure". The message is logged and
                        // returned with the flag set to false.
                        case GridDataOperationResult.Failure:
                        {
                            string message = string.IsNullOrWhiteSpace( result.Message ) ? "Import failure" : result.Message;

                            LogMessage( message );

                            return new ColumnKey(message, false);
                        }
                        case GridDataOperationResult.DataNotReady:
						{
							// A blank message becomes "Data not ready" before it is logged.
							string message = string.IsNullOrWhiteSpace( result.Message ) ? "Data not ready" : result.Message;

							LogMessage( message );

							// Only in the InteractiveRun environment does this case throw. The
							// catch filter below excludes this exception type, so the exception
							// leaves ImportFromSource.
							if( Parent.GetAddInManager().GetEnvironment() == ModelAddInEnvironment.InteractiveRun )
							{
								throw new DorvetecGridDataImporterDataNotReadyException(genericDataProviderChoice.GetImporter()?.Name, Name, message);
							}

							// This is not an error from a model perspective
							return new ColumnKey( message, true );
						}
                        default:
                        {
                            // The opened records are disposed once the rows have been merged.
                            using (IGridDataRecords records = result.Records)
                            {
                                // A null import type is passed, so the table's own ImportType
                                // decides how rows are merged, and read-only columns are not
                                // enforced.
                                var importResult = ImportGridRecords(records, phase, result.TimeIndexedGridDataInfo, null, false);

                                // Only the first phase updates import bookkeeping. The timestamp
                                // changes only when there is no failure message, but the binding
                                // is recorded either way.
                                if( phase == ImportPhase.First )
                                {
                                    if( importResult.GetFailureMessage() == null )
                                    {
                                        lastImportTime = DateTime.UtcNow;
                                    }

                                    lastImportedBinding = ImportBinding;
                                }
                                // A success log line includes the record count from
                                // ImportGridRecords, and a failure line includes its message.
                                if (string.IsNullOrEmpty(importResult.GetFailureMessage()))
                                {
                                    LogMessage( string.Format( ResourceStrings.OutputMessageDataImportImportedData(), genericDataProviderChoice.GetImporter()?.Name ?? "None", genericDataProviderChoice.GetDataSourceName() ?? "[Default]",
                                                       Name, importResult.GetRecordCount() ) );
                                }
                                else
                                {
                                    LogMessage( string.Format( ResourceStrings.OutputMessageDataImportErrorImportingDataForTable(), genericDataProviderChoice.GetImporter()?.Name ?? "None", genericDataProviderChoice.GetDataSourceName() ?? "[Default]", 
                                                       Name, importResult.GetFailureMessage() ) );
                                }

                                // The flag is false here, and the message is null when
                                // ImportGridRecords succeeded.
                                return new ColumnKey( importResult.GetFailureMessage(), false );
                            }
                        }
                    }
                }
            }
            catch (Exception x) when(!(x is DorvetecModelHelperCancellationException) && !(x is DorvetecGridDataImporterDataNotReadyException))
            {
                // The filter lets the cancellation exception and the data-not-ready exception
                // propagate. Any other exception is logged using its Message, and the returned
                // text uses the exception's full ToString output.
                LogMessage( string.Format( ResourceStrings.OutputMessageDataImportErrorImportingDataForTable(), genericDataProviderChoice.GetImporter()?.Name ?? "None", genericDataProviderChoice.GetDataSourceName() ?? "[Default]",
                                   Name, x.Message ) );

				return new ColumnKey($"Exception when importing into table '{Name}': {x}", false);
            }
        }

		/// <summary>
		/// Merges records into the table's rows and returns a NameIndexPair of a failure message
		/// and the number of records read. Null records return an empty string and 0 without
		/// touching the table. A successful merge returns a null message.
		/// </summary>
		private NameIndexPair ImportGridRecords(IGridDataRecords gridDataRecords, ImportPhase phase, TimeIndexedGridDataInfo timeIndexedGridDataInfo, TableImportType? importType = null, bool enforceReadOnlyColumns = false )
		{
			// Nothing given?
			if (gridDataRecords == null )
			{
				return new NameIndexPair(String.Empty, 0);
			}

			int numColumns = 0;

			// The time-index settings are copied only when the info marks the data as
			// time-indexed. Otherwise the table's existing settings stay as they are. They are
			// applied before the column check below, so they remain even if that check fails.
			if( timeIndexedGridDataInfo != null && timeIndexedGridDataInfo.IsTimeIndexed )
			{
				this.TimeIndexed = timeIndexedGridDataInfo.IsTimeIndexed;
				this.TimeIndexedStartTime = timeIndexedGridDataInfo.StartingTime;
				this.TimeIndexedIntervalSize = timeIndexedGridDataInfo.IntervalSize;
				this.TimeIndexedIntervalUnitSubType = (int)timeIndexedGridDataInfo.IntervalUnits;
			}

			// Create our column map
            int[] columnMap = null;
			if (gridDataRecords.Columns != null)
			{
				// When the model already has columns, columnMap has one entry per model column,
				// holding that column's index among the import columns. An entry of -1 is treated
				// below as unmatched. For example, a map of [1, -1, 0] means model column 0 reads
				// import column 1, column 1 is left unchanged, and column 2 reads import column 0.
				if (GetModel().GetColumnCount() != 0)
				{
					// We have table columns already defined, so we must match the import columns to the existing columns
					List<GridDataColumnInfo> checkColumnList = new List<GridDataColumnInfo>( gridDataRecords.Columns );
					numColumns = GetModel().GetColumnCount();
					columnMap = new int[numColumns];
					for( int columnIndex = 0; columnIndex < numColumns; columnIndex++ )
					{
						columnMap[columnIndex] = IdentifierHelper.FindColumnIndex( checkColumnList, GetModel().GetColumn( columnIndex ).Name );
					}
				}
				else
				{
					// No table columns defined, so we must add columns as we go
					foreach (GridDataColumnInfo column in gridDataRecords.Columns)
					{
						PropertyDefinition element = null;
						string columnName = IdentifierHelper.ToValidIdentifier(column.Name);

						if (column.Type == typeof(int))
						{
							element = new NumericProperty(columnName, NumericDataType.Integer);
						}
						else if (column.Type == typeof(double))
						{
							element = new NumericProperty(columnName, NumericDataType.Real);
						}
						else if (column.Type == typeof(DateTime))
						{
							element = new DateTimePropertyDefinition(columnName);
						}
						else
						{
							element = new PropertyDefinition(columnName);
						}
						GetModel().AddProperty(element);
						++numColumns;
					}
					// Columns created this way match the import order one to one, so the map is
					// the identity, for example [0, 1, 2] for three columns.
					columnMap = new int[numColumns];
					for (int i = 0; i < numColumns; ++i)
					{
						columnMap[i] = i;
					}
				}
            }

            // When the records have no column list, or no model column matched any import column,
            // the method fails with 0 records. Rows are not touched in this case.
            if( columnMap == null || columnMap.All( x => x == -1 ) )
            {
                return new NameIndexPair(ResourceStrings.TableImportFailedNoColumnNameMatch(), 0);
            }

			int recordCount = 0;

            // The recalculation lock, table session update, bulk change, suspension, list-event
            // suspension and object-error suspension are all held until the merge ends. They are
            // released in reverse order. A null from a null-conditional chain makes its using
            // statement a no-op.
            using (Parent.GetConfiguration().AcquireRecalculationLock())
            {
                using (Parent?.Coordinator?.Project?.GetTableSession()?.BeginUpdate())
                {
                    using (Parent?.BeginBulkChange())
                    {
                        using (Parent?.BeginSuspension())
                        {
                            using (Parent?.SuspendListEvents())
                            {
                                using (Parent?.Coordinator?.ObjectErrors()?.SuspendChanges())
                                {
                                    // A Replace import clears every row before reading. The key
                                    // matching below is also skipped for Replace, so each record
                                    // then becomes a new row.
                                    if( (importType ?? ImportType) == TableImportType.Replace )
                                    {
                                        GetTableInfo().Rows.Clear();
                                    }

                                    List<PropertyDefinition> columnList = GetModel().GetProperties();

                                    // One lookup per column maps a cell's string value to its row.
                                    // Each lookup is built through GetCache the first time its
                                    // column is used as a key, and its slot stays null until then.
                                    Dictionary<string, TableRow>[] columnKeys = new Dictionary<string, TableRow>[GetModel().GetColumnList().Count];

                                    using (GetTableInfo().BeginUpdate())
                                    {
                                        using (GetTableInfo().Rows.SuspendNotifications())
                                        {
                                            using (Parent.BeginCacheScope())
                                            {
                                                // Rows are read and merged only on the first phase,
                                                // and only when at least one column exists.
                                                if( numColumns > 0 && phase == ImportPhase.First )
                                                {
                                                    // Holds one keep flag per existing row, all starting
                                                    // false. A matched row's flag is set to true, and
                                                    // each appended row adds a true flag. The
                                                    // UpdateAppendDelete pass uses these flags to find
                                                    // rows that no record touched.
                                                    List<bool> addNewRows = Enumerable.Repeat(false, GetTableInfo().Rows.Count).ToList();

                                                    foreach( IGridDataRecord importRecord in gridDataRecords ) // Read the records and add to our collection
                                                    {
                                                        // Counts every record read, whether it updated an
                                                        // existing row or added a new one.
                                                        recordCount++;
                                                        using (GetTableInfo().Rows.BeginBulkUpdate())
                                                        {
                                                            TableRow addedOrMatchedRow = null;

                                                            int? matchingKeyIndex = null;
                                                            // The record's cells are tried in property order as
                                                            // keys. Matching stops at the first column that is
                                                            // unmapped, has a null or unknown value, or points
                                                            // to a different row than the earlier columns. The
                                                            // last column that agreed becomes matchingKeyIndex.
                                                            // For example, with columns Id and Name, Id=7
                                                            // matching row 3 and Name="x" matching row 5, the
                                                            // search stops with row 3 and Id's index. If Id
                                                            // matches nothing, a new row is added even when Name
                                                            // would have matched.
                                                            if( (importType ?? ImportType) != TableImportType.Replace )
                                                            {
                                                                // Look for a match using a column key first
                                                                foreach( PropertyDefinition column in columnList )
                                                                {
                                                                    int importColIndex = columnMap[column.ColumnIndex];

                                                                    if( importColIndex == -1 )
                                                                    {
                                                                        break;
                                                                    }

                                                                    string key = importRecord[importColIndex];

                                                                    if( columnKeys[column.ColumnIndex] == null )
                                                                    {
                                                                        columnKeys[column.ColumnIndex] = GetCache( column );
                                                                    }

                                                                    TableRow matchedRow = null;
                                                                    if( key != null )
                                                                    {
                                                                        // A null key leaves matchedRow null, and the
                                                                        // null-conditional covers a lookup that GetCache
                                                                        // returned as null. Both cases end the search at the
                                                                        // check that follows.
                                                                        columnKeys[column.ColumnIndex]?.TryGetValue( key, out matchedRow );
                                                                    }

                                                                    if( matchedRow == null )
                                                                    {
                                                                        break;
                                                                    }
                                                                    if( addedOrMatchedRow != null && !ReferenceEquals( matchedRow, addedOrMatchedRow ) )
                                                                    {
                                                                        break;
                                                                    }
                                                                    addedOrMatchedRow = matchedRow;
                                                                    matchingKeyIndex = column.ColumnIndex;
                                                                }
                                                            }

                                                            // A matched row is marked as kept through its
                                                            // RowIndex. With no match, a new row is appended and
                                                            // given a true flag, so the flag list stays aligned
                                                            // with the rows.
                                                            if( addedOrMatchedRow != null )
                                                            {
                                                                addNewRows[addedOrMatchedRow.RowIndex] = true;
                                                            }
                                                            else
                                                            {
                                                                addedOrMatchedRow = GetTableInfo().Rows.AddNew();

                                                                addNewRows.Add(true);
                                                            }

                                                            // Set the columns that aren't already set by the matched key
                                                            for( int columnIndex = 0; columnIndex < numColumns; columnIndex++ )
                                                            {
                                                                // The column that supplied the matching key is
                                                                // skipped, because its cell already holds the key
                                                                // value.
                                                                if( matchingKeyIndex != columnIndex )
                                                                {
                                                                    int columnIndexInRecordSet = columnMap[columnIndex];

                                                                    if( columnIndexInRecordSet != -1 )
                                                                    {
                                                                        string value = importRecord[columnIndexInRecordSet];

                                                                        // A null cell in the record is replaced by the
                                                                        // column's DefaultString. Columns mapped to -1 are
                                                                        // not written, so a matched row keeps its old values
                                                                        // in them.
                                                                        if( value == null )
                                                                        {
                                                                            // Go to the default value
                                                                            value = GetModel().GetColumn(columnIndex).DefaultString;
                                                                        }

                                                                        // enforceReadOnlyColumns is passed through to every
                                                                        // cell write.
                                                                        addedOrMatchedRow[columnIndex].SetImportValue(value, enforceReadOnlyColumns);
                                                                    }
                                                                }
                                                            }

                                                            // The row is registered under its new cell values in
                                                            // every lookup that has been built. A later record
                                                            // in the same import that carries the same key then
                                                            // updates this row instead of adding a duplicate.
                                                            if( (importType ?? ImportType) != TableImportType.Replace ) // Add this record to the key lookup for the next record
                                                            {
                                                                foreach( PropertyDefinition column in columnList )
                                                                {
                                                                    Dictionary<string, TableRow> colKeys = columnKeys[column.ColumnIndex];
                                                                    if( colKeys != null )
                                                                    {
                                                                        colKeys[addedOrMatchedRow[column.ColumnIndex].StringValue] = addedOrMatchedRow;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // UpdateAppendDelete removes each row whose flag
                                                    // stayed false. The walk runs from the end so that
                                                    // each removal does not shift the rows still to be
                                                    // checked. For example, flags [true, false, true,
                                                    // false] remove index 3 and then index 1.
                                                    if( (importType ?? ImportType) == TableImportType.UpdateAppendDelete )
                                                    {
                                                        // Delete rows not in the list
                                                        for (int i = addNewRows.Count - 1; i >= 0; i--)
                                                        {
                                                            if( !addNewRows[i] )
                                                            {
                                                                GetTableInfo().Rows.RemoveAt(i);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return new NameIndexPair(null, recordCount);
		}

		/// <summary>
		/// Import the given grid records
		/// </summary>
		public NameIndexPair ImportRecords( IGridDataRecords gridDataRecords, TableImportType? importType = null, bool enforceReadOnlyColumns = false, TimeIndexedGridDataInfo timeIndexedGridDataInfo = null )
		{
			// A null import type is passed on as null, so the table's ImportType is used.
			return ImportGridRecords(gridDataRecords, ImportPhase.First, timeIndexedGridDataInfo, importType, enforceReadOnlyColumns);
		}

		/// <summary>
		/// Imports grid data records from the given stream.
		/// </summary>
		public NameIndexPair ImportFromStreamFactory(Func<Stream> streamFactoryFunc)
		{
			// Reads the records back from streams in the binary format that ImportFromStream
			// writes. The table's ImportType and the time index stored in the stream are passed
			// explicitly.
			BinaryGridRecords gridDataRecords = new BinaryGridRecords(streamFactoryFunc);
			return ImportRecords(gridDataRecords, ImportType, false, gridDataRecords.timeIndex);
		}

		/// <summary>
		/// Returns Unavailable when there is no active import binding or when the binding reports
		/// Scope1. Scope2 yields an unsuccessful result whose message names this table. Only other
		/// statuses lead to an actual first-phase import.
		/// </summary>
		public ImportResult TryImport(TableImportReason reason, ValueSource context, IAddInDataCache sessionCache, ScriptRunnerCache pyRunSpace = null)
		{
			if(activeImportBinding == null)
			{
				return ImportResult.Unavailable;
			}
			StatisticsScope bindingStatus = activeImportBinding.GetBindingStatus( GetModelInfo() );
			if( bindingStatus == StatisticsScope.Scope1 )
			{
				return ImportResult.Unavailable;
			}
			if( bindingStatus == StatisticsScope.Scope2 )
			{
				return new ImportResult(false, false, string.Format("Data provider is not available for table '{0}'\n", Name), null, false);
			}

			GridDataSource genericDataProviderChoice = activeImportBinding.BuildSettings( GetModelInfo() );
			ColumnKey importResult = ImportFromSource(genericDataProviderChoice, ImportPhase.First, reason, context, sessionCache, pyRunSpace);
			// A ColumnKey reporting IsCanceled becomes a canceled result that carries its message,
			// or the shared Canceled value when it has no message. Any other ColumnKey counts as
			// success exactly when its failure message is null.
			if (importResult.IsCanceled())
			{
				if( importResult.GetFailureMessage() != null )
				{
					return new ImportResult(false, true, importResult.GetFailureMessage(), null, true);
				}
				return ImportResult.Canceled;
			}
			return new ImportResult(importResult.GetFailureMessage() == null, false, importResult.GetFailureMessage(), null, false);
		}

		/// <summary>
		/// Opens the binding's data with sourceField as the data source name, and throws
		/// InvalidOperationException on Failure or DataNotReady. Otherwise the records are
		/// serialized into additionalInputFileStream together with the time index, and
		/// WriteGridData's count is returned. The table's rows are not changed.
		/// </summary>
		public int ImportFromStream(NamedDataBinding provider, string sourceField, Stream additionalInputFileStream, TableImportReason reason,
			ValueSource context, IAddInDataCache sessionCache, ObjectInstance instance, string importScriptDataFolder,
			Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc )
		{
			GridDataSource choice = provider.BuildSettings( GetModelInfo() );
			choice.SetDataSourceName( sourceField );
			OpenImportDataResult openResult = OpenImportData(choice, reason, context, sessionCache, instance, importScriptDataFolder, getOpenTableInMemoryGridDataRecordsStreamByNameFunc);
			switch (openResult.Result)
			{
				case GridDataOperationResult.Failure:
				{
					throw new InvalidOperationException(openResult.Message ?? "Failed import");
				}
				case GridDataOperationResult.DataNotReady:
				{
					throw new InvalidOperationException(openResult.Message ?? "Data not ready");
				}
				default:
				{
					using( IGridDataRecords records = openResult.Records )
					{
						return BinaryGridRecords.WriteGridData( records, additionalInputFileStream, openResult.TimeIndexedGridDataInfo );
					}
				}
			}
		}

		/// <summary>
		/// Returns Incomplete when the license disallows export, when there is no export binding,
		/// or when the binding has no export connector. These checks run in that order before
		/// anything is written.
		/// </summary>
		public DataExportResult ExportData(TableExportReason exportReason, IAddInDataCache sessionCache)
		{
			if(!global::Schedules.LicenseManager.Create(GetModelInfo()).AllowsExport())
			{
				return DataExportResult.Incomplete;
			}
			if(exportBinding == null)
			{
				return DataExportResult.Incomplete;
			}

			GridDataExporter exporter = exportBinding.GetExportConnector();
			if (exporter == null)
			{
				return DataExportResult.Incomplete;
			}

			// Exports as a file write, with NotifyParentName passed as the callback. A fatal
			// result becomes the shared cancelled result. Any other result's success flag and
			// message come from whether the connector reported Succeeded.
			GridDataExporter.ExportResult exportResult = exporter.ExportTable(this, exportReason, GridDataExportType.FileWrite, sessionCache, null, null, null, null, NotifyParentName);

			if( exportResult.GetIsFatal() )
			{
				return DataExportResult.CancelledResult;
			}
			else
			{
				return new DataExportResult(exportResult.GetResult() == GridDataOperationResult.Succeeded, exportResult.GetMessage(), null, false, 
					exportResult.GetResult() == GridDataOperationResult.Succeeded);
			}
		}

		/// <summary>
		/// Dump the records as CSV to the given stream
		/// </summary>
		/// <param name="streamWriter"></param>
		/// <param name="delimiter"></param>
		/// <param name="useExtendedNames"></param>
		public void WriteCsv( StreamWriter streamWriter, char delimiter, bool useExtendedNames )
		{
			// Writes one header line through the property, state and target callbacks, then one
			// line per row. Each row line holds the property values as CSV fields, then state
			// values through RowCallback, then binding details, so row lines follow the header's
			// column order.
			CsvRowWriter rowWriter = new CsvRowWriter();
			rowWriter.Writer = streamWriter;
			rowWriter.Separator = delimiter;
			rowWriter.UseExtendedNames = useExtendedNames;
			rowWriter.Table = this;
			// HasWritten tells the callbacks whether a separator is needed. It is reset at the
			// start of each line so that the first field of a line has no leading separator.
			rowWriter.HasWritten = false;
			GetModel().ForEachProperty( rowWriter.WriteProperty );
			GetModel().ForEachState( rowWriter.WriteState );
			GetModel().ForEachTarget( rowWriter.WriteBinding );
			rowWriter.Writer.WriteLine();
			// ValueIndex counts row lines from 0 and is incremented after each line.
			rowWriter.ValueIndex = 0;
			foreach (TableRow row in GetTableInfo().Rows)
			{
				BindingDetailWriter detailWriter = new BindingDetailWriter();
				detailWriter.RowWriter = rowWriter;
				detailWriter.Row = row;
				rowWriter.HasWritten = false;
				foreach (PropertyInstance element in row.GetPropertyInstances())
				{
					string val = element.StringValue;
					if (rowWriter.HasWritten)
					{
						rowWriter.Writer.Write(rowWriter.Separator);
					}
					rowWriter.HasWritten = true;
					rowWriter.Writer.Write(global::Support.StringExtensions.ToCsvField(val, rowWriter.Separator));
				}
				// RowCallback is set to WriteValue on the first row only if nothing assigned it,
				// and the same callback is reused for all later rows.
				if (rowWriter.RowCallback == null)
				{
					rowWriter.RowCallback = rowWriter.WriteValue;
				}
				GetModel().ForEachState( rowWriter.RowCallback );
				GetModel().ForEachTarget( detailWriter.WriteBindingDetails );
				rowWriter.Writer.WriteLine();
				rowWriter.ValueIndex++;
			}
		}
		public String ImportSummary
		{
			get
			{
				// The result is null when there is no active import binding or when its summary is
				// null. Otherwise the summary is prefixed with the connector name and its active
				// configuration name, or with the connector name alone when it has no active
				// configuration. It is left as is when there is no connector.
				string messageText = activeImportBinding?.GetSummary(GetModelInfo());
				if( messageText != null )
				{
					if( activeImportBinding.Connector != null && activeImportBinding.Connector.GetActiveConfiguration() != null )
					{
						messageText = string.Format( ResourceStrings.DataProviderSummaryImportConfiguration(), activeImportBinding.Connector.Name, activeImportBinding.Connector.GetActiveConfiguration().GetConfigurationName() ) + messageText;
					}
					else if( activeImportBinding.Connector != null)
					{
						messageText = string.Format( ResourceStrings.DataProviderSummaryImportNoConfigurations(), activeImportBinding.Connector.Name ) + messageText;
					}
				}

				return messageText;
			}
		}
		public String ExportSummary
		{
			get
			{
				// Works like ImportSummary, using the export binding and the export text formats.
				string messageText = exportBinding?.GetSummary(GetModelInfo());
				if (messageText != null)
				{
					if (exportBinding.Connector != null && exportBinding.Connector.GetActiveConfiguration() != null)
					{
						messageText = string.Format(ResourceStrings.DataProviderSummaryExportConfiguration(), exportBinding.Connector.Name, exportBinding.Connector.GetActiveConfiguration().GetConfigurationName()) + messageText;
					}
					else if (exportBinding.Connector != null)
					{
						messageText = string.Format(ResourceStrings.DataProviderSummaryExportNoConfigurations(), exportBinding.Connector.Name) + messageText;
					}
				}

				return messageText;
			}
		}
		public String AutomaticImportWarning
		{
			get
			{
				// A warning is returned only when this table is set to Automatic while the
				// project's schedule helper has automatic bound-table importing turned off.
				if( ImportMode == TableImportMode.Automatic && !ownerDefinition.GetScheduleHelper().EnableAutomaticBoundTableImporting )
				{
					// When a table is set to automatic and the global flag disables this for the whole project
					return boundImportWarning;
				}

				return null;
			}
		}

		public String LastImportAgeText
		{
			get
			{
				// Each of the three states wraps a label in bold blue markup.
				// GetTimeSinceLastImport is called again at each check, so each call reads the
				// clock anew.
				if( !GetTimeSinceLastImport().HasValue )
				{
					return "<b><color=blue>" + defaultDescriptionLabel + "</color></b>"; // Never imported
				}
				// The threshold is one minute. For example, an age of 90 seconds gives
				// TotalMinutes = 1.5, so the age is formatted through defaultTimeLabel.
				if( GetTimeSinceLastImport().Value.TotalMinutes < 1.0 )
				{
					return "<b><color=blue>" + defaultCategoryLabel + "</color></b>"; // less than one minute
				}
				return "<b><color=blue>" + string.Format( defaultTimeLabel, GetTimeSinceLastImport().Value ) + "</color></b>";
			}
		}

		/// <summary>
		/// Gets and sets import type
		/// </summary>
		[Obfuscation(Exclude=true)] // Obfuscation: Published API
		public TableImportType ImportType
		{
			get
			{
				return importType;
			}
			set
			{
				// The change notification runs on every assignment, even when the new value equals
				// the old one.
				TableImportType oldValue = importType;
				importType = value;
				OnImportTypeChanged(oldValue, value);
			}
		}

		/// <summary>
		/// Adds a handler for import-type changes without a lock. The current delegate is combined
		/// with the new one and swapped in only if the field is unchanged; otherwise the loop
		/// retries, so a concurrent registration is not lost. It shares its name with the
		/// import-mode overload below, and the delegate's parameter types decide which overload is
		/// called.
		/// </summary>
		internal void AddImportModeChangedHandler(Action<PropertyDescriptor, TableImportType, TableImportType> value)
		{
			Action<PropertyDescriptor, TableImportType, TableImportType> current = importTypeChanged;
			Action<PropertyDescriptor, TableImportType, TableImportType> previous;
			do
			{
				previous = current;
				Action<PropertyDescriptor, TableImportType, TableImportType> combined = (Action<PropertyDescriptor, TableImportType, TableImportType>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref importTypeChanged, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Removes a handler with the same compare-and-swap retry. Delegate.Remove returns its
		/// source unchanged when the handler is not in the list, so removing an unregistered
		/// handler leaves the field as it was.
		/// </summary>
		internal void RemoveImportModeChangedHandler(Action<PropertyDescriptor, TableImportType, TableImportType> value)
		{
			Action<PropertyDescriptor, TableImportType, TableImportType> current = importTypeChanged;
			Action<PropertyDescriptor, TableImportType, TableImportType> previous;
			do
			{
				previous = current;
				Action<PropertyDescriptor, TableImportType, TableImportType> remaining = (Action<PropertyDescriptor, TableImportType, TableImportType>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref importTypeChanged, remaining, previous);
			}
			while (current != previous);
		}

		private void OnImportTypeChanged(TableImportType oldValue, TableImportType newValue)
		{
			// The invoker carries the table and the old and new types. Only when a handler is
			// registered is each model property passed to InvokeTypeAction. Unlike a mode change,
			// no change flags are applied here.
			TypeImportInvoker invoker = new TypeImportInvoker();
			invoker.Table = this;
			invoker.FromType = oldValue;
			invoker.ToType = newValue;
			if (importTypeChanged != null)
			{
				GetModel().ForEachProperty( invoker.InvokeTypeAction );
			}
		}

		/// <summary>
		/// Gets and sets the import mode
		/// </summary>
		[Obfuscation(Exclude=true)] // Obfuscation: Published API
		public TableImportMode ImportMode
		{
			get
			{
				return importMode;
			}
			set
			{
				// Setting the mode always runs OnImportModeChanged, even when the value does not
				// change.
				TableImportMode oldValue = importMode;
				importMode = value;
				OnImportModeChanged(oldValue, value);
			}
		}

		internal void AddImportModeChangedHandler(Action<PropertyDescriptor, TableImportMode, TableImportMode> value)
		{
			Action<PropertyDescriptor, TableImportMode, TableImportMode> current = importModeChanged;
			Action<PropertyDescriptor, TableImportMode, TableImportMode> previous;
			do
			{
				previous = current;
				Action<PropertyDescriptor, TableImportMode, TableImportMode> combined = (Action<PropertyDescriptor, TableImportMode, TableImportMode>)Delegate.Combine(previous, value);
				current = Interlocked.CompareExchange(ref importModeChanged, combined, previous);
			}
			while (current != previous);
		}

		internal void RemoveImportModeChangedHandler(Action<PropertyDescriptor, TableImportMode, TableImportMode> value)
		{
			Action<PropertyDescriptor, TableImportMode, TableImportMode> current = importModeChanged;
			Action<PropertyDescriptor, TableImportMode, TableImportMode> previous;
			do
			{
				previous = current;
				Action<PropertyDescriptor, TableImportMode, TableImportMode> remaining = (Action<PropertyDescriptor, TableImportMode, TableImportMode>)Delegate.Remove(previous, value);
				current = Interlocked.CompareExchange(ref importModeChanged, remaining, previous);
			}
			while (current != previous);
		}

		private void OnImportModeChanged(TableImportMode oldValue, TableImportMode newValue)
		{
			// Each model property is passed to InvokeModeAction when a mode handler is registered,
			// in the same way as for type changes.
			ModeImportInvoker invoker = new ModeImportInvoker();
			invoker.Table = this;
			invoker.FromMode = oldValue;
			invoker.ToMode = newValue;
			if (importModeChanged != null)
			{
				GetModel().ForEachProperty( invoker.InvokeModeAction );
			}

            // The parent is told that editability changed only when the switch from the old mode
            // to the new mode changes whether import counts as automatic, with the current enabled
            // flag.
            if( IsAutomaticImport(invoker.FromMode, GetAutomaticImportEnabled()) != IsAutomaticImport(invoker.ToMode, GetAutomaticImportEnabled()) )
            {
                Parent.NotifyEditableChanged(this);
            }
            // Table-setting changes are applied on every mode assignment, whether or not any
            // handlers are registered.
            Parent.ApplyChanges(ObjectDefinition.ChangeFlags.TableSettings);
		}

		/// <summary>
		/// Gets whether automatic import is enabled
		/// </summary>
		public bool GetAutomaticImportEnabled()
		{
			return automaticImportEnabled;
		}

		/// <summary>
		/// Notifies the parent of an editability change only when, for the current mode, the new
		/// flag changes whether import counts as automatic. No table-setting changes are applied
		/// here, unlike the mode setter.
		/// </summary>
		public void SetAutomaticImportEnabled(bool value)
		{
			bool oldValue = automaticImportEnabled;
			automaticImportEnabled = value;
            if( IsAutomaticImport(ImportMode, oldValue) != IsAutomaticImport(ImportMode, automaticImportEnabled) )
            {
                Parent.NotifyEditableChanged(this);
            }
		}
	}
}
