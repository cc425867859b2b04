/*
 * Holds resource state records in a bindable list and shows them to data grids as columns: every
 * record property, a computed duration column placed after the displayable end time, and one
 * column per log expression. Handlers that the constructor subscribes keep each record's stored
 * expression results in step as expressions are inserted, changed or removed, and raise the
 * matching descriptor events so grids add, refresh or drop that column. Records are saved and
 * loaded as XML or in a binary layout of version, start time, expression names and then records.
 * The same source also defines the expression type, its collection, which forwards edits to the
 * process's publisher, and two descriptor bases.
 */
using System.ComponentModel;
using GalteZa;
using GalteZa.Extensions;
using System.Xml;
using System.IO;
using System;
using System.Collections.Generic;
using Bindings;
using PropertyGrid;
using Scheduling;
using ComponentExtensions;
using Xml;
using Descriptors;
using Properties;
using App.Experiments;
using Properties2;
using Tables;
using Storage;
using Localization;
using Expressions2;

namespace AllocationModel
{
	/// <summary>
	/// IResourceStateLog is a list of <see cref="IResourceStateRecord">IResourceStateRecord instances</see>.
	/// It is a default log and has two export methods that interact with the data export utility.
	/// It can also store any number of <see cref="ILogExpression">interactive log expressions</see> via <see cref="RuntimeLogExpressions">RuntimeLogExpressions</see>
	/// and will store the expression results for each entry.
	/// </summary>
	class ResourceStateLog : BindingList<ResourceStateRecord>, IResourceStateLog, ITypedList
	{
		/// <summary>
		/// Owning session; it may be null, as with the parameterless constructor, and then no
		/// handlers are subscribed and no expression columns are produced.
		/// </summary>
		readonly ModelSession model;
		/// <summary>
		/// Filled by UpdateStartTime when an experiment is added, or by ReadBinary from the stored
		/// value; WriteBinary writes it back out.
		/// </summary>
		DateTime startTime;
		/// <summary>
		/// Computed once per type and shared by all instances; GetItemProperties copies it before
		/// inserting the duration and expression columns.
		/// </summary>
		static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(ResourceStateRecord));

