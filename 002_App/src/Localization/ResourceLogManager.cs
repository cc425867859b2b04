/*
 * Manages fifteen result logs of a model session, each a binding list created only when first
 * requested, whose saved contents wait in an archive stream until then. The constructor pairs
 * every log with a factory, overloaded binary read and write methods picked by list type, a
 * refresh action, an archive file name pattern and an XML element name, and gathers them in the
 * logs array the bulk methods walk. Saving writes each non-empty log as an archive entry plus an
 * XML element naming it; loading only opens that entry, and the first GetList call reads it.
 * Change events stay off except around a reset or clear.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using GalteZa;
using Linq = System.Linq;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Localization
{
	internal class ResourceLogManager
	{
		private const string LegacySuffix	= ""; 
		private const string CurrentSuffix	= "_v2"; 
		private const string CurrentElementSuffix	= "_v2"; 
		/// <summary>
		/// Source of the object definition whose collections every ReadLog and WriteLog helper
		/// hands to the log's binary format.
		/// </summary>
		private readonly App.Experiments.ModelSession		session;
		// the group of log files and associated metadata stored in a binding list
		// these binding lists are created on demand
		private readonly DeferredLogList<Properties.ResourceUsageLog, Tables.ResourceUsageRecord>		resourceUsageLog;
		private readonly DeferredLogList<AllocationModel.ResourceStateLog, Bindings.ResourceStateRecord>		resourceStateLog;
		private readonly DeferredLogList<AllocationModel.ResourceCapacityLog, Q.ResourceCapacityRecord>		resourceCapacityLog;
		private readonly DeferredLogList<Allocation.ConstraintLog, Recording.ConstraintRecord>		constraintLog;
		private readonly DeferredLogList<ModelHelpers.UsageLog, DataTable2.TransporterUsageRecord>		transporterUsageLog;
		private readonly DeferredLogList<PeriodicStatistics.ObservationLog, PeriodicStatistics.ObservationRecord>		stateObservationLog;
		private readonly DeferredLogList<PeriodicStatistics.TallyObservationLog, PeriodicStatistics.TallyObservationRecord>		tallyObservationLog;
		private readonly DeferredLogList<PeriodicStatistics.MaterialUsageLog, PeriodicStatistics.MaterialUsageRecord>		materialUsageLog;
		private readonly DeferredLogList<Allocation.InventoryReviewLog, Allocation.InventoryReviewRecord>		inventoryReviewLog;
		private readonly DeferredLogList<PeriodicStatistics.TaskLog, Recording.TaskRecord>		taskLog;
		private readonly DeferredLogList<PeriodicStatistics.GridColumnBlock, PeriodicStatistics.TaskStateRecord>		taskStateLog;
		private readonly DeferredLogList<AllocationModel.ResourceInfoLog, AllocationModel.ResourceInfoRecord>		resourceInfoLog;
		private readonly DeferredLogList<PeriodicStatistics.PeriodicOutputStatisticLog, PeriodicStatistics.PeriodicOutputStatisticRecord>		periodicOutputStatisticLog;
		private readonly DeferredLogList<PeriodicStatistics.PeriodicStateStatisticLog, PeriodicStatistics.PeriodicStateStatisticRecord>		periodicStateStatisticLog;
		private readonly DeferredLogList<PeriodicStatistics.PeriodicTallyStatisticLog, PeriodicStatistics.PeriodicTallyStatisticRecord>		periodicTallyStatisticLog;
		/// <summary>
		/// Every log, in the order WriteLogs saves them and ReadLogs tries them; a log left out of
		/// this array would be skipped by saving, loading, clearing and the binding resets.
		/// </summary>
		private readonly IDeferredLog[] logs;
		/// <summary>
		/// Nothing is created or read here: each DeferredLogList only stores delegates, and the
		/// ReadLog and WriteLog method groups bind to the overload whose first parameter matches
		/// that log's list type.
		/// </summary>
		public ResourceLogManager(App.Experiments.ModelSession session)
		{
			this.session = session;
			resourceUsageLog = new DeferredLogList<Properties.ResourceUsageLog, Tables.ResourceUsageRecord>(CreateResourceUsageLog, ReadLog, log => log.RefreshBindings(), "{0}ResourceUsage.log", WriteLog, "ResourceUsageLog");
			constraintLog = new DeferredLogList<Allocation.ConstraintLog, Recording.ConstraintRecord>(CreateConstraintLog, ReadLog, log => log.RefreshBindings(), "{0}Constraint.log", WriteLog, "ConstraintLog");
			resourceStateLog = new DeferredLogList<AllocationModel.ResourceStateLog, Bindings.ResourceStateRecord>(CreateResourceStateLog, ReadLog, log => log.RefreshBindings(), "{0}ResourceState.log", WriteLog, "ResourceStateLog");
			resourceCapacityLog = new DeferredLogList<AllocationModel.ResourceCapacityLog, Q.ResourceCapacityRecord>(CreateResourceCapacityLog, ReadLog, log => log.RefreshBindings(), "{0}ResourceCapacity.log", WriteLog, "ResourceCapacityLog");
			transporterUsageLog = new DeferredLogList<ModelHelpers.UsageLog, DataTable2.TransporterUsageRecord>(CreateTransporterUsageLog, ReadLog, log => log.RefreshBindings(), "{0}TransporterUsage.log", WriteLog, "TransporterUsageLog");
			stateObservationLog = new DeferredLogList<PeriodicStatistics.ObservationLog, PeriodicStatistics.ObservationRecord>(CreateStateObservationLog, ReadLog, log => log.RefreshBindings(), "{0}StateObservation.log", WriteLog, "StateObservationLog");
			tallyObservationLog = new DeferredLogList<PeriodicStatistics.TallyObservationLog, PeriodicStatistics.TallyObservationRecord>(CreateTallyObservationLog, ReadLog, log => log.RefreshBindings(), "{0}TallyObservation.log", WriteLog, "TallyObservationLog");
			materialUsageLog = new DeferredLogList<PeriodicStatistics.MaterialUsageLog, PeriodicStatistics.MaterialUsageRecord>(CreateMaterialUsageLog, ReadLog, log => log.RefreshBindings(), "{0}MaterialUsage.log", WriteLog, "MaterialUsageLog");
			inventoryReviewLog = new DeferredLogList<Allocation.InventoryReviewLog, Allocation.InventoryReviewRecord>(CreateInventoryReviewLog, ReadLog, log => log.RefreshBindings(), "{0}InventoryReview.log", WriteLog, "InventoryReviewLog");
			taskLog = new DeferredLogList<PeriodicStatistics.TaskLog, Recording.TaskRecord>(CreateTaskLog, ReadLog, log => log.RefreshBindings(), "{0}Task.log", WriteLog, "TaskLog");
			taskStateLog = new DeferredLogList<PeriodicStatistics.GridColumnBlock, PeriodicStatistics.TaskStateRecord>(CreateTaskStateLog, ReadLog, log => log.RefreshBindings(), "{0}TaskState.log", WriteLog, "TaskStateLog");
			resourceInfoLog = new DeferredLogList<AllocationModel.ResourceInfoLog, AllocationModel.ResourceInfoRecord>(CreateResourceInfoLog, ReadLog, log => log.RefreshBindings(), "{0}ResourceInfo.log", WriteLog, "ResourceInfoLog");
			// This is the only log whose refresh action calls ResetRecordBindings; all the others
			// call RefreshBindings.
			periodicOutputStatisticLog = new DeferredLogList<PeriodicStatistics.PeriodicOutputStatisticLog, PeriodicStatistics.PeriodicOutputStatisticRecord>(CreatePeriodicOutputStatisticLog, ReadLog, log => log.ResetRecordBindings(), "{0}PeriodicOutputStatistic.Log", WriteLog, "PeriodicOutputStatisticLog");
			periodicStateStatisticLog = new DeferredLogList<PeriodicStatistics.PeriodicStateStatisticLog, PeriodicStatistics.PeriodicStateStatisticRecord>(CreatePeriodicStateStatisticLog, ReadLog, log => log.RefreshBindings(), "{0}PeriodicStateStatistic.Log", WriteLog, "PeriodicStateStatisticLog");
			periodicTallyStatisticLog = new DeferredLogList<PeriodicStatistics.PeriodicTallyStatisticLog, PeriodicStatistics.PeriodicTallyStatisticRecord>(CreatePeriodicTallyStatisticLog, ReadLog, log => log.RefreshBindings(), "{0}PeriodicTallyStatistic.Log", WriteLog, "PeriodicTallyStatisticLog");
			// The array order differs from the field order, and it is the order in which archive
			// entries and XML elements are written.
			logs = new IDeferredLog[]{resourceStateLog, resourceCapacityLog, resourceUsageLog, constraintLog, transporterUsageLog, stateObservationLog, tallyObservationLog, materialUsageLog, inventoryReviewLog, taskLog, taskStateLog, resourceInfoLog, periodicOutputStatisticLog, periodicStateStatisticLog, periodicTallyStatisticLog};
		}
		// update the log windows when we are done adding stuff
		internal void ResetAllBindings()
		{
			// turn events back on
			foreach(var log in logs) log.RaiseListChangedEvents = true;
			// refresh the views of the binding lists
			foreach(var log in logs) log.ResetBindings();
			// turn events back off again
			foreach(var log in logs) log.RaiseListChangedEvents = false;
		}
		// clear all the binding lists
		internal void ClearAllLogs()
		{
			// Deferred streams are disposed first because the RaiseListChangedEvents and
			// BindingList accesses below go through GetList, which would otherwise read every
			// pending archive entry only to discard it. Those accesses also create any list not
			// yet made, so afterwards every log exists and is empty.
			foreach (IDeferredLog log in logs) log.ClearDeferredLog();
			foreach (var log in logs) log.RaiseListChangedEvents = true;
			// Clearing with events on lets bound views see the empty list; events go off again so
			// later record additions do not raise one event each.
			foreach (var log in logs) log.BindingList.Clear();
			foreach (var log in logs) log.RaiseListChangedEvents = false;
		}
		// checks if any log window contains data
		[SpecialName]
		internal bool HasAnyLogData()
		{
			// Creates and loads nothing: a log counts as having data when its list holds records
			// or when an archive stream is still waiting to be read, so a document that was read
			// but never viewed still reports true.
			return Linq::Enumerable.Any( logs, log => log.HasLogData );
		}
		private Properties.ResourceUsageLog CreateResourceUsageLog()
		{
			// Factory handed to resourceUsageLog; it runs on the first GetList call, not in the
			// constructor.
			return new Properties.ResourceUsageLog(session, false, true);
		}
		/// <summary>
		/// Logs whose saved data is still unread are skipped inside DeferredLogList; for every
		/// other log the list is created if needed and its refresh action runs with change events
		/// on.
		/// </summary>
		internal void NotifyAllStatusDisplayUnitsChanged()
		{
			foreach (var log in logs)
			{
				log.NotifyStatusDisplayUnitsChanged();
			}
		}

		/// <summary>
		/// Each ReadLog overload passes the same object-definition collection as its WriteLog
		/// partner, here the animation settings, so a change to one side has to be matched on the
		/// other; this read also takes the schedule helper, which the write does not.
		/// </summary>
		private void ReadLog(Properties.ResourceUsageLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().GetScheduleHelper(), session.GetObjectDefinition().getAnimationSettings(), false);
		}

		/// <summary>
		/// Called by WriteToXml with a BinaryWriter over a new archive entry; the caller closes the
		/// writer and the entry stream after this returns.
		/// </summary>
		private void WriteLog(Properties.ResourceUsageLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getAnimationSettings());
		}

		private Allocation.ConstraintLog CreateConstraintLog()
		{
			return new Allocation.ConstraintLog(session, false, true);
		}

		private void ReadLog(Allocation.ConstraintLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().getExpressionStore(), false);
		}

		private void WriteLog(Allocation.ConstraintLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getExpressionStore());
		}

		private AllocationModel.ResourceStateLog CreateResourceStateLog()
		{
			return new AllocationModel.ResourceStateLog(session, false, true);
		}

		private void ReadLog(AllocationModel.ResourceStateLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().getTagCollection(), false);
		}

		private void WriteLog(AllocationModel.ResourceStateLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getTagCollection());
		}

		private AllocationModel.ResourceCapacityLog CreateResourceCapacityLog()
		{
			// Unlike the resource usage, constraint and resource state factories, this one and all
			// those after it pass only one boolean to the log constructor.
			return new AllocationModel.ResourceCapacityLog(session, false);
		}

		private void ReadLog(AllocationModel.ResourceCapacityLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().getDataCollection(), false);
		}

		private void WriteLog(AllocationModel.ResourceCapacityLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getDataCollection());
		}

		private ModelHelpers.UsageLog CreateTransporterUsageLog()
		{
			return new ModelHelpers.UsageLog(session, false);
		}

		private void ReadLog(ModelHelpers.UsageLog log, BinaryReader reader)
		{
			// Like the resource usage read, this passes the schedule helper in addition to the
			// collection that the matching write uses.
			log.ReadBinary(reader, session, session.GetObjectDefinition().GetScheduleHelper(), session.GetObjectDefinition().getResourceSettings(), false);
		}

		private void WriteLog(ModelHelpers.UsageLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getResourceSettings());
		}

		private PeriodicStatistics.ObservationLog CreateStateObservationLog()
		{
			return new PeriodicStatistics.ObservationLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.ObservationLog log, BinaryReader reader)
		{
			// This log type names its binary methods Deserialize and Serialize; the delegate
			// signature hides that difference from DeferredLogList.
			log.Deserialize(reader, session, session.GetObjectDefinition().GetResourceCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.ObservationLog log, BinaryWriter writer)
		{
			log.Serialize(writer, session.GetObjectDefinition().GetResourceCollection());
		}

		private PeriodicStatistics.TallyObservationLog CreateTallyObservationLog()
		{
			return new PeriodicStatistics.TallyObservationLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.TallyObservationLog log, BinaryReader reader)
		{
			// This type uses ReadFrom and WriteTo for the same role, here against the node
			// collection.
			log.ReadFrom(reader, session, session.GetObjectDefinition().GetNodeCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.TallyObservationLog log, BinaryWriter writer)
		{
			log.WriteTo(writer, session.GetObjectDefinition().GetNodeCollection());
		}

		private PeriodicStatistics.MaterialUsageLog CreateMaterialUsageLog()
		{
			return new PeriodicStatistics.MaterialUsageLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.MaterialUsageLog log, BinaryReader reader)
		{
			// LoadFrom and SaveTo play the read and write roles for this type, against the view
			// settings.
			log.LoadFrom(reader, session, session.GetObjectDefinition().getViewSettings(), false);
		}

		private void WriteLog(PeriodicStatistics.MaterialUsageLog log, BinaryWriter writer)
		{
			log.SaveTo(writer, session.GetObjectDefinition().getViewSettings());
		}

		private Allocation.InventoryReviewLog CreateInventoryReviewLog()
		{
			return new Allocation.InventoryReviewLog(session, false);
		}

		private void ReadLog(Allocation.InventoryReviewLog log, BinaryReader reader)
		{
			log.LoadFrom(reader, session, session.GetObjectDefinition().getTaskSettings(), false);
		}

		private void WriteLog(Allocation.InventoryReviewLog log, BinaryWriter writer)
		{
			log.SaveTo(writer, session.GetObjectDefinition().getTaskSettings());
		}

		private PeriodicStatistics.TaskLog CreateTaskLog()
		{
			return new PeriodicStatistics.TaskLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.TaskLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().getStateCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.TaskLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getStateCollection());
		}

		private PeriodicStatistics.GridColumnBlock CreateTaskStateLog()
		{
			// The task state log's list type is GridColumnBlock, so this factory and its ReadLog
			// and WriteLog overloads are chosen by that type.
			return new PeriodicStatistics.GridColumnBlock(session, false);
		}

		private void ReadLog(PeriodicStatistics.GridColumnBlock log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().getStatisticsSettings(), false);
		}

		private void WriteLog(PeriodicStatistics.GridColumnBlock log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().getStatisticsSettings());
		}

		private AllocationModel.ResourceInfoLog CreateResourceInfoLog()
		{
			return new AllocationModel.ResourceInfoLog(session, false);
		}

		private void ReadLog(AllocationModel.ResourceInfoLog log, BinaryReader reader)
		{
			log.ReadFrom(reader, session, session.GetObjectDefinition().getSourceCollection(), false);
		}

		private void WriteLog(AllocationModel.ResourceInfoLog log, BinaryWriter writer)
		{
			log.WriteTo(writer, session.GetObjectDefinition().getSourceCollection());
		}

		private PeriodicStatistics.PeriodicOutputStatisticLog CreatePeriodicOutputStatisticLog()
		{
			return new PeriodicStatistics.PeriodicOutputStatisticLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.PeriodicOutputStatisticLog log, BinaryReader reader)
		{
			log.ReadRecordsBinary(reader, session, session.GetObjectDefinition().GetLinkCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.PeriodicOutputStatisticLog log, BinaryWriter writer)
		{
			log.WriteRecordsBinary(writer, session.GetObjectDefinition().GetLinkCollection());
		}

		private PeriodicStatistics.PeriodicStateStatisticLog CreatePeriodicStateStatisticLog()
		{
			return new PeriodicStatistics.PeriodicStateStatisticLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.PeriodicStateStatisticLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().GetRouteCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.PeriodicStateStatisticLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().GetRouteCollection());
		}

		private PeriodicStatistics.PeriodicTallyStatisticLog CreatePeriodicTallyStatisticLog()
		{
			return new PeriodicStatistics.PeriodicTallyStatisticLog(session, false);
		}

		private void ReadLog(PeriodicStatistics.PeriodicTallyStatisticLog log, BinaryReader reader)
		{
			log.ReadBinary(reader, session, session.GetObjectDefinition().GetPathCollection(), false);
		}

		private void WriteLog(PeriodicStatistics.PeriodicTallyStatisticLog log, BinaryWriter writer)
		{
			log.WriteBinary(writer, session.GetObjectDefinition().GetPathCollection());
		}

		[SpecialName]
		public Properties.ResourceUsageLog GetResourceUsageLog()
		{
			// Every public log getter goes through GetList, so the first call creates the list,
			// and a call made while an archive stream is pending reads that stream into the list
			// and resets bindings once.
			return resourceUsageLog.GetList();
		}

		[SpecialName]
		public AllocationModel.ResourceStateLog GetResourceStateLog()
		{
			return resourceStateLog.GetList();
		}

		[SpecialName]
		public AllocationModel.ResourceCapacityLog GetResourceCapacityLog()
		{
			return resourceCapacityLog.GetList();
		}

		[SpecialName]
		public Allocation.ConstraintLog GetConstraintLog()
		{
			return constraintLog.GetList();
		}

		[SpecialName]
		public ModelHelpers.UsageLog GetTransporterUsageLog()
		{
			return transporterUsageLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.ObservationLog GetStateObservationLog()
		{
			return stateObservationLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.TallyObservationLog GetTallyObservationLog()
		{
			return tallyObservationLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.MaterialUsageLog GetMaterialUsageLog()
		{
			return materialUsageLog.GetList();
		}

		[SpecialName]
		public Allocation.InventoryReviewLog GetInventoryReviewLog()
		{
			return inventoryReviewLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.TaskLog GetTaskLog()
		{
			return taskLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.GridColumnBlock GetTaskStateLog()
		{
			return taskStateLog.GetList();
		}

		[SpecialName]
		public AllocationModel.ResourceInfoLog GetResourceInfoLog()
		{
			return resourceInfoLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.PeriodicOutputStatisticLog GetPeriodicOutputStatisticLog()
		{
			return periodicOutputStatisticLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.PeriodicStateStatisticLog GetPeriodicStateStatisticLog()
		{
			return periodicStateStatisticLog.GetList();
		}

		[SpecialName]
		public PeriodicStatistics.PeriodicTallyStatisticLog GetPeriodicTallyStatisticLog()
		{
			return periodicTallyStatisticLog.GetList();
		}

		[SpecialName]
		public string GetResourceUsageLogFileName()
		{
			// The file name getters return the archive entry name from the last FileRef read for
			// that log, not the saving pattern; they return null if none was read, and loading or
			// clearing the data does not reset it.
			return resourceUsageLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetResourceStateLogFileName()
		{
			return resourceStateLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetResourceCapacityLogFileName()
		{
			return resourceCapacityLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetConstraintLogFileName()
		{
			return constraintLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetTransporterUsageLogFileName()
		{
			return transporterUsageLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetStateObservationLogFileName()
		{
			return stateObservationLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetTallyObservationLogFileName()
		{
			return tallyObservationLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetMaterialUsageLogFileName()
		{
			return materialUsageLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetInventoryReviewLogFileName()
		{
			return inventoryReviewLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetTaskLogFileName()
		{
			return taskLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetTaskStateLogFileName()
		{
			return taskStateLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetResourceInfoLogFileName()
		{
			return resourceInfoLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetPeriodicOutputStatisticLogFileName()
		{
			return periodicOutputStatisticLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetPeriodicStateStatisticLogFileName()
		{
			return periodicStateStatisticLog.GetDeferredFileName();
		}

		[SpecialName]
		public string GetPeriodicTallyStatisticLogFileName()
		{
			return periodicTallyStatisticLog.GetDeferredFileName();
		}

		internal void WriteLogs(XmlWriter writer, Xml.ItemsDocumentWriter zipArchive, string suffix)
		{
			// When the document writer reports IsNotHidden as false, nothing is written for any
			// log, neither archive entries nor XML elements.
			if (!zipArchive.IsNotHidden)
				return;
			// save each of the logs
			foreach (var item in logs)
				item.WriteToXml(writer, zipArchive, suffix);
		}
		/// <summary>
		/// Stops at the first log whose element matches, trying the bare element name and then the
		/// name with '_v2' that WriteToXml emits, and returns true; false means no log consumed the
		/// current element.
		/// </summary>
		internal bool ReadLogs(XmlReader reader, Xml.XmlReadContext context)
		{
			// handle each of the logs
			foreach (var item in logs)
				if (item.ReadLogElement(reader, context, "") || item.ReadLogElement(reader, context, "_v2"))
					return true;
			return false;
		}
		/// <summary>
		/// Non-generic view of DeferredLogList, so that all fifteen logs can share one array
		/// despite their different list and record types.
		/// </summary>
		private interface IDeferredLog {
			/// <summary>
			/// Implemented through GetList, so reading it creates the list and loads any pending
			/// data.
			/// </summary>
			System.ComponentModel.IBindingList BindingList { get; }
			bool HasLogData { get; }
			void NotifyStatusDisplayUnitsChanged();
			void ClearDeferredLog();
			void WriteToXml(XmlWriter writer, Xml.ItemsDocumentWriter documentWriter, string suffix);
			bool ReadLogElement(XmlReader reader, Xml.XmlReadContext context, string suffix);
			bool RaiseListChangedEvents { get; set; }
			void ResetBindings();
		}
		/// <summary>
		/// Wraps one log: the list is built lazily from the factory, and data found in a saved
		/// document stays in deferredStream until the list is first needed. RaiseListChangedEvents
		/// is kept off by default so bulk loading does not fire per-item events.
		/// </summary>
		private class DeferredLogList<TList, TRecord> : IDeferredLog where TList : BindingList<TRecord> {
			private readonly Func<TList>			factory;
			private readonly Action<TList, BinaryReader>	readAction;
			private readonly Action<TList>			refreshAction;
			private readonly string				fileNameFormat;
			private readonly Action<TList, BinaryWriter>	writeAction;
			private readonly string				elementName;
			/// <summary>
			/// Null until the first GetList call; once created it is never replaced, only cleared.
			/// </summary>
			private TList					list;
			/// <summary>
			/// Open archive stream for saved data not yet read into list; null when there is none,
			/// or after it has been loaded or discarded.
			/// </summary>
			private Stream					deferredStream;
			/// <summary>
			/// Archive entry name from the last matched FileRef; it is kept after the stream has
			/// been loaded.
			/// </summary>
			private string					deferredFileName;
			internal DeferredLogList(Func<TList> factory, Action<TList, BinaryReader> readAction, Action<TList> refreshAction, string fileNameFormat, Action<TList, BinaryWriter> writeAction, string elementName)
			{
				this.factory = factory;
				this.readAction = readAction;
				this.refreshAction = refreshAction;
				this.fileNameFormat = fileNameFormat;
				this.writeAction = writeAction;
				this.elementName = elementName;
			}
			[SpecialName]
			public TList GetList()
			{
				// A freshly created list starts with events off, so the records the read action
				// adds do not each notify bound views.
				if (list == null) {
					list = factory();
					list.RaiseListChangedEvents = false;
				}
				// After loading, one reset with events briefly on lets views redraw once; loading
				// nulls the stream, so later calls skip this block.
				if (deferredStream != null) {
					LoadDeferredStream();
					list.RaiseListChangedEvents = true;
					list.ResetBindings();
					list.RaiseListChangedEvents = false;
				}
				return list;
			}
			public IBindingList BindingList {
				get { return GetList(); }
			}
			public bool HasLogData {
				// A pending stream counts as data even before it is read, so WriteToXml still
				// saves logs that were loaded but never opened.
				get { return (list != null && list.Count > 0) || deferredStream != null; }
			}
			public void NotifyStatusDisplayUnitsChanged()
			{
				// Skipped while a stream is pending because the load in GetList ends with its own
				// binding reset; otherwise the list is created if missing and refreshed with
				// events on so views update.
				if (deferredStream == null) {
					var bindingList = GetList();
					bindingList.RaiseListChangedEvents = true;
					refreshAction(bindingList);
					bindingList.RaiseListChangedEvents = false;
				}
			}
			private void LoadDeferredStream()
			{
				if (deferredStream != null) {
					try {
						// Disposing the BinaryReader also disposes deferredStream, so each stream
						// is read at most once.
						using (var reader = new BinaryReader(deferredStream)) {
							readAction(list, reader);
						}
					} catch {
						// Any exception while reading empties the list, so partially read records
						// are not shown; the error itself is not reported.
						list.Clear();
					}
					// Runs after both success and failure, so a stream that failed to read is not
					// tried again on the next GetList call.
					ClearDeferredLog();
				}
			}
			public void ClearDeferredLog()
			{
				// A null field is what HasLogData, GetList and NotifyStatusDisplayUnitsChanged
				// test to know that no load is pending.
				if (deferredStream != null) {
					deferredStream.Dispose();
					deferredStream = null;
				}
			}
			public void WriteToXml(XmlWriter writer, Xml.ItemsDocumentWriter zipArchive, string suffix)
			{
				// check if we should save, i.e. not empty
				if (HasLogData) {
					// The entry name is the pattern with the suffix filled in; for example,
					// '{0}Task.log' with suffix 'Run1' becomes 'Run1Task.log'.
					var entry = zipArchive.Archive.CreateEntry(string.Format(fileNameFormat, suffix));
					using (var stream = entry.OpenWriteStream()) {
						using (var writer2 = new BinaryWriter(stream)) {
							// GetList first loads any still-pending stream, so data read from an
							// earlier document but never viewed is written back rather than lost.
							writeAction(GetList(), writer2);
						}
						// The element name always gets '_v2', whatever suffix was passed, and its
						// FileRef child records the entry name that ReadLogElement later opens.
						writer.WriteStartElement(elementName + "_v2");
						writer.WriteStartElement("FileRef");
						Xml.XmlFormatter.WriteAttribute(writer, "Name", entry.Name);
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
				}
			}
			public bool ReadLogElement(XmlReader reader, Xml.XmlReadContext context, string suffix)
			{
				// Matches only an element named elementName plus the suffix; on a match the
				// FileRef's Name attribute is remembered and its archive entry opened, but nothing
				// is read until GetList.
				return Xml.XmlFormatter.ReadSimpleElement(reader, elementName + suffix, null, logReader =>
					Xml.XmlFormatter.ReadSimpleElement(logReader, "FileRef", fileRefReader => {
						string name = fileRefReader.GetAttribute("Name");
						deferredFileName = name;
						deferredStream = context.Archive().OpenReadStream(name);
					}, null));
			}
			[SpecialName]
			public string GetDeferredFileName()
			{
				return deferredFileName;
			}
			public bool RaiseListChangedEvents
			{
				// Both accessors call GetList, so the manager's bulk toggles create every list and
				// load any pending data.
				get { return GetList().RaiseListChangedEvents; }
				set { GetList().RaiseListChangedEvents = value; }
			}
			public void ResetBindings()
			{
				// BindingList raises its single Reset change only while RaiseListChangedEvents is
				// on, which is why the manager switches events on around this call.
				GetList().ResetBindings();
			}
		}
	}
}
