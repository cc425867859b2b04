/*
 * Models a repeating work schedule as a cycle of day-pattern references, one per day, plus lists
 * of work day exceptions and work period exceptions, a start date, a name and a description. Edits
 * go through property setters that raise PropertyChanged. While notifications are enabled, the
 * setters also tell the owning model that work schedules changed, and per-day errors are set or
 * cleared under the day names that the parent schedule collection supplies. The grid, item
 * descriptor, search and collection interfaces are all served by routing to these same properties.
 * The schedule writes itself as a Schedule XML element and reads one back, including a Cycle
 * element whose work periods are split by day, grouped by day offset and turned into day patterns
 * from the experiment setup.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using Calendars;
using Storage;
using ComponentExtensions;
using PropertyGrid;
using Schedules;
using Bindings;
using Properties2;
using PropertyGrid2;
using App.Experiments;
using AllocationModel;
using Scheduling;
using Localization;
using Recording;
using LogExpressions;
using ModelElements;
using Tables;
using Definitions;
using galteZa = global::GalteZa;
using ExecutionContext = Calendars.ExecutionContext;
using EventDefinition = Recording.EventDefinition;
using global::Xml;
using global::System.Linq;
using global::System.ComponentModel;
using global::System.Drawing;
using global::System.Globalization;

namespace Experimentation
{
	internal partial class WorkSchedule : CalendarDefinition, INotifyPropertyChanged, galteZa.IWorkSchedule, galteZa.IDayPatternReferences, galteZa.IDorvetecCollection<galteZa.IDayPattern>, System.Collections.Generic.IEnumerable<galteZa.IDayPattern>, System.Collections.IEnumerable, Dorvetec.IItemDescriptor, IDataErrorInfo, INamedEntity, IFieldEditability, IParentChangeListener, IGridObject, IOwnedByBag, ISearchableItem
	{
		/// <summary>
		/// Search keys for the start date and cycle length, set in the static constructor; they are
		/// compared by reference as objects, so callers must pass these exact instances.
		/// </summary>
		private static readonly string startDateKey;
		private static readonly string daysKey;
		/// <summary>
		/// Owning model: it issues unique names, receives change and rename notices, holds
		/// per-property errors and resolves identifiers.
		/// </summary>
		private readonly Storage.ObjectDefinition model;
		/// <summary>
		/// Supplies day column names and maps them back to indexes; null when the public
		/// constructor is used, in which case every day name falls back to an empty string and the
		/// error indexer always returns empty.
		/// </summary>
		private readonly ScheduleCollection parentWorkSchedules;
		private readonly DayPatternReferenceList dayPatternList;
		private readonly WorkDayExceptions workDayExceptionList;
		private readonly WorkPeriodExceptionList workPeriodExceptionList;
		private string workScheduleName;
		private string description;
		private DateTime startDate;
		/// <summary>
		/// Gates all calls that push changes or errors into the model; PropertyChanged is still
		/// raised when it is false.
		/// </summary>
		private bool isNotificationEnabled;
		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// dayPatternList must exist before Days is assigned, because the Days setter reads and
		/// fills it; a new schedule starts with seven empty day references.
		/// </summary>
		internal WorkSchedule(Storage.ObjectDefinition project, ScheduleCollection parentWorkSchedules, bool undoable = true)
		{
			isNotificationEnabled = true;
			model = project;
			this.parentWorkSchedules = parentWorkSchedules;
			// The final value follows undoable, so a schedule built with undoable false edits
			// itself without notifying the model.
			isNotificationEnabled = undoable;
			workScheduleName = model.GetUniqueName("WorkSchedule");
			dayPatternList = new DayPatternReferenceList(project);
			Days = 7;
			workDayExceptionList = new WorkDayExceptions(project, this);
			workPeriodExceptionList = new WorkPeriodExceptionList(project, this);
			description = string.Empty;
			// Default start date derives from the coordinator's run settings start time via
			// RunSetup3.FirstMondayOnOrAfter.
			startDate = RunSetup3.FirstMondayOnOrAfter(model.Coordinator.GetRunSettings().StartTime);
		}
		
		public WorkSchedule(Storage.ObjectDefinition project, bool undoable = true)
			: this(project, null, undoable)
		{
		}
		

		[System.Reflection.Obfuscation(Exclude = true)]
		public string Name
		{
			get
			{
				return workScheduleName;
			}
			set
			{
				// Null or empty names are ignored silently, so the schedule always keeps a
				// non-empty name.
				if (string.IsNullOrEmpty(value))
					return;
				
				// The previous name is kept so the model can be told which name the calendar was
				// renamed from.
				string oldName = workScheduleName;
				workScheduleName = value;
				this.OnPropertyChanged("Name");
				if (isNotificationEnabled)
				{
					model.OnCalendarRenamed(this, oldName);
				}
			}
		}
		
		public override string GetName()
		{
			return Name;
		}
		
		[System.Reflection.Obfuscation(Exclude = true)]
		[Dorvetec.Containers.SpecialEditor(FactoryCode.Code1)]
		
		public System.DateTime StartDate
		{
			get
			{
				return startDate;
			}
			set
			{
				// Only the date part is stored; a value of 14:30 on a given day becomes midnight
				// of that day.
				startDate = value.Date;
				this.OnPropertyChanged("StartDate");
			}
		}
		
		public override System.DateTime GetStartDate(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return StartDate;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				this.OnPropertyChanged("Description");
			}
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		
		public int Days
		{
			get
			{
				// The cycle length is the number of day references, so Days and DayPatterns.Count
				// can never disagree.
				return dayPatternList.Count;
			}
			set
			{
				// Growing, for example from 7 to 10, appends three new references and subscribes
				// to each one so that pattern-name changes update the per-day errors.
				while (dayPatternList.Count < value)
				{
					dayPatternList.AddNew().PropertyChanged += OnDayPatternReferenceChanged;
				}
				while (dayPatternList.Count > value)
				{
					// Shrinking removes from the end and unsubscribes first, so removed references
					// no longer raise day errors on this schedule.
					dayPatternList[dayPatternList.Count - 1].PropertyChanged -= OnDayPatternReferenceChanged;
					dayPatternList.RemoveAt(dayPatternList.Count - 1);
				}
				this.OnPropertyChanged("Days");
			}
		}
		
		public override System.TimeSpan GetCycleLength(ExecutionContext context, ObjectRunSpace runSpace)
		{
			// One cycle day equals 24 hours; Days 14 gives a 14-day cycle length.
			return System.TimeSpan.FromDays(Days);
		}
		
		private void OnDayPatternReferenceChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of the referenced pattern name matters; other property changes on a
			// reference are ignored.
			if (e.PropertyName == "DayPatternName")
			{
				DayPatternReference reference = sender as DayPatternReference;
				if (reference != null)
				{
					// The reference's position in the list picks the day column name, which is
					// used both as the changed property name and as the error key.
					int index = dayPatternList.IndexOf(reference);
					string dayName = parentWorkSchedules?.GetDayName(index) ?? string.Empty;
					this.OnPropertyChanged(dayName);
					if (isNotificationEnabled)
					{
						// A blank error text clears the day's error in the model; any other text
						// sets it.
						if (string.IsNullOrWhiteSpace(reference.GetErrorText()))
						{
							model.ClearPropertyError(this, dayName);
							return;
						}
						model.SetPropertyError(this, dayName);
					}
				}
			}
		}
		
		
		[Browsable(false)]
		
		public DayPatternReferenceList DayPatterns
		{
			get
			{
				return dayPatternList;
			}
		}
		
		public override System.Collections.Generic.IEnumerable<DayPatternReference> GetDayPatternReferences()
		{
			return DayPatterns;
		}
		
		
		[System.Reflection.Obfuscation(Exclude = true)]
		
		public WorkDayExceptions WorkDayExceptions
		{
			get
			{
				return workDayExceptionList;
			}
		}
		
		public override System.Collections.Generic.IEnumerable<WorkDayException> GetWorkDayExceptions(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return workDayExceptionList;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		
		public WorkPeriodExceptionList WorkPeriodExceptions
		{
			get
			{
				return workPeriodExceptionList;
			}
		}
		
		public override System.Collections.Generic.IEnumerable<IIntervalValue> GetWorkPeriodExceptions(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return workPeriodExceptionList;
		}
		
		public override DateInterval[] GetNonOverlappingWorkPeriods(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return Array.Empty<DateInterval>();
		}
		
		public override TimeInterval[] GetNonOverlappingWorkCyclePeriods(ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
		{
			return Array.Empty<TimeInterval>();
		}
		
		[System.ComponentModel.Browsable(false)]
		
		public override Storage.ObjectDefinition Parent
		{
			get
			{
				return model;
			}
		}

		/// <summary>
		/// A work schedule's patterns and exceptions are fixed in the model, not computed per run
		/// (unlike a table schedule), so the same values hold for every run space.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public override bool IsStatic => true;
		
		[System.ComponentModel.Browsable(false)]
		
		public bool IsValid
		{
			get
			{
				// References with no resolved pattern are skipped, so an unset day does not make
				// the schedule invalid; only a resolved but invalid pattern does.
				foreach (DayPatternReference bs in dayPatternList)
				{
					if (bs.DayPattern != null && !bs.DayPattern.IsValid)
					{
						return false;
					}
				}
				// Work day exceptions follow the same rule, while every work period exception is
				// checked on its own validity.
				foreach (WorkDayException os in workDayExceptionList)
				{
					if (os.DayPattern != null && !os.DayPattern.IsValid)
					{
						return false;
					}
				}
				foreach (WorkPeriodException ot in workPeriodExceptionList)
				{
					if (!ot.IsValid)
					{
						return false;
					}
				}
				return true;
			}
		}

		
		
		/// <summary>
		/// Copies name, description and start date directly into the fields, so the target raises
		/// no PropertyChanged and no rename notice; each target list is emptied and then refilled
		/// with one new entry per source entry, in source order.
		/// </summary>
		internal void CopyTo(WorkSchedule target)
		{
			target.workScheduleName = workScheduleName;
			target.description = description;
			target.startDate = startDate;
			target.dayPatternList.Clear();
			foreach (DayPatternReference ae in dayPatternList)
			{
				ae.CopyTo(target.dayPatternList.AddNew());
			}
			target.workPeriodExceptionList.Clear();
			foreach (WorkPeriodException ad in workPeriodExceptionList)
			{
				ad.CopyTo(target.workPeriodExceptionList.AddNew());
			}
			target.workDayExceptionList.Clear();
			foreach (WorkDayException os in workDayExceptionList)
			{
				os.CopyFrom(target.workDayExceptionList.AddNew());
			}
		}

		
		
		/// <summary>
		/// Called back by the exception list when it changes; marks the model's work schedules as
		/// changed under the same gate as property edits.
		/// </summary>
		internal void OnWorkDayExceptionsChanged(WorkDayExceptions exceptions)
		{
			if (model != null && this.isNotificationEnabled)
			{
				model.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.WorkSchedules);
			}
		}

		
		
		internal void OnWorkPeriodExceptionsChanged(WorkPeriodExceptionList exceptions)
		{
			if (model != null && this.isNotificationEnabled)
			{
				model.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.WorkSchedules);
			}
		}

		
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscription: the combined delegate is stored only if the field still
				// holds the value read, otherwise the loop retries with the newer value.
				PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, combined, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				// Unsubscription uses the same compare-and-retry loop, so a concurrent add or
				// remove is never lost.
				PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, remaining, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

		/// <summary>
		/// Tells listeners which property changed and, like the exception lists, marks the model's
		/// work schedules as changed when notifications are enabled.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			if (model != null && this.isNotificationEnabled)
			{
				model.ApplyChanges(Storage.ObjectDefinition.ChangeFlags.WorkSchedules);
			}
		}
		
		object Dorvetec.IItemDescriptor.Item
		{
			get
			{
				return this;
			}
		}
		
		string Dorvetec.IItemDescriptor.Group
		{
			get
			{
				return ResourceStrings.WorkScheduleClassNamePluralForm;
			}
		}
		
		int Dorvetec.IItemDescriptor.GroupImportance
		{
			get
			{
				return 0;
			}
		}
		
		string Dorvetec.IItemDescriptor.DisplayName
		{
			get
			{
				return Name;
			}
		}
		
		string Dorvetec.IItemDescriptor.ObjectType
		{
			get
			{
				return ResourceStrings.WorkScheduleClassName;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		public string Category
		{
			get
			{
				// No category is supplied, so the descriptor leaves grouping to Group.
				return null;
			}
		}
		
		int Dorvetec.IItemDescriptor.IconIndex
		{
			get
			{
				return 0;
			}
		}
		
		System.Drawing.Image Dorvetec.IItemDescriptor.Icon
		{
			get
			{
				return null;
			}
		}
		
		int Dorvetec.IItemDescriptor.StateIconIndex
		{
			get
			{
				return 0;
			}
		}
		
		string Dorvetec.IItemDescriptor.Summary
		{
			get
			{
				return null;
			}
		}

		
		
		void Dorvetec.IItemDescriptor.Rename(string newName)
		{
			this.Name = newName;
		}
		
		bool Dorvetec.IItemDescriptor.CanRenameTo(string newName, ref string errorText)
		{
			// A name must first pass the general name rules; errorText carries the reason back on
			// failure.
			if (!NameValidator.IsValidName(newName, ref errorText))
			{
				return false;
			}
			// The model's identifier check runs only when the new name differs from the current
			// one under IsSameIgnoreCaseAlt, so keeping the current name is not rejected as a
			// clash with itself.
			if (!StringExtensions.IsSameIgnoreCaseAlt(Name, newName))
			{
				if (!model.IsValidIdentifier(newName, ref errorText))
				{
					return false;
				}
			}
			return true;
		}
		
		[System.ComponentModel.Browsable(false)]
		string IDataErrorInfo.Error
		{
			get
			{
				return string.Empty;
			}
		}

		string IDataErrorInfo.this[string columnName]
		{
			get
			{
				// Maps a grid column name to a day index through the parent; an unknown column or
				// missing parent gives -1, and so an empty error.
				int num = parentWorkSchedules?.GetDayColumnIndex(columnName) ?? (-1);
				if (num >= 0 && num < DayPatterns.Count)
				{
					return DayPatterns[num].GetErrorText();
				}
				return string.Empty;
			}
		}
		
		public bool Validate(string fieldName, string proposedValue, ref string errorText, ref object promptDecisionCache)
		{
			// Name proposals go through the same checks as a rename from the item descriptor.
			if (StringExtensions.IsSameIgnoreCaseAlt(fieldName, "Name"))
			{
				if (!((Dorvetec.IItemDescriptor)this).CanRenameTo(proposedValue, ref errorText))
				{
					return false;
				}
			}
			else if (StringExtensions.IsSameIgnoreCaseAlt(fieldName, "Days"))
			{
				try
				{
					// Days must be an invariant-culture integer from 1 to 28; "0" and "29" fail
					// with the range message, and "abc" fails with the parse exception's message.
					int num = int.Parse(proposedValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
					if (num < 1 || num > 28)
					{
						errorText = "Valid values are 1 through 28.";
						return false;
					}
				}
				catch (System.Exception ex)
				{
					errorText = ex.Message;
					return false;
				}
			}
			else if (StringExtensions.IsSameIgnoreCaseAlt(fieldName, "StartDate"))
			{
				try
				{
					System.DateTime dateTime;
					// The current culture is tried first and the invariant culture second, so a
					// date is accepted if either culture can read it.
					if (!System.DateTime.TryParse(proposedValue, out dateTime) && !System.DateTime.TryParse(proposedValue, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out dateTime))
					{
						errorText = "Invalid date";
						return false;
					}
				}
				catch (System.Exception ex2)
				{
					errorText = ex2.Message;
					return false;
				}
			}
			// Fields not named above are accepted without checks.
			return true;
		}
		
		public bool FieldIsEditable(string name)
		{
			// Grid fields named like "Day 5" are editable only when that day is within the cycle;
			// with Days 3, "Day 5" is read-only while "Day 2" and any non-numeric or differently
			// shaped name stay editable.
			string[] array = name.Split(new char[]
			{
				' '
			});
			if (array.Length == 2 && StringExtensions.IsSameIgnoreCase(array[0], "Day"))
			{
				int num;
				if (int.TryParse(array[1], out num))
				{
					return num <= this.Days;
				}
			}
			return true;
		}
		
		public void Refresh(RefreshReason tokenRunSpace)
		{
			// A Partial refresh touches every day; any other reason touches only days whose
			// pattern is unresolved but whose name is not blank.
			for (int i = 0; i < this.Days; i++)
			{
				DayPatternReference bs = DayPatterns[i];
				if (tokenRunSpace == RefreshReason.Partial || (bs.DayPattern == null && !string.IsNullOrWhiteSpace(bs.DayPatternName)))
				{
					// Assigning the name to itself re-runs the reference's DayPatternName setter
					// without changing the name.
					bs.DayPatternName = bs.DayPatternName;
					// After the reference is refreshed, the model's error for that day is set or
					// cleared to match the indexer's current error text.
					if (this.isNotificationEnabled)
					{
						var name = (parentWorkSchedules?.GetDayName(i)) ?? (string.Empty);
						if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[name]))
						{
							model.SetPropertyError(this, name);
						}
						else
						{
							model.ClearPropertyError(this, name);
						}
					}
				}
			}
			foreach (WorkDayException os in this.WorkDayExceptions)
			{
				// Work day exceptions are refreshed under the same rule, but no model error is
				// updated for them.
				if (tokenRunSpace == RefreshReason.Partial || (os.DayPattern == null && !string.IsNullOrEmpty(os.DayPatternName)))
				{
					os.DayPatternName = os.DayPatternName;
				}
			}
		}
		
		
		/// <summary>
		/// The handlers for other parent object kinds have no effect on a work schedule; only the
		/// day pattern handler below acts.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectStateChange(StateVariableDefinition parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectEventChange(EventDefinition parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectMemberElementChange(ModelElement parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectListChange(ObjectList parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectListTupleChange(ObjectList parentList, TableRow tuple, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectTableChange(BoundTable parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectTableColumnChange(BoundTable parentTable, PropertyDefinition parentColumn, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectTableKeyChange(BoundTable parentTable, TableRow row, PropertyInstance foreignKeyColumn, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectDayPatternChange(DayPattern2 parentObject, ChangeScope eventType)
		{
			// Only ChangeScope.Scope2 is handled; every other change scope to a day pattern is
			// ignored.
			if (eventType == ChangeScope.Scope2)
			{
				for (int i = 0; i < this.Days; i++)
				{
					DayPatternReference bs = DayPatterns[i];
					// Matches by object reference, so only days that point at the changed pattern
					// instance are refreshed and have their errors updated.
					if (bs.DayPattern == parentObject)
					{
						bs.DayPatternName = bs.DayPatternName;
						if (this.isNotificationEnabled)
						{
							var name = (parentWorkSchedules?.GetDayName(i)) ?? (string.Empty);
							if (!string.IsNullOrWhiteSpace(((IDataErrorInfo)this)[name]))
							{
								model.SetPropertyError(this, name);
							}
							else
							{
								model.ClearPropertyError(this, name);
							}
						}
					}
				}
				foreach (WorkDayException os in this.WorkDayExceptions)
				{
					if (os.DayPattern == parentObject)
					{
						os.DayPatternName = os.DayPatternName;
					}
				}
			}
		}
		
		
		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectLookupTableChange(LookupTable parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectRateTableChange(RateTable parentObject, ChangeScope eventType)
		{
		}
		
		
		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter parentObject, ChangeScope eventType)
		{
		}

		public void UpdateForParentElementFunctionHasDuplicateName(string name)
		{
		}

		public void CollectReferencedObjects(IReferenceCollector referencedObjects)
		{
		}
		
		string IGridObject.GetGridObjectClassName()
		{
			return ResourceStrings.WorkScheduleClassName;
		}
		
		string IGridObject.GetGridObjectDescription()
		{
			return ResourceStrings.WorkScheduleClassDescription;
		}
		
		string IGridObject.GetGridObjectInstanceName()
		{
			return Name;
		}
		
		TreeItemList IGridObject.GetGridPropertyItemList(TreeItemList itemList, Bindings.ObjectDefinition tupleSpace)
		{
			// Adds one grid row per cycle day, named after the parent's day column name and
			// showing the pattern name.
			for (int i = 0; i < this.Days; i++)
			{
				var day = DayPatterns[i];
				var name = (parentWorkSchedules?.GetDayName(i)) ?? (string.Empty);
				// The setter lambda discards the value, so these rows cannot change the pattern
				// through the grid; day is a per-iteration local, so each row reads its own
				// reference and error text.
				itemList.Add(new TreeItem(name, string.Empty, day.DayPatternName, null, Dorvetec.PropertyGridFeel.none, name, string.Empty, new DelegatedProperty<string>(() => day.DayPatternName, (value) => { }, (NameValidatorHandler<string>)null, (Func<string[]>)null, () => day.GetErrorText(), (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)));
			}
			return itemList;
		}

		/// <summary>
		/// Brings the model's error for one day in line with the current error text, without
		/// touching the reference itself.
		/// </summary>
		internal void RefreshDayPatternAt(int index)
		{
			if (isNotificationEnabled)
			{
				string text = (parentWorkSchedules?.GetDayName(index)) ?? (string.Empty);
				if (!string.IsNullOrWhiteSpace(((System.ComponentModel.IDataErrorInfo)this)[text]))
				{
					model.SetPropertyError(this, text);
					return;
				}
				model.ClearPropertyError(this, text);
			}
		}
		
		public bool IsOwnedBy(Bindings.ObjectDefinition project)
		{
			// Ownership is identity with the model that created this schedule.
			return project == model;
		}

		internal void WriteXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("Schedule");
			XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Name", Name);
			// CycleDays is compared against 0, and Days is at least 1 after validation, so it is
			// written in the normal case.
			XmlFormatter.WriteIntAttributeIfChanged(xmlWriter, "CycleDays", Days, 0);
			XmlFormatter.WriteDateTimeAttribute(xmlWriter, "StartDate", StartDate.Date);
			XmlFormatter.WriteAttributeIfNotEmpty(xmlWriter, "Description", Description);
			// Children are written in the order day patterns, work day exceptions, work period
			// exceptions.
			DayPatterns.WriteXml(xmlWriter);
			this.WorkDayExceptions.WriteXml(xmlWriter);
			this.WorkPeriodExceptions.WriteExceptions(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		
		private void ReadScheduleElement(XmlReader xmlReader, XmlReadContext hierarchy)
		{
			// Attributes go through setters, so each one raises PropertyChanged and, with
			// notifications on, reaches the model; a CycleDays value resizes the day list before
			// any child elements fill it.
			XmlFormatter.ReadSimpleElement(xmlReader, "Schedule", delegate(XmlReader attributeReader)
			{
				XmlFormatter.ReadBoolAttribute(xmlReader, "Name", delegate(string name)
				{
					this.Name = name;
				});
				XmlFormatter.ReadBoolAttribute(xmlReader, "CycleDays", delegate(int cycleDays)
				{
					this.Days = cycleDays;
				});
				XmlFormatter.ReadBoolAttribute(xmlReader, "StartDate", delegate(System.DateTime startDate)
				{
					this.StartDate = startDate.Date;
				});
				XmlFormatter.ReadBoolAttribute(xmlReader, "Description", delegate(string description)
				{
					this.Description = description;
				});
			}, delegate(XmlReader childReader)
			{
				// Each child element is offered to the readers in turn and the first one that
				// accepts it stops the chain, so children may appear in any order; a Cycle element
				// is tried last.
				return this.DayPatterns.ReadXml(xmlReader, hierarchy, this.model) || (this.WorkDayExceptions.ReadXml(xmlReader, hierarchy, this.model, this) || (this.WorkPeriodExceptions.ReadExceptions(xmlReader, hierarchy, this.model, this) || this.TryReadCycle(xmlReader, hierarchy, this.model)));
			});
		}
		
		private bool TryReadCycle(XmlReader xmlReader, XmlReadContext hierarchy, Storage.ObjectDefinition project)
		{
			List<WorkPeriod> array = null;
			// Allow deserialization to continue into the <Cycle> element.
			if (XmlFormatter.ReadSimpleElement(xmlReader, "Cycle", null, (XmlReader cycleReader) =>
			{
				// Each child element of Cycle that parses as a work period is collected; the list
				// is created only on the first one, so an empty Cycle leaves it null.
				WorkPeriod workScheduleCycleItem = WorkPeriod.ReadPeriod(xmlReader, hierarchy, project, this);
				if (workScheduleCycleItem != null)
				{
					if (array == null)
					{
						array = new List<WorkPeriod>();
					}
					array.Add(workScheduleCycleItem);
					return true;
				}
				return false;
			}))
			{
				// The element counts as read even if it held no periods, but the schedule's days
				// change only when at least one period was found.
				if (array != null)
				{
					this.ApplyCycleItems(array);
				}
				return true;
			}
			return false;
		}
		
		private void ApplyCycleItems(List<WorkPeriod> finalCycleItemsList)
		{
			// Split pieces are appended to the same list, so everything after this point works on
			// the original periods and their pieces together.
			SplitCycleItems(finalCycleItemsList);
			// Periods are ordered by start offset and grouped by the whole-day part of that
			// offset; for example, a period starting at 1 day 08:00 joins day 1's group.
			foreach (var dayGroup in Enumerable.Select(Enumerable.GroupBy(Enumerable.OrderBy(finalCycleItemsList, (WorkPeriod scheduleItem) => scheduleItem.StartOffset), (WorkPeriod scheduleItem) => scheduleItem.StartOffset.Days), (IGrouping<int, WorkPeriod> group) => new { day = group.Key, items = group }))
			{
				foreach (WorkPeriod workPeriod in dayGroup.items)
				{
					// Each period is normalised before its group is turned into a pattern.
					workPeriod.NormalizeDays();
				}
				// Groups whose day falls outside the current cycle, such as day 9 in a 7-day
				// cycle, are dropped.
				if (dayGroup.day >= 0 && dayGroup.day < DayPatterns.Count)
				{
					// The experiment setup's day list returns a pattern for the group's periods,
					// and the day's reference is replaced with a new one pointing at it.
					DayPattern2 dayPattern = model.getExperimentSetup().GetDays().GetOrCreate(dayGroup.items);
					DayPatterns[dayGroup.day] = new DayPatternReference(model, dayPattern);
				}
			}
		}
		
		private void SplitCycleItems(List<WorkPeriod> cycleItems)
		{
			// count is fixed at the starting size, so the pieces that SplitByDay appends are not
			// split again, and the loop ends after the original items.
			for (int count = cycleItems.Count, index = 0; index < count; index++)
			{
				WorkPeriod workPeriod = cycleItems[index];
				cycleItems.AddRange(workPeriod.SplitByDay());
			}
		}
		
		internal static WorkSchedule ReadSchedule(XmlReader xmlReader, XmlReadContext hierarchy, Storage.ObjectDefinition project, ScheduleCollection parent)
		{
			// Returns null when the reader is not on a Schedule element, leaving the reader for
			// the caller to handle.
			if (xmlReader.Name == "Schedule")
			{
				// Built with notifications enabled, so values applied while reading go through the
				// model's change and rename paths.
				WorkSchedule result = new WorkSchedule(project, parent, true);
				result.ReadScheduleElement(xmlReader, hierarchy);
				return result;
			}
			return null;
		}
		
		public string ProjectItemName()
		{
			return this.model.Coordinator.Name;
		}
		
		public string ItemName()
		{
			return Name;
		}
		
		public string ItemTypeName()
		{
			return ResourceStrings.WorkScheduleClassName;
		}
		
		public string GetNameForKey(object key)
		{
			// Keys are matched by reference; only the two SearchResultSet keys and this class's
			// two static keys are recognised, and any other key gives null.
			if (key == SearchResultSet.NameKey)
			{
				return "Name";
			}
			if (key == SearchResultSet.DescriptionKey)
			{
				return "Description";
			}
			if (key == WorkSchedule.startDateKey)
			{
				return "StartDate";
			}
			if (key == WorkSchedule.daysKey)
			{
				return "Days";
			}
			return null;
		}
		
		public string GetDisplayNameForKey(object key)
		{
			if (key == SearchResultSet.NameKey)
			{
				return "Name";
			}
			if (key == SearchResultSet.DescriptionKey)
			{
				return "Description";
			}
			if (key == WorkSchedule.startDateKey)
			{
				return "Start Date";
			}
			if (key == WorkSchedule.daysKey)
			{
				return "Days";
			}
			return null;
		}
		
		public string SearchableValueFor(object key)
		{
			if (key == SearchResultSet.NameKey)
			{
				return this.Name;
			}
			if (key == SearchResultSet.DescriptionKey)
			{
				return this.Description;
			}
			if (key == WorkSchedule.startDateKey)
			{
				// Start date and days are searched through their default ToString text, which
				// follows the current culture.
				return this.StartDate.ToString();
			}
			if (key == WorkSchedule.daysKey)
			{
				return this.Days.ToString();
			}
			return null;
		}
		
		public void SubmitToSearch(ISearchItemReceiver search, ModelSession context)
		{
			search.SetSearchItem(this, SearchResultSet.NameKey, context);
			// Description is offered to search only when the search context's object definition is
			// this schedule's own model; name, start date and days are always offered.
			if (this.IsOwnedBy(context.GetObjectDefinition()))
			{
				search.SetSearchItem(this, SearchResultSet.DescriptionKey, context);
			}
			search.SetSearchItem(this, WorkSchedule.startDateKey, context);
			search.SetSearchItem(this, WorkSchedule.daysKey, context);
		}
		
		galteZa.IDayPatternReferences galteZa.IWorkSchedule.DayPatternReferences
		{
			get
			{
				// The schedule itself acts as the day pattern reference collection, so the count
				// and indexer below map onto Days and DayPatterns.
				return this;
			}
		}
		
		galteZa.IWorkDayExceptions galteZa.IWorkSchedule.WorkDayExceptions
		{
			get
			{
				return this.WorkDayExceptions;
			}
		}
		
		galteZa.IWorkPeriodExceptions galteZa.IWorkSchedule.WorkPeriodExceptions
		{
			get
			{
				return this.WorkPeriodExceptions;
			}
		}
		
		int galteZa.IDayPatternReferences.Count
		{
			get
			{
				return this.Days;
			}
			set
			{
				this.Days = value;
			}
		}
		
		galteZa.IDayPattern galteZa.IDayPatternReferences.this[int index]
		{
			get
			{
				// Returns the resolved pattern, which may be null for a day with no pattern.
				return this.DayPatterns[index].DayPattern;
			}
			set
			{
				DayPattern2 ot = value as DayPattern2;
				// Anything that is not a DayPattern2, including null, sets the day's name to
				// "(None)"; otherwise the pattern's name is stored, not the object.
				this.DayPatterns[index].DayPatternName = ot?.Name ?? "(None)";
			}
		}
		
		int galteZa.IDorvetecCollection<galteZa.IDayPattern>.Count
		{
			get
			{
				return this.Days;
			}
		}
		
		galteZa.IDayPattern galteZa.IDorvetecCollection<galteZa.IDayPattern>.this[int index]
		{
			get
			{
				return this.DayPatterns[index].DayPattern;
			}
		}
		
		System.Collections.Generic.IEnumerator<galteZa.IDayPattern> System.Collections.Generic.IEnumerable<galteZa.IDayPattern>.GetEnumerator()
		{
			// Enumerates one item per cycle day, yielding each day's resolved pattern, so null
			// items appear for unresolved days.
			return Enumerable.Select(this.DayPatterns, (DayPatternReference reference) => reference.DayPattern).GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.Generic.IEnumerable<galteZa.IDayPattern>)this).GetEnumerator();
		}

		static WorkSchedule()
		{
			// These literals are the key objects that the search methods compare by reference.
			startDateKey = "StartDate";
			daysKey = "Days";
		}

	}
}