		/// <summary>
		/// Required by DevExpress. Do not use.
		/// </summary>
		[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
		public ResourceStateLog() : this(null, false, true) { }

		/// <summary>
		/// Construct a ResourceStateLog instance
		/// </summary>
		/// <param name="model">IModel that is using this log.</param>
		public ResourceStateLog(ModelSession model, bool preLoadingData = false, bool useRuntimeScript = true)
		{
			this.model = model;
			// The start-time handler is attached only when there is a session and useRuntimeScript
			// is true.
			if (this.model != null & useRuntimeScript)
			{
				this.model.AddExperimentAddedHandler(this.UpdateStartTime);
			}
			// When preloading data, or when the session has no object definition, expression
			// events are not followed, so stored results are not adjusted on later expression
			// edits.
			if (!preLoadingData && this.model != null && this.model.GetObjectDefinition() != null)
			{
				this.model.GetObjectDefinition().getTagCollection().ListChanged += this.OnLogExpressionsListChanged;
				this.model.GetObjectDefinition().elementPublisherB.AddInsertedHandler(this.OnLogExpressionInserted);
				this.model.GetObjectDefinition().elementPublisherB.AddChangedHandler(this.OnLogExpressionRemoved);
			}
		}

		public ModelSession GetOwner()
		{
			return model;
		}

		/// <summary>
		/// Reacts only to ItemChanged; other list change types are left to the publisher handlers.
		/// </summary>
		void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				// The expression is looked up by the event's OldIndex in the session's tag
				// collection.
				ResourceStateLogExpression expression = this.model.GetObjectDefinition().getTagCollection()[e.OldIndex];
				foreach (ResourceStateRecord record in this)
				{
					// Passes the changed property's name, or null when the event carries no
					// descriptor, so that each record can decide whether its cached result must be
					// dropped.
					record.LogExpressionValues.RemoveResultIfReset(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
				}
				// Raising PropertyDescriptorChanged makes bound grids rebuild the column for this
				// expression.
				this.OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<ResourceStateLogExpression, ResourceStateRecord>(expression, this.model)));
			}
		}

		void OnLogExpressionInserted(object sender, LogExpressionEventSource<ResourceStateLogExpression>.ItemEventArgs e)
		{
			// The event's second value carries values saved when the expression was removed
			// earlier; they are written back into the matching records before the column appears.
			LogExpressionBase.ApplyStoredValues<ResourceStateRecord>(e.GetSecondValue(), this, (record, value) => record.LogExpressionValues.StoreResultUntyped(e.GetItem(), value));

			this.OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<ResourceStateLogExpression, ResourceStateRecord>(e.GetItem(), this.model)));
		}

		void OnLogExpressionRemoved(object sender, LogExpressionEventSource<ResourceStateLogExpression>.ItemEventArgs e)
		{
			// Collection has to happen before the loop below clears the results, otherwise every
			// record would report no value. Each record yields (true, value) when it holds a
			// result and (false, null) when it does not, and the gathered values replace the
			// event's second value so a later insert can restore them.
			e.SetSecondValue(LogExpressionBase.CollectValues<ResourceStateRecord>(this, record =>
			{
				LogExpressionBase.IExpressionValue value = null;
				if (record.LogExpressionValues.TryGetResult(e.GetItem(), out value))
				{
					return Tuple.Create<bool, LogExpressionBase.IExpressionValue>(true, value);
				}
				return Tuple.Create<bool, LogExpressionBase.IExpressionValue>(false, value);
			}, e.GetSecondValue()));

			// Removes this expression's result from every record so no stale value remains once
			// the column is gone.
			foreach (ResourceStateRecord record in this)
			{
				record.LogExpressionValues.RemoveResult(e.GetItem());
			}
			this.OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<ResourceStateLogExpression, ResourceStateRecord>(e.GetItem(), this.model)));
		}

		/// <summary>
		/// Runs when an experiment is added and copies that run's start time.
		/// </summary>
		void UpdateStartTime(object sender, EventArgs e)
		{
			if (this.model != null)
			{
				this.startTime = this.model.GetRunSettings().StartTime;
			}
		}

		internal DateTime GetStartTime()
		{
			return this.startTime;
		}

		/// <summary>
		/// Every addition, including those made by ReadXml and ReadBinary through Add, passes
		/// through here, so each record knows its log before listeners see the insertion.
		/// </summary>
		protected override void InsertItem(int index, ResourceStateRecord item)
		{
			item.SetOwner(this);
			base.InsertItem(index, item);
		}

		internal void RefreshBindings()
		{
			this.ResetBindings();
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// A colour property is given no child columns.
			if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
			{
				return PropertyDescriptorCollection.Empty;
			}
			List<PropertyDescriptor> list = new List<PropertyDescriptor>();
			foreach (PropertyDescriptor item in itemProperties)
			{
				list.Add(item);
			}
			// If the end time property is not found, FindIndex returns -1 and the duration column
			// is inserted at position 0.
			var listIndex = list.FindIndex(descriptor => descriptor.Name == PropertyNames<ResourceStateRecord>.GetPropertyName<DateTime?>(r => r.DisplayableEndTime));
			list.Insert(listIndex + 1, new DurationDescriptor(this.model));

			if (this.model != null)
			{
				// Expression columns come after all fixed columns, in the tag collection's order.
				foreach (ResourceStateLogExpression l in this.model.GetObjectDefinition().getTagCollection())
				{
					list.Add(new ExpressionPropertyDescriptor<ResourceStateLogExpression, ResourceStateRecord>(l, this.model));
				}
			}
			return new PropertyDescriptorCollection(list.ToArray());
		}

		/// <summary>
		/// No-op.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}

		/// <summary>
		/// Explicit interface members expose the same underlying items typed as the record
		/// interface, without copying the list.
		/// </summary>
		IResourceStateRecord IDorvetecCollection<IResourceStateRecord>.this[int index] { get { return Items[index]; } }
		IEnumerator<IResourceStateRecord> IEnumerable<IResourceStateRecord>.GetEnumerator() { return new CastingEnumerator<ResourceStateRecord, IResourceStateRecord>(Items); }

		/// <summary>
		/// Gets the collection of log expressions for this log.
		/// </summary>
		public ILogExpressions RuntimeLogExpressions { get { return Schedules.LicenseManager.Create(this.model.GetAppContext()).AllowsRuntimeLogExpressions() ? this.model.GetObjectDefinition().getTagCollection() : null; } }

		/// <summary>
		/// Gets a reference to the interface to use for binding the contents of this log for exporting. Returns null if data export is not enabled.
		/// </summary>
		public IDataExportBindings ExportBindings { get { return Schedules.LicenseManager.Create(this.model.GetAppContext()).AllowsExport() ? this.model.GetObjectDefinition().GetEventTable() : null; } }

		/// <summary>
		/// Called by the data export utility to get an instance of IDataExportResult for exporting for interactive simulation.
		/// </summary>
		public IDataExportResult ExportForInteractive()
		{
			// Both export methods delegate to the object definition's event table and differ only
			// in the reason passed.
			return this.model.GetObjectDefinition().GetEventTable().ExportData(TableExportReason.Interactive, null, null);
		}

		/// <summary>
		/// Called by the data export utility to get an instance of IDataExportResult for exporting for planning.
		/// </summary>
		public IDataExportResult ExportForPlan()
		{
			return this.model.GetObjectDefinition().GetEventTable().ExportData(TableExportReason.Plan, null, null);
		}

		/// <summary>
		/// Write data to the exchange file for this log
		/// </summary>
		/// <param name="writer">the XmlWriter to use to persist data</param>
		public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
		{
			// An empty log writes no element at all, so the file has no ResourceStateLog element
			// for it.
			if (this.Count == 0)
			{
				return;
			}
			else
			{
				writer.WriteStartElement(XmlElementName);
				foreach (ResourceStateRecord record in this.Items)
				{
					record.WriteXml(writer);
				}
				writer.WriteEndElement();
				return;
			}
		}

		/// <summary>
		/// Load data from the exchange file for this log
		/// </summary>
		/// <param name="reader">the XmlReader to use to read data</param>
		/// <param name="context">the read context in effect when loading the data</param>
		/// <returns>True if successfully read from the reader.</returns>
		public bool ReadXml(XmlReader reader, XmlReadContext context)
		{
			// One conversion context is shared by all records read in this call.
			var exchangeFilename = new ConversionContext();
			// The callback runs for each child and returns true only when a record was parsed and
			// added.
			return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, reader2 =>
			{
				ResourceStateRecord record = ResourceStateRecord.ReadXml(reader, exchangeFilename);
				if (record != null)
				{
					this.Add(record);

					return true;
				}
				else
				{
					return false;
				}
			});
		}

		/// <summary>
		/// Write this log in binary format to the given writer.
		/// </summary>
		public void WriteBinary(BinaryWriter binWriter, ResourceStateLogExpressionList expressions)
		{
			// Layout: version, start time as a binary DateTime, expression count as Int16, each
			// expression name, record count, then the records.
			binWriter.Write(BinaryVersion);
			binWriter.Write(this.startTime.ToBinary());

			// Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
			binWriter.Write(System.Convert.ToInt16(expressions.Count));

			foreach (ResourceStateLogExpression expression in expressions)
			{
				binWriter.Write(expression.GetExpressionName());
			}

			binWriter.Write(this.Count);

			foreach (var item in this.Items)
			{
				// Each record writes its values against the same expression list, so the names
				// above fix the meaning of those values.
				item.WriteBinary(binWriter, expressions);
			}
		}

		/// <summary>
		/// Read this log in binary format from the given reader.
		/// </summary>
		internal void ReadBinary(BinaryReader binReader, IStatisticsSettings metamodel, ResourceStateLogExpressionList expressions, bool preLoad = false)
		{
			var exchangeFilename = new ConversionContext();
			// The first callback receives the stored start time, the second builds a record from
			// its fields and the third stores one expression value into a record.
			foreach (var record in TableReader.ReadDatedRecords<ResourceStateRecord>(binReader, (DateTime t) => { this.startTime = t; },
				(DateTime entityTime, DateTime dispTime, string name, string otherEntityName,
					string currentResourceNames, string previousResourceNames, string activeTaskDescription,
					int processId) => new ResourceStateRecord(name, otherEntityName, currentResourceNames, previousResourceNames, activeTaskDescription, processId, entityTime, dispTime, exchangeFilename),
				(ResourceStateRecord RecordItem, string name, ExpressionDataFormat dataFormat, double value, long valueAsInteger, string valueAsString) =>
				{
					// With no expression list, stored expression values are discarded.
					if (expressions != null)
					{
						// Stored names are matched through IsSameIgnoreCaseAlt.
						var exp = expressions.Find(expression => StringExtensions.IsSameIgnoreCaseAlt(expression.GetExpressionName(), name));
						// In preload mode an unknown name gets a new detached expression, with a
						// null process, carrying that name and data format; it is appended to the
						// list so its values are kept and later names can match it.
						if (exp == null && preLoad)
						{
							exp = new ResourceStateLogExpression(null);
							exp.SetExpressionName(name);
							exp.DataFormat = dataFormat;
							expressions.Add(exp);
						}
						// Outside preload, values for names not in the list are dropped.
						if (exp != null)
						{
							var value1 = LogExpressionBase.CreateValue(dataFormat, value, valueAsInteger, valueAsString);
							RecordItem.LogExpressionValues.StoreResult(exp, value1);
						}
					}
				}, null, null))
			{
				this.Add(record);
			}
		}

		/// <summary>
		/// Written first in WriteBinary.
		/// </summary>
		const int BinaryVersion = 257;
		internal const string XmlElementName = "ResourceStateLog";

		/// <summary>
		/// Duration column for this log; it takes its time units from the settings it was given.
		/// </summary>
		class DurationDescriptor : DurationPropertyDescriptor
		{
			public DurationDescriptor(IStatisticsSettings metamodel) : base(metamodel) { }
			public override Type ComponentType { get { return typeof(ResourceStateRecord); } }

			public override object GetValue(object component)
			{
				ResourceStateRecord record = component as ResourceStateRecord;
				// Records without an end time show an empty cell instead of a duration.
				if (record != null && record.HasEndTime)
					return record.GetDurationInUnits(this.log);
				return null;
			}
		}
	}
}

