/*
 * Declares the table's small enums and the helper objects its XML loading and lookup code hands to
 * XmlFormatter and to list searches. Each settings reader holds the XmlReader, the table and the
 * read context in public fields and registers setter callbacks for attributes. It then turns each
 * binding element into a NamedDataBinding added to the table's import or export list. Binding
 * names read from attributes are kept on the reader so later binding elements can be matched
 * against them, so ReadSettings must run first for name-based selection to work. The rest are
 * single-field predicates that match by reference, name, owner or owning table, plus a fixed
 * four-item part enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ComponentExtensions;
using Descriptors;
using Expressions2;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Schedules;
using Storage;
using ValueProviders;
using Xml;

namespace Tables
{
	internal partial class BoundTable : IAutoCompleteProvider, IGridObject, Dorvetec.IItemDescriptor, IDataExportBindings, INotifyPropertyChanged, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, IEnumerable, ISearchableItem, IOwnedByBag, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IParentChangeListener, ITableBindingManager, ITableExporter
	{
		public enum SwitchState
		{
			Off = 0,
			On = 1
		}

		private enum ImportPhase
		{
			First = 0,
			Second = 1
		}

		[Obfuscation(Exclude = true)]
		public enum TableImportMode
		{
			Automatic,
			Manual
		}

		[Obfuscation(Exclude = true)]
		public enum TableImportType
		{
			Replace,
			UpdateAppend,
			UpdateAppendDelete
		}

		public enum FlagState
		{
			Unset = 0,
			Set = 1
		}

		public enum ActiveState
		{
			Inactive = 0,
			Active = 1
		}

		private sealed partial class AttributeReader
		{
			internal void SetIntervalSize(int value)
			{
				Owner.TimeIndexedIntervalSize = value;
			}

			internal void SetIntervalUnitSubType(string value)
			{
				// The unit text is looked up among time units through UnitConversions.FindUnitId,
				// and the resulting id is stored rather than the text.
				Owner.TimeIndexedIntervalUnitSubType = UnitConversions.FindUnitId(UnitType.Time, value, false);
			}

			internal void SetIntervalProcessName(string value)
			{
				Owner.TimeIndexedIntervalProcessName = value;
			}

			internal void SetLimitDate(DateTime value)
			{
				Owner.lastImportTime = value;
			}

			/// <summary>
			/// Offers the current element to five readers in turn and stops at the first that
			/// accepts it. An element the model target reader claims therefore never reaches table
			/// info, import bindings, export bindings or the data provider. Returns false when none
			/// accepts it, leaving the element to the caller.
			/// </summary>
			internal bool TryReadTimeIndexed(XmlReader reader)
			{
				if (Owner.GetModel().ReadTargetFromXml(reader, Context))
				{
					return true;
				}
				if (Owner.GetTableInfo().ReadXml(reader, Context, Owner))
				{
					return true;
				}
				if (Owner.ReadImportBindings(reader, Context))
				{
					return true;
				}
				if (Owner.ReadExportBindings(reader, Context))
				{
					return true;
				}
				if (Owner.ReadDataProvider(reader, Context))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Per-load state for import settings and importer elements; Reader, Table and Context must
		/// be assigned before ReadSettings or TryReadImporter is called.
		/// </summary>
		private sealed class ImportSettingsReader
		{
			public XmlReader Reader;

			public BoundTable Table;

			public string ActiveBindingName;

			public string LastBindingName;

			public XmlReadContext Context;

			public Action<TableImportMode> ImportModeAction;

			public Action<bool> ManualImportAction;

			public Action<bool> ImportOnLoadAction;

			public Action<string> ActiveBindingAction;

			public Action<string> LastBindingAction;

			public Action<TableImportType> ImportTypeAction;

			public Action<bool> ExperimentImportAction;

			public Action ManualFenceAction;

			/// <summary>
			/// Each callback delegate is created on first use and kept in its field, so repeated
			/// reads reuse one delegate instead of allocating a new one.
			/// </summary>
			internal void ReadSettings(XmlReader reader)
			{
				XmlFormatter.ReadBoolAttribute(Reader, "ImportMode", ImportModeAction ?? (ImportModeAction = SetImportMode));
				XmlFormatter.ReadBoolAttribute(Reader, "AllowManualImportForOperationalPlanning", ManualImportAction ?? (ManualImportAction = SetManualImport));
				XmlFormatter.ReadBoolAttribute(Reader, "ImportDataOnModelLoad", ImportOnLoadAction ?? (ImportOnLoadAction = SetImportOnLoad));
				XmlFormatter.ReadBoolAttribute(Reader, "ActiveDataBinding", ActiveBindingAction ?? (ActiveBindingAction = SetActiveBinding));
				XmlFormatter.ReadBoolAttribute(Reader, "LastImportedBinding", LastBindingAction ?? (LastBindingAction = SetLastBinding));
				XmlFormatter.ReadBoolAttribute(Reader, "ImportType", ImportTypeAction ?? (ImportTypeAction = SetImportType));
				XmlFormatter.ReadBoolAttribute(Reader, "ImportForExperimentScenarios", ExperimentImportAction ?? (ExperimentImportAction = SetExperimentImport));
				// The import mode attribute is read just above, so this check sees this element's
				// value. For files older than format 231 in Manual mode, CheckBindingsChanged is
				// queued as a post-read action on the context rather than called now.
				if (Context.GetFileVersion() < 231 && Table.ImportMode == TableImportMode.Manual)
				{
					Context.AddPostReadAction(ManualFenceAction ?? (ManualFenceAction = ApplyManualFence));
				}
			}

			internal void SetImportMode(TableImportMode value)
			{
				Table.ImportMode = value;
			}

			internal void SetManualImport(bool value)
			{
				Table.SetImportPending(value);
			}

			internal void SetImportOnLoad(bool value)
			{
				Table.SetExportPending(value);
			}

			internal void SetActiveBinding(string value)
			{
				ActiveBindingName = value;
			}

			internal void SetLastBinding(string value)
			{
				LastBindingName = value;
			}

			internal void SetImportType(TableImportType value)
			{
				Table.ImportType = value;
			}

			internal void SetExperimentImport(bool value)
			{
				Table.SetAutomaticImportEnabled(value);
			}

			internal void ApplyManualFence()
			{
				Table.CheckBindingsChanged();
			}

			/// <summary>
			/// A binding becomes active when its element is flagged as default or its name equals
			/// ActiveBindingName; last-imported is chosen the same way. If several qualify, the
			/// last one read wins. A present connector is told about the table. Returns false,
			/// adding nothing, when ReadBinding returns null.
			/// </summary>
			internal bool TryReadImporter(XmlReader reader)
			{
				bool isDefault;
				bool isLastImported;
				NamedDataBinding binding = NamedDataBinding.ReadBinding(reader, Context, Table, null, "Importer", Table.Parent.GetHostHelper(), out isDefault, out isLastImported);
				if (binding != null)
				{
					Table.importBindingList.Add(binding);
					if (isDefault || ActiveBindingName == binding.Name)
					{
						Table.activeImportBinding = binding;
					}
					if (isLastImported || LastBindingName == binding.Name)
					{
						Table.lastImportedBinding = binding;
					}
					if (binding.Connector != null)
					{
						binding.Connector.AddBinding(Table);
					}
					if (binding.ProviderId() != Guid.Empty)
					{
						Table.Parent.GetScheduleHelper().RegisterId(binding.ProviderId());
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Export-side counterpart: routes each export attribute to a table setter and selects one
		/// active export binding.
		/// </summary>
		private sealed class ExportSettingsReader
		{
			public XmlReader Reader;

			public BoundTable Table;

			public string ActiveBindingName;

			public XmlReadContext Context;

			public Action<bool> ExportOnRunCompleteAction;

			public Action<bool> RiskAnalysisAction;

			public Action<bool> ReplicationAction;

			public Action<bool> PublishPlanAction;

			public Action<bool> ProjectSaveAction;

			public Action<bool> PlanProjectSaveAction;

			public Action<string> ActiveExportBindingAction;

			internal void ReadSettings(XmlReader reader)
			{
				XmlFormatter.ReadBoolAttribute(Reader, "ExportOnRunComplete", ExportOnRunCompleteAction ?? (ExportOnRunCompleteAction = SetExportOnRunComplete));
				XmlFormatter.ReadBoolAttribute(Reader, "ExportOnRiskAnalysisRunComplete", RiskAnalysisAction ?? (RiskAnalysisAction = SetExportOnRiskAnalysis));
				XmlFormatter.ReadBoolAttribute(Reader, "ExportOnExperimentReplicationRunComplete", ReplicationAction ?? (ReplicationAction = SetExportOnReplication));
				XmlFormatter.ReadBoolAttribute(Reader, "ExportOnPublishPlan", PublishPlanAction ?? (PublishPlanAction = SetExportOnPublishPlan));
				XmlFormatter.ReadBoolAttribute(Reader, "ExportOnProjectSave", ProjectSaveAction ?? (ProjectSaveAction = SetExportOnProjectSave));
				XmlFormatter.ReadBoolAttribute(Reader, "ExportPlanOnProjectSave", PlanProjectSaveAction ?? (PlanProjectSaveAction = SetExportPlanOnProjectSave));
				// Stores only the name; TryReadExporter compares each exporter's name against it.
				XmlFormatter.ReadBoolAttribute(Reader, "ActiveExportDataBinding", ActiveExportBindingAction ?? (ActiveExportBindingAction = SetActiveBinding));
			}

			internal void SetExportOnRunComplete(bool value)
			{
				Table.SetImportSuspended(value);
			}

			internal void SetExportOnRiskAnalysis(bool value)
			{
				Table.SetExportSuspended(value);
			}

			internal void SetExportOnReplication(bool value)
			{
				Table.SetIncludeInRun(value);
			}

			internal void SetExportOnPublishPlan(bool value)
			{
				Table.SetIncludeInExport(value);
			}

			internal void SetExportOnProjectSave(bool value)
			{
				Table.SetRequiresRefresh(value);
			}

			internal void SetExportPlanOnProjectSave(bool value)
			{
				Table.SetRequiresExportRefresh(value);
			}

			internal void SetActiveBinding(string value)
			{
				ActiveBindingName = value;
			}

			/// <summary>
			/// Only the active export binding is chosen here, by default flag or by a name match
			/// against ActiveBindingName; a later match replaces an earlier one.
			/// </summary>
			internal bool TryReadExporter(XmlReader reader)
			{
				bool isDefault;
				bool isLastImported;
				NamedDataBinding binding = NamedDataBinding.ReadBinding(reader, Context, Table, null, "Exporter", Table.Parent.GetConnectorHelper(), out isDefault, out isLastImported);
				if (binding != null)
				{
					Table.exportBindingList.Add(binding);
					if (isDefault || ActiveBindingName == binding.Name)
					{
						Table.exportBinding = binding;
					}
					if (binding.Connector != null)
					{
						binding.Connector.AddBinding(Table);
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Receives the raw integer ImportMode value so ProviderReader can branch on it.
		/// </summary>
		private sealed class ModeCapture
		{
			public int ModeValue;
			public ModeCapture()
			{
			}
			internal void SetModeValue(int value)
			{
				ModeValue = value;
			}
		}

		/// <summary>
		/// Reads a provider element's id, import flags and binary settings into its fields;
		/// CreateProviderBinding then turns them into the table's active import binding.
		/// </summary>
		private sealed class ProviderReader
		{
			public Guid ProviderId;
			public XmlReader reader;
			public BoundTable table;

			public byte[] providerSettingsData;

			public string providerName;

			public Action<TableImportMode> importModeAction;

			public Action<bool> manualImportAction;

			public Action<TableImportType> importTypeAction;

			public Action<byte[]> settingsAction;
			public XmlFormatter.ReadBodyHandler providerSettingsHandler;

			internal void ReadProvider(XmlReader element)
			{
				ModeCapture modeCapture = new ModeCapture();
				string attribute = element.GetAttribute("ProviderId");
				if (!string.IsNullOrEmpty(attribute))
				{
					// new Guid throws FormatException when the text is not a GUID; an absent or
					// empty attribute leaves ProviderId as it was.
					ProviderId = new Guid(attribute);
				}
				// -1 marks "no integer read". A value of 0 maps to Automatic and 1 to Manual. Any
				// other value, including the -1 left when the callback is never invoked, falls
				// back to reading ImportMode through the enum setter. Example: reading 1 sets
				// Manual and skips the second read.
				modeCapture.ModeValue = -1;
				XmlFormatter.ReadBoolAttribute(reader, "ImportMode", new Action<int>(modeCapture.SetModeValue));
				if (modeCapture.ModeValue == 0)
				{
					table.ImportMode = TableImportMode.Automatic;
				}
				else if (modeCapture.ModeValue == 1)
				{
					table.ImportMode = TableImportMode.Manual;
				}
				else
				{
					XmlFormatter.ReadBoolAttribute(reader, "ImportMode", importModeAction ?? (importModeAction = SetImportMode));
				}
				XmlFormatter.ReadBoolAttribute(reader, "AllowManualImportForOperationalPlanning", manualImportAction ?? (manualImportAction = SetManualImport));
				XmlFormatter.ReadBoolAttribute(reader, "ImportType", importTypeAction ?? (importTypeAction = SetImportType));
			}

			internal void SetImportMode(TableImportMode value)
			{
				table.ImportMode = value;
			}

			internal void SetManualImport(bool value)
			{
				table.SetImportPending(value);
			}

			internal void SetImportType(TableImportType value)
			{
				table.ImportType = value;
			}

			/// <summary>
			/// Reads the ProviderSettings element and passes its body to TryReadSettingsBlob, which
			/// stores the binary data in providerSettingsData for CreateProviderBinding.
			/// </summary>
			internal bool TryReadProviderSettings(XmlReader element)
			{
				return XmlFormatter.ReadSimpleElement(element, "ProviderSettings", null, providerSettingsHandler ?? (providerSettingsHandler = TryReadSettingsBlob));
			}

			internal bool TryReadSettingsBlob(XmlReader element)
			{
				return XmlFormatter.ReadBinaryData(element, settingsAction ?? (settingsAction = SetSettingsData));
			}

			internal void SetSettingsData(byte[] value)
			{
				providerSettingsData = value;
			}

			/// <summary>
			/// Uses whatever providerName, ProviderId and settings bytes have been read so far, so
			/// it must run after ReadProvider and the settings read. The new binding replaces any
			/// earlier active import binding.
			/// </summary>
			internal void CreateProviderBinding(XmlReader element)
			{
				table.activeImportBinding = new NamedDataBinding(providerName, table, ProviderId, providerSettingsData);
				table.importBindingList.Add(table.activeImportBinding);
			}
		}

		/// <summary>
		/// Matches by reference identity, so an equal-named but distinct binding does not match.
		/// </summary>
		private sealed class ImportBindingMatcher
		{
			public ITableImportBinding Binding;

			internal bool Matches(NamedDataBinding binding)
			{
				return binding == Binding;
			}
		}

		/// <summary>
		/// Compares names through StringExtensions.IsSameIgnoreCaseAlt; ExportNameMatcher applies
		/// the same test to export bindings.
		/// </summary>
		private sealed class ImportNameMatcher
		{
			public string Name;

			internal bool MatchesName(NamedDataBinding binding)
			{
				return StringExtensions.IsSameIgnoreCaseAlt(binding.Name, Name);
			}
		}

		private sealed class ExportNameMatcher
		{
			public string Name;

			internal bool MatchesName(NamedDataBinding binding)
			{
				return StringExtensions.IsSameIgnoreCaseAlt(binding.Name, Name);
			}
		}

		private sealed class ExportBindingMatcher
		{
			public IDataExportBinding Binding;

			internal bool Matches(NamedDataBinding binding)
			{
				return binding == Binding;
			}
		}

		/// <summary>
		/// Keeps only ColorProperty instances. When several are passed in, the last one wins, and
		/// other property types leave captured unchanged.
		/// </summary>
		private sealed class RunSpaceCapture
		{
			public PropertyDefinition captured;

			internal void Capture(PropertyDefinition property)
			{
				if (property is ColorProperty)
				{
					captured = property;
				}
			}
		}

		/// <summary>
		/// Matches index properties that share the captured property's owner; OwnerKeySearch and
		/// OwnerKeyLookup apply the same test.
		/// </summary>
		private sealed class OwnerKeyFilter
		{
			public TableIndexProperty Owner;

			internal bool Matches(TableIndexProperty item)
			{
				return item.GetOwner() == Owner.GetOwner();
			}
		}

		private sealed class OwnerKeySearch
		{
			public TableIndexProperty Owner;

			internal bool Matches(TableIndexProperty item)
			{
				return item.GetOwner() == Owner.GetOwner();
			}
		}

		private sealed class OwnerKeyLookup
		{
			public TableIndexProperty Owner;

			internal bool Matches(TableIndexProperty item)
			{
				return item.GetOwner() == Owner.GetOwner();
			}
		}

		/// <summary>
		/// Single-use enumerable and enumerator in one object that yields four parts built from the
		/// source table target. State values 0 to 3 name the next part, 4 means finished, -1 marks
		/// a part being produced, and -2 marks disposed or not yet started. threadId records the
		/// creating thread for GetEnumerator's reuse check.
		/// </summary>
		private sealed class ColumnValueEnumerator : IEnumerable<object>, IEnumerable, IEnumerator<object>, IEnumerator, IDisposable
		{
			private int state;

			private object current;

			private int threadId;

			private TableTarget source;

			public TableTarget Source;

			[DebuggerHidden]
			public ColumnValueEnumerator(int state)
			{
				this.state = state;
				threadId = Environment.CurrentManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				state = -2;
			}

			/// <summary>
			/// Each call builds the next part from source and advances state by one; in state 4, -1
			/// or -2 it returns false. Example: at state 0, four calls return ImportPart,
			/// ExportPart, ProviderPart and KeyColumn, and the fifth returns false.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				switch (state)
				{
				default:
					return false;
				case 0:
					state = -1;
					current = new ImportPart(source);
					state = 1;
					return true;
				case 1:
					state = -1;
					current = new ExportPart(source);
					state = 2;
					return true;
				case 2:
					state = -1;
					current = new ProviderPart(source);
					state = 3;
					return true;
				case 3:
					state = -1;
					current = new KeyColumn(source);
					state = 4;
					return true;
				case 4:
					state = -1;
					return false;
				}
			}

			object IEnumerator<object>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			/// <summary>
			/// Restarting is unsupported; enumerate again by calling GetEnumerator.
			/// </summary>
			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			/// <summary>
			/// Reuses this object only when its state is -2 and the call comes from the creating
			/// thread. Otherwise, including a second call after reuse set state to 0, a fresh
			/// instance starting at state 0 is made. Either way Source is copied into source, the
			/// field MoveNext reads.
			/// </summary>
			[DebuggerHidden]
			IEnumerator<object> IEnumerable<object>.GetEnumerator()
			{
				ColumnValueEnumerator enumerator;
				if (state == -2 && threadId == Environment.CurrentManagedThreadId)
				{
					state = 0;
					enumerator = this;
				}
				else
				{
					enumerator = new ColumnValueEnumerator(0);
				}
				enumerator.source = Source;
				return enumerator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<object>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Matches key properties whose owning table is the same as Element's; ColumnRemoveContext
		/// and ColumnCountContext apply the same test.
		/// </summary>
		private sealed class ColumnAddContext
		{
			public TableKeyProperty Element;

			internal bool Matches(TableKeyProperty item)
			{
				return item.OwnerTable == Element.OwnerTable;
			}
		}

		private sealed class ColumnRemoveContext
		{
			public TableKeyProperty Element;

			internal bool Matches(TableKeyProperty item)
			{
				return item.OwnerTable == Element.OwnerTable;
			}
		}

		private sealed class ColumnCountContext
		{
			public TableKeyProperty Element;

			internal bool Matches(TableKeyProperty item)
			{
				return item.OwnerTable == Element.OwnerTable;
			}
		}
	}
}