namespace Tables
{
	/// <summary>
	/// Log expression for resource state records; count and name checks run against the process's
	/// tag collection.
	/// </summary>
	class ResourceStateLogExpression : LogExpressionBase
	{
		const string XmlElementName = "ResourceStateLogExpression";
		public ResourceStateLogExpression(Storage.ObjectDefinition process) : base(process) { }

		protected override int GetLogExpressionCount(Storage.ObjectDefinition process)
		{
			return process.getTagCollection().Count;
		}

		protected override bool HasNamedExpression(Storage.ObjectDefinition process, string expName)
		{
			// Uses exact string equality, unlike the name matching in ReadBinary.
			return process.getTagCollection().Find(expression => expression.GetExpressionName() == expName) != null;
		}

		protected override string WarningNomenPrefix { get { return "ResourceStateLogExpression_"; } }
		protected override string WarningHeading { get { return ResourceStrings.ResourceStateLogExpressionWarningHeading; } }
		protected override string WarningContent { get { return string.Format(ResourceStrings.ResourceStateLogExpressionWarningContent, this.GetExpressionName()); } }
		protected override string ExpressionPropertyDescription { get { return ResourceStrings.ResourceStateLogExpression_PropertyDescription_Expression; } }
		protected override string LogExpressionXmlElement { get { return ResourceStateLogExpression.XmlElementName; } }

		internal static ResourceStateLogExpression Read(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition process)
		{
			// Returns null unless the reader is on this type's element; otherwise the process
			// creates the expression and it then reads its own content.
			if (reader.Name == ResourceStateLogExpression.XmlElementName)
			{
				ResourceStateLogExpression expression = process.AddRecordFilter();
				expression.ReadXml(reader, context);
				return expression;
			}
			return null;
		}
	}
}

namespace Properties
{
	/// <summary>
	/// Expression collection that passes its change, insert and remove notifications to the
	/// process's element publisher, which triggers the log's handlers; with no process context
	/// nothing is sent.
	/// </summary>
	class ResourceStateLogExpressionList : LogExpressionCollectionBase<ResourceStateLogExpression>
	{
		public ResourceStateLogExpressionList(Storage.ObjectDefinition ruSh) : base(ruSh) { }

		protected override string LogExpressionsXmlElement { get { return "ResourceStateLogExpressions"; } }

		protected override ResourceStateLogExpression CreateFromXml(XmlReader reader, XmlReadContext context)
		{
			return ResourceStateLogExpression.Read(reader, context, this.GetContext());
		}

		protected override ResourceStateLogExpression CreateLogExpression(Storage.ObjectDefinition ruSh)
		{
			return new ResourceStateLogExpression(ruSh);
		}

		protected override void NotifyLogExpressionChanged(ResourceStateLogExpression changedExpression, int indexChanged)
		{
			var process = this.GetContext();
			if (process != null)
			{
				// A change is reported to the publisher through RemoveItem with the changed
				// expression and its index.
				process.elementPublisherB.RemoveItem(changedExpression, indexChanged);
			}
		}

		protected override void NotifyLogExpressionInserted(ResourceStateLogExpression inserted, int index, object arg3)
		{
			var process = this.GetContext();
			if (process != null)
			{
				process.elementPublisherB.InsertItem(inserted, index, arg3);
			}
		}

		protected override object NotifyLogExpressionRemoved(ResourceStateLogExpression removedExpression)
		{
			var process = this.GetContext();
			if (process != null)
			{
				// Returns whatever the publisher collects on removal, or null when there is no
				// process context.
				return process.elementPublisherB.RemoveAndCollectValue(removedExpression);
			}
			return null;
		}
	}

	/// <summary>
	/// Wraps another descriptor and forwards most members to it. It keeps that descriptor's name
	/// but passes no attributes to the base; values cannot be set or reset.
	/// </summary>
	abstract class WrappedPropertyDescriptor : PropertyDescriptor
	{
		protected PropertyDescriptor baseDescriptor;
		public WrappedPropertyDescriptor(PropertyDescriptor descriptor) : base(descriptor.Name, null)
		{
			this.baseDescriptor = descriptor;
		}

		public override AttributeCollection Attributes
		{
			get { return this.baseDescriptor.Attributes; }
		}

		public override bool CanResetValue(object component)
		{
			return this.baseDescriptor.CanResetValue(component);
		}

		public override Type ComponentType
		{
			get { return this.baseDescriptor.ComponentType; }
		}

		public override object GetValue(object component)
		{
			// Only a usage record with an end time gets the wrapped value; anything else reads as
			// null.
			ResourceUsageRecord ExpressionHolderObj = component as ResourceUsageRecord;
			if (ExpressionHolderObj != null && ExpressionHolderObj.HasEndTime)
				return this.baseDescriptor.GetValue(component);
			return null;
		}

		public override bool IsReadOnly
		{
			get { return this.baseDescriptor.IsReadOnly; }
		}

		public override Type PropertyType
		{
			get { return this.baseDescriptor.PropertyType; }
		}

		public override void ResetValue(object component)
		{

		}

		public override void SetValue(object component, object value)
		{

		}

		public override bool ShouldSerializeValue(object component)
		{
			return this.baseDescriptor.ShouldSerializeValue(component);
		}
	}

	/// <summary>
	/// Read-only nullable double column named "Duration"; subclasses compute the value and use the
	/// settings to label the unit.
	/// </summary>
	abstract class DurationPropertyDescriptor : PropertyDescriptor
	{
		protected IStatisticsSettings log;
		public DurationPropertyDescriptor(IStatisticsSettings source) : base("Duration", null)
		{
			this.log = source;
		}

		protected override Attribute[] AttributeArray
		{
			get
			{
				// A new array is built on each read, so DisplayName reflects the units in effect
				// at that time.
				return new Attribute[] { new DisplayNameAttribute(DisplayName), new System.ComponentModel.DataAnnotations.DisplayFormatAttribute() { DataFormatString = "{G6}" } };
			}
			set
			{
				base.AttributeArray = value;
			}
		}

		public override string DisplayName
		{
			// The time unit's name is added in parentheses, using unit 0 when there are no
			// settings.
			get { return Name + " (" + UnitConversions.UnitName(Dorvetec.DorvetecEnums.UnitType.TimeUnit, log == null ? 0 : log.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.TimeUnit)) + ")"; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override Type PropertyType
		{
			get { return typeof(double?); }
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
