/*
 * Exposes one experiment object as five typed collections (controls, responses, constraints,
 * scenarios and parameters), each of which can be looked up by name, and also holds the
 * experiment's run and statistics settings. Controls are counted and indexed by walking a fresh
 * ControlEnumerator. Responses and constraints delegate to the lists returned by
 * GetExperimentResponses and GetConstraints, scenarios go through the class's own IBindingList and
 * IList members and GetInstances, and parameters use the parameters list. Run start and end
 * settings are read from and written to the run settings of experimentSettings on every access,
 * while warmup, replication, percentile and confidence values live in fields of this object. The
 * percentile and confidence setters recalculate every response's statistics through
 * RefreshBindings, and handler subscription uses compare-exchange retry loops.
 */
namespace Experimentation
{
	internal sealed partial class Experiment2: Bindings.ObjectDefinition, System.ComponentModel.IBindingList, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList, System.ComponentModel.ITypedList, System.ComponentModel.ICancelAddNew, Dorvetec.IItemDescriptor, System.ComponentModel.INotifyPropertyChanged, Buffers.IBindingSource, GalteZa.IExperiment, GalteZa.IRunSetup, GalteZa.IExperimentControls, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentControl>, GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>, GalteZa.IExperimentResponses, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentResponse>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IExperimentConstraints, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentConstraint>, GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentConstraint>, GalteZa.IScenarios, GalteZa.INamedDorvetecCollection<GalteZa.IScenario>, GalteZa.IDorvetecCollection<GalteZa.IScenario>, System.Collections.Generic.IEnumerable<GalteZa.IScenario>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IExperimentParameters, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentParameter>, GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentParameter>, Descriptors.IStatisticsSettings, System.IDisposable, ComponentExtensions.ICollectionProvider, System.ComponentModel.IEditableObject
	{
		// Removes the handler without a lock: it builds the new delegate from the value it read,
		// and CompareExchange stores it only if the field still holds that value. Otherwise the
		// loop retries with the value CompareExchange returned. Removing a handler that was never
		// added leaves the field unchanged, because Delegate.Remove then returns the source
		// delegate.
		public void RemoveMessageHandler(System.EventHandler<Experiment2.MessageEventArgs> handler)
		{
			System.EventHandler<Experiment2.MessageEventArgs> eventHandler = this.errorOccurred;
			System.EventHandler<Experiment2.MessageEventArgs> eventHandler2= eventHandler;
			do
			{
				eventHandler = eventHandler2;
				System.EventHandler<Experiment2.MessageEventArgs> eventHandler3 = (System.EventHandler<Experiment2.MessageEventArgs>)System.Delegate.Remove(eventHandler, handler);
				eventHandler2 = System.Threading.Interlocked.CompareExchange<System.EventHandler<Experiment2.MessageEventArgs>>(ref this.errorOccurred, eventHandler3, eventHandler);
			}
			while ((object)eventHandler2 != (object)eventHandler);
		}
		// Does nothing when no handler is subscribed; otherwise it wraps text, number and warning
		// in MessageEventArgs and passes this object as sender.
		internal void RaiseMessage(string text, int number, Localization.WarningEventArgs warning)
		{
			if (this.errorOccurred != null)
			{
				this.errorOccurred.Invoke(this, new Experiment2.MessageEventArgs(text, number, warning));
			}
		}
		// Each access fetches the run settings from experimentSettings again, so this object
		// caches no copy of any run start or end value.
		public GalteZa.RunStartingTimeType StartingTimeType
		{
			get
			{
				return this.experimentSettings.GetRunSettings().GetRunStartingTimeType();
			}
			set
			{
				this.experimentSettings.GetRunSettings().SetRunStartingTimeType(value);
			}
		}
		public System.DateTime StartingTime
		{
			get
			{
				return this.experimentSettings.GetRunSettings().StartTime;
			}
			set
			{
				this.experimentSettings.GetRunSettings().StartTime = value;
			}
		}
		public GalteZa.RunEndingTimeType EndingTimeType
		{
			get
			{
				// Converts by numeric cast in both directions, so the two enums are matched by
				// underlying value, not by member name, and the setter passes any value through
				// unchecked.
				return (GalteZa.RunEndingTimeType)this.experimentSettings.GetRunSettings().RunEndType;
			}
			set
			{
				this.experimentSettings.GetRunSettings().RunEndType = (Dorvetec.RunEndType)value;
			}
		}
		public System.DateTime EndingTime
		{
			get
			{
				return this.experimentSettings.GetRunSettings().EndTime;
			}
			set
			{
				this.experimentSettings.GetRunSettings().EndTime = value;
			}
		}
		// Bridges TimeSpan and the stored warmup value through hours; setting 90 minutes passes
		// TotalHours 1.5 to SetWarmupPeriodHours, which converts it into the experiment's current
		// warmup time unit.
		System.TimeSpan GalteZa.IRunSetup.WarmupPeriod
		{
			get
			{
				return global::Support.TimeConversion.HoursToTimeSpan(this.GetWarmupPeriodHours());
			}
			set
			{
				this.SetWarmupPeriodHours(value.TotalHours);
			}
		}
		// Rejects null and empty names, then scans the controls in enumeration order and returns
		// the first one for which IsSameIgnoreCaseAlt reports a match; an unknown name yields
		// null, not an exception.
		GalteZa.IExperimentControl GalteZa.INamedDorvetecCollection<GalteZa.IExperimentControl>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new System.ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
				}
				foreach (GalteZa.IExperimentControl experimentControl in (System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>)this)
				{
					if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, experimentControl.Name))
					{
						return experimentControl;
					}
				}
				return null;
			}
		}
		// No stored count exists for controls, so each read walks the whole enumeration; a loop
		// over Count and the index getter therefore costs quadratic time.
		int GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>.Count
		{
			get
			{
				int num = 0;
				foreach (GalteZa.IExperimentControl experimentControl in (System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>)this)
				{
					num++;
				}
				return num;
			}
		}
		// The post-decrement counts down on each control, so index 0 returns the first control and
		// index 2 the third. A negative index never reaches zero, so it walks every control and
		// then throws, the same as an index past the end.
		GalteZa.IExperimentControl GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>.this[int index]
		{
			get
			{
				foreach (GalteZa.IExperimentControl experimentControl in (System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>)this)
				{
					if (index-- == 0)
					{
						return experimentControl;
					}
				}
				throw new System.ArgumentOutOfRangeException("index");
			}
		}
		// Hands out a new enumerator per call, bound to this experiment, so separate enumerations
		// do not share position.
		System.Collections.Generic.IEnumerator<GalteZa.IExperimentControl> System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>.GetEnumerator()
		{
			return new Experiment2.ControlEnumerator()
			{
				Experiment = this
			};
		}
		// Same name rules as the control lookup, searched over the current response list: null or
		// empty throws, and no match returns null.
		GalteZa.IExperimentResponse GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new System.ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
				}
				foreach (App.Experiments.ExperimentResponse response in this.GetExperimentResponses())
				{
					if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, response.Name))
					{
						return response;
					}
				}
				return null;
			}
		}
		int GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>.Count
		{
			get
			{
				return this.GetExperimentResponses().Count;
			}
		}
		// Bounds checking is left to the indexer of the list returned by GetExperimentResponses.
		GalteZa.IExperimentResponse GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>.this[int index]
		{
			get
			{
				return this.GetExperimentResponses()[index];
			}
		}
		// Wraps the live response list so it is enumerated as the interface type without building
		// a copy.
		System.Collections.Generic.IEnumerator<GalteZa.IExperimentResponse> System.Collections.Generic.IEnumerable<GalteZa.IExperimentResponse>.GetEnumerator()
		{
			return new global::Expressions2.CastingEnumerator<App.Experiments.ExperimentResponse, GalteZa.IExperimentResponse>(this.GetExperimentResponses());
		}
		// Validates a given name before AddResponse runs, so an invalid name throws with the
		// validator's error text and adds nothing. A null or empty name skips validation and keeps
		// whatever name AddResponse assigned.
		public GalteZa.IExperimentResponse Create(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				string text = null;
				if (!this.TryValidateResponseName(name, ref text))
				{
					throw new System.ArgumentException(text);
				}
			}
			App.Experiments.ExperimentResponse response = this.AddResponse();
			if (!string.IsNullOrEmpty(name))
			{
				response.Name = name;
			}
			return response;
		}
		// Passing null means no validation and the default name from AddResponse.
		public GalteZa.IExperimentResponse Create()
		{
			return this.Create((string)null);
		}
		// A null item throws ArgumentNullException, and an item that implements the interface but
		// is not an ExperimentResponse throws InvalidOperationException. Otherwise the result is
		// true when RemoveResponse returns a non-negative value.
		public bool Remove(GalteZa.IExperimentResponse item)
		{
			if (item == null)
			{
				throw new System.ArgumentNullException();
			}
			App.Experiments.ExperimentResponse response = item as App.Experiments.ExperimentResponse;
			if (response == null)
			{
				throw new System.InvalidOperationException();
			}
			return this.RemoveResponse(response) >= 0;
		}
		// Checks the bounds explicitly, then removes the element at that index through
		// RemoveResponse.
		void GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>.RemoveAt(int index)
		{
			if (index < 0 || index >= this.GetExperimentResponses().Count)
			{
				throw new System.ArgumentOutOfRangeException("index");
			}
			this.RemoveResponse(this.GetExperimentResponses()[index]);
		}
		// All arguments are checked before anything is removed, so bad input leaves the list
		// untouched. Removing repeatedly at the same index works because each removal shifts later
		// items down: index 1, count 2 on [a,b,c,d] removes b then c, leaving [a,d]. Items are
		// removed through the list's own RemoveAt, not through RemoveResponse as RemoveAt and
		// Clear do here.
		void GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>.RemoveRange(int index, int count)
		{
			if (index < 0)
			{
				throw new System.ArgumentOutOfRangeException("index");
			}
			if (count < 0)
			{
				throw new System.ArgumentOutOfRangeException("count");
			}
			if (index + count > this.GetExperimentResponses().Count)
			{
				throw new System.ArgumentException("index and count do not denote a valid range within the collection");
			}
			for (int i = 0; i < count; i++)
			{
				this.GetExperimentResponses().RemoveAt(index);
			}
		}
		// Re-reads the list on each pass and removes its first element through RemoveResponse
		// until the count reaches zero; an empty list does nothing.
		void GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>.Clear()
		{
			while (this.GetExperimentResponses().Count > 0)
			{
				this.RemoveResponse(this.GetExperimentResponses()[0]);
			}
		}
		// Read-only lookup over GetConstraints with the same null, empty and not-found rules as
		// the response lookup.
		GalteZa.IExperimentConstraint GalteZa.INamedDorvetecCollection<GalteZa.IExperimentConstraint>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new System.ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
				}
				foreach (App.Experiments.ExperimentConstraint constraint in this.GetConstraints())
				{
					if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, constraint.Name))
					{
						return constraint;
					}
				}
				return null;
			}
		}
		int GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>.Count
		{
			get
			{
				return this.GetConstraints().Count;
			}
		}
		GalteZa.IExperimentConstraint GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>.this[int index]
		{
			get
			{
				return this.GetConstraints()[index];
			}
		}
		System.Collections.Generic.IEnumerator<GalteZa.IExperimentConstraint> System.Collections.Generic.IEnumerable<GalteZa.IExperimentConstraint>.GetEnumerator()
		{
			return new global::Expressions2.CastingEnumerator<App.Experiments.ExperimentConstraint, GalteZa.IExperimentConstraint>(this.GetConstraints());
		}
		// Unlike the interface Create(string), this does not check for an existing scenario with
		// the same name before adding one through AddNew.
		[System.Obsolete("Use Create() or Create(string name) instead.")]
		public GalteZa.IScenario CreateScenario(string name)
		{
			ScenarioInstance scenario = ((System.ComponentModel.IBindingList)this).AddNew() as ScenarioInstance;
			if (!string.IsNullOrEmpty(name))
			{
				scenario.InstanceName = name;
			}
			return scenario;
		}
		// Looks for an existing instance that NameFilterArgs.Matches accepts before calling
		// AddNew, so a duplicate name throws with the formatted resource message and adds no
		// scenario. A null or empty name skips the check and keeps the name that AddNew assigned.
		GalteZa.IScenario GalteZa.INamedMutableDorvetecCollection<GalteZa.IScenario>.Create(string name)
		{
			Experiment2.NameFilterArgs filter = new Experiment2.NameFilterArgs();
			filter.name = name;
			if (!string.IsNullOrEmpty(filter.name) && this.GetInstances().Find(new System.Predicate<Bindings.ObjectInstance>(filter.Matches)) != null)
			{
				throw new System.ArgumentException(string.Format(global::Localization.ResourceStrings.ErrorRenamingScenarioToExistingName(), filter.name));
			}
			ScenarioInstance scenario = ((System.ComponentModel.IBindingList)this).AddNew() as ScenarioInstance;
			if (!string.IsNullOrEmpty(filter.name))
			{
				scenario.InstanceName = filter.name;
			}
			return scenario;
		}
		GalteZa.IScenario GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>.Create()
		{
			return ((System.ComponentModel.IBindingList)this).AddNew() as ScenarioInstance;
		}
		// Looks the item up with IndexOf first, so an item not in the list returns false instead
		// of being passed to the binding list's Remove.
		bool GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>.Remove(GalteZa.IScenario item)
		{
			if (item == null)
			{
				throw new System.ArgumentNullException("item");
			}
			System.ComponentModel.IBindingList bindingList = this;
			if (bindingList.IndexOf(item) >= 0)
			{
				bindingList.Remove(item);
				return true;
			}
			return false;
		}
		// Bounds behaviour comes from this class's IList.RemoveAt implementation.
		void GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>.RemoveAt(int index)
		{
			((System.Collections.IList)this).RemoveAt(index);
		}
		// Same validate-then-remove pattern as the response RemoveRange, with the range checked
		// against the binding list's Count before any removal.
		void GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>.RemoveRange(int index, int count)
		{
			System.ComponentModel.IBindingList bindingList = this;
			if (index < 0)
			{
				throw new System.ArgumentOutOfRangeException("index");
			}
			if (count < 0)
			{
				throw new System.ArgumentOutOfRangeException("count");
			}
			if (index + count > bindingList.Count)
			{
				throw new System.ArgumentException("index and count do not denote a valid range within the collection");
			}
			for (int i = 0; i < count; i++)
			{
				bindingList.RemoveAt(index);
			}
		}
		void GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>.Clear()
		{
			((System.Collections.IList)this).Clear();
		}
		// Rejects null and empty names, then returns the first instance that
		// NameFilterByName.Matches accepts; no match, or a match that is not an IScenario, yields
		// null.
		GalteZa.IScenario GalteZa.INamedDorvetecCollection<GalteZa.IScenario>.this[string name]
		{
			get
			{
				Experiment2.NameFilterByName filter = new Experiment2.NameFilterByName();
				filter.name = name;
				if (filter.name == null)
				{
					throw new System.ArgumentNullException("name");
				}
				if (filter.name.Length == 0)
				{
					throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
				}
				return this.GetInstances().Find(new System.Predicate<Bindings.ObjectInstance>(filter.Matches)) as GalteZa.IScenario;
			}
		}
		int GalteZa.IDorvetecCollection<GalteZa.IScenario>.Count
		{
			get
			{
				return this.GetInstances().Count;
			}
		}
		// The as cast returns null for an instance that is not an IScenario; the bounds check is
		// left to GetInstances.
		GalteZa.IScenario GalteZa.IDorvetecCollection<GalteZa.IScenario>.this[int index]
		{
			get
			{
				return this.GetInstances()[index] as GalteZa.IScenario;
			}
		}
		System.Collections.Generic.IEnumerator<GalteZa.IScenario> System.Collections.Generic.IEnumerable<GalteZa.IScenario>.GetEnumerator()
		{
			return new Experiment2.ScenarioEnumerator()
			{
				Experiment = this
			};
		}
		// Returns the first parameter accepted by ParameterNameFilter.Matches, or null; null and
		// empty names throw as in the other lookups.
		GalteZa.IExperimentParameter GalteZa.INamedDorvetecCollection<GalteZa.IExperimentParameter>.this[string name]
		{
			get
			{
				Experiment2.ParameterNameFilter filter = new Experiment2.ParameterNameFilter();
				filter.name = name;
				if (filter.name == null)
				{
					throw new System.ArgumentNullException("name");
				}
				if (filter.name.Length == 0)
				{
					throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
				}
				return this.GetParameterList().Find(new System.Predicate<GalteZa.IExperimentParameter>(filter.Matches));
			}
		}
		int GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>.Count
		{
			get
			{
				return this.GetParameterList().Count;
			}
		}
		GalteZa.IExperimentParameter GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>.this[int index]
		{
			get
			{
				return this.GetParameterList()[index];
			}
		}
		// Enumerates the same parameters list that GetParameterList returns, so changing that list
		// during enumeration affects this enumerator.
		System.Collections.Generic.IEnumerator<GalteZa.IExperimentParameter> System.Collections.Generic.IEnumerable<GalteZa.IExperimentParameter>.GetEnumerator()
		{
			return this.parameters.GetEnumerator();
		}
		// Returns the live field, not a copy, so callers that add or remove items change the
		// experiment's parameters directly.
		public System.Collections.Generic.List<GalteZa.IExperimentParameter> GetParameterList()
		{
			return this.parameters;
		}
		// Creates the map on first use and keeps one control per property definition, so repeated
		// calls for the same key return the same instance. A null property throws from the
		// dictionary.
		internal App.Experiments.ExperimentControl GetOrCreatePropertyControl(Properties2.PropertyDefinition property)
		{
			if (this.EntityResultMap == null)
			{
				this.EntityResultMap = new System.Collections.Generic.Dictionary<Properties2.PropertyDefinition, App.Experiments.ExperimentControl>();
			}
			App.Experiments.ExperimentControl control;
			if (!this.EntityResultMap.TryGetValue(property, out control))
			{
				control = new App.Experiments.ExperimentControl(property, this);
				this.EntityResultMap.Add(property, control);
			}
			return control;
		}
		// Same lazy, one-control-per-key caching as GetOrCreatePropertyControl, keyed by importer
		// in a separate map.
		internal App.Experiments.ExperimentControl GetOrCreateImporterControl(ModelElements.GridDataImporter importer)
		{
			if (this.OutputResultMap == null)
			{
				this.OutputResultMap = new System.Collections.Generic.Dictionary<ModelElements.GridDataImporter, App.Experiments.ExperimentControl>();
			}
			App.Experiments.ExperimentControl control;
			if (!this.OutputResultMap.TryGetValue(importer, out control))
			{
				control = new App.Experiments.ExperimentControl(importer, this);
				this.OutputResultMap.Add(importer, control);
			}
			return control;
		}
		public string GetName()
		{
			return this.experimentSettings.Name;
		}
		public override Bindings.ObjectInstance CreateInstance(string name)
		{
			return new ScenarioInstance(this, name);
		}
		// A null title reads as the fixed default, so storing null through SetComparisonTitle
		// restores it; an empty string is returned as is.
		public string GetComparisonTitle()
		{
			if (this.comparisonTitle == null)
			{
				return "Scenario Comparison";
			}
			return this.comparisonTitle;
		}
		// Marks the settings as needing a refresh and flags the project as modified, but raises no
		// PropertyChanged for the title.
		public void SetComparisonTitle(string title)
		{
			this.comparisonTitle = title;
			this.experimentSettings.MarkRefreshPending();
			this.experimentSettings.Project.RaiseModified();
		}
		// The base name is assigned first, so name-changed handlers and PropertyChanged listeners
		// both see the new value.
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
				if (this.nameChangedHandlers != null)
				{
					this.nameChangedHandlers.Invoke(this);
				}
				this.RaisePropertyChanged("Name");
			}
		}
		public override string GetGridObjectClassName()
		{
			return global::Localization.ResourceStrings.ExperimentName();
		}
		// Checks name syntax first and then uniqueness. The uniqueness check is skipped when
		// IsSameIgnoreCaseAlt matches the current name, so renaming to the same name is not
		// rejected as a clash with itself; error holds the message from whichever check failed.
		public bool CanRenameTo(string newName, ref string error)
		{
			if (!global::Xml.NameValidator.IsValidName(newName, ref error))
			{
				return false;
			}
			if (!global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(newName, this.Name) && !this.experimentSettings.IsUniqueExperimentName(newName, ref error))
			{
				return false;
			}
			return true;
		}
		// Adds the handler with the same lock-free compare-exchange retry loop used for removal.
		public void AddNameChangedHandler(System.Action<Experiment2> handler)
		{
			System.Action<Experiment2> action = this.nameChangedHandlers;
			System.Action<Experiment2> action2= action;
			do
			{
				action = action2;
				System.Action<Experiment2> action3 = (System.Action<Experiment2>)System.Delegate.Combine(action, handler);
				action2 = System.Threading.Interlocked.CompareExchange<System.Action<Experiment2>>(ref this.nameChangedHandlers, action3, action);
			}
			while ((object)action2 != (object)action);
		}
		public void RemoveNameChangedHandler(System.Action<Experiment2> handler)
		{
			System.Action<Experiment2> action = this.nameChangedHandlers;
			System.Action<Experiment2> action2= action;
			do
			{
				action = action2;
				System.Action<Experiment2> action3 = (System.Action<Experiment2>)System.Delegate.Remove(action, handler);
				action2 = System.Threading.Interlocked.CompareExchange<System.Action<Experiment2>>(ref this.nameChangedHandlers, action3, action);
			}
			while ((object)action2 != (object)action);
		}
		// The warmup amount is kept in progressFraction and is expressed in the unit code held in
		// progressCount.
		public double GetWarmupPeriod()
		{
			return this.progressFraction;
		}
		public void SetWarmupPeriod(double value)
		{
			this.progressFraction = value;
			this.RaisePropertyChanged("WarmupPeriod");
		}
		public int GetWarmupPeriodTimeUnit()
		{
			return this.progressCount;
		}
		public void SetWarmupPeriodTimeUnit(int unit)
		{
			this.progressCount = unit;
			this.RaisePropertyChanged("WarmupPeriodTimeUnit");
		}
		// Converts the stored amount from its unit to base time units; WarmupPeriod reads this
		// result as hours.
		public double GetWarmupPeriodHours()
		{
			return global::ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, this.GetWarmupPeriodTimeUnit(), null, this.GetWarmupPeriod());
		}
		// Converts hours into the current unit before storing, so the unit stays unchanged and a
		// WarmupPeriod change is raised. Because SetWarmupPeriodTimeUnit does not convert the
		// stored number, changing the unit afterwards changes the value read here in hours.
		internal void SetWarmupPeriodHours(double hours)
		{
			this.SetWarmupPeriod(global::ComponentExtensions.UnitConversions.FromBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, this.GetWarmupPeriodTimeUnit(), null, hours));
		}
		// Raises PropertyChanged on set, whereas the replication count, run type and flag setters
		// below change their fields without any notification or validation.
		public int DefaultReplicationsRequired
		{
			get
			{
				return this.defaultReplicationsRequired;
			}
			set
			{
				this.defaultReplicationsRequired = value;
				this.RaisePropertyChanged("DefaultReplicationsRequired");
			}
		}
		public int GetReplicationCount()
		{
			return this.replicationCount;
		}
		public void SetReplicationCount(int count)
		{
			this.replicationCount = count;
		}
		public Experiment2.ReplicationRunType GetReplicationRunType()
		{
			return this.replicationRunMode;
		}
		public void SetReplicationRunType(Experiment2.ReplicationRunType runType)
		{
			this.replicationRunMode = runType;
		}
		// The stop-on-target flag is kept in the isInitialized field.
		public bool GetStopOnTarget()
		{
			return this.isInitialized;
		}
		public void SetStopOnTarget(bool value)
		{
			this.isInitialized = value;
		}
		// The reset-on-start flag is kept in the isEnabled field.
		public bool GetResetOnStart()
		{
			return this.isEnabled;
		}
		public void SetResetOnStart(bool value)
		{
			this.isEnabled = value;
		}
		/// <summary>
		/// True while the replications are to report the values of the model's table targets
		/// row by row (ReplicationFlags.Flag4), as the model's risk analysis asks for; not saved.
		/// </summary>
		public bool GetGenerateTableTargetData()
		{
			return this.generateTableTargetData;
		}
		public void SetGenerateTableTargetData(bool value)
		{
			this.generateTableTargetData = value;
		}
		// The custom-seed flag is kept in the isLoaded field.
		public bool GetUseCustomSeed()
		{
			return this.isLoaded;
		}
		public void SetUseCustomSeed(bool value)
		{
			this.isLoaded = value;
		}
		// Turns off list-change events while each item's statistics are recalculated, so bound
		// views get one ResetBindings instead of a notification per item. Each item is cast to
		// ResponseStatistics, so an item of any other type throws InvalidCastException. When
		// experimentControls is null nothing happens.
		private void RefreshBindings()
		{
			if (this.experimentControls != null)
			{
				this.experimentControls.RaiseListChangedEvents = false;
				global::System.Collections.IEnumerator enumerator = this.experimentControls.GetEnumerator();
				while (enumerator.MoveNext())
				{
					ReplicationRunner.ResponseStatistics statistics = (ReplicationRunner.ResponseStatistics)enumerator.Current;
					statistics.CalculateStatistics();
				}
				this.experimentControls.RaiseListChangedEvents = true;
				this.experimentControls.ResetBindings();
			}
		}
		public string GetConfidenceLevelText()
		{
			return this.confidenceLabel;
		}
		// Stores the text as given and lets ConfidenceLevelParser hand the parsed level to
		// SetConfidenceLevel through the callback; the ConfidenceLevel change is raised in either
		// case.
		public void SetConfidenceLevelText(string text)
		{
			this.confidenceLabel = text;
			global::Support.ConfidenceLevelParser.ParseConfidence(text, new System.Action<Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType>(this.SetConfidenceLevel));
			this.RaisePropertyChanged("ConfidenceLevel");
		}
		public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel
		{
			get
			{
				return this.confidenceIntervalType;
			}
		}
		// Recalculates statistics for the new level but raises no PropertyChanged.
		public void SetConfidenceIntervalType(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType)
		{
			this.confidenceIntervalType = intervalType;
			this.RefreshBindings();
		}
		// The four levels map one to one, and any other stored value reads as Point95. The setter
		// silently ignores unlisted values and, unlike SetConfidenceIntervalType, does not call
		// RefreshBindings.
		GalteZa.ExperimentConfidenceLevelType GalteZa.IExperiment.ConfidenceLevel
		{
			get
			{
				switch (this.confidenceIntervalType)
				{
				case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point90:
					return GalteZa.ExperimentConfidenceLevelType.Point90;
				case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point95:
					return GalteZa.ExperimentConfidenceLevelType.Point95;
				case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point98:
					return GalteZa.ExperimentConfidenceLevelType.Point98;
				case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point99:
					return GalteZa.ExperimentConfidenceLevelType.Point99;
				default:
					return GalteZa.ExperimentConfidenceLevelType.Point95;
				}
			}
			set
			{
				if (value != GalteZa.ExperimentConfidenceLevelType.Point90)
				{
					if (value != GalteZa.ExperimentConfidenceLevelType.Point95)
					{
						if (value != GalteZa.ExperimentConfidenceLevelType.Point98)
						{
							if (value != GalteZa.ExperimentConfidenceLevelType.Point99)
							{
								return;
							}
							this.confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point99;
						}
						else
						{
							this.confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point98;
						}
					}
					else
					{
						this.confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point95;
					}
				}
				else
				{
					this.confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point90;
				}
			}
		}
		// The choices come from the same ConfidenceLevelParser that parses the text given to
		// SetConfidenceLevelText.
		private string[] GetConfidenceLevelOptions()
		{
			return global::Support.ConfidenceLevelParser.ConfidenceNames;
		}
		public int GetUpperPercentile()
		{
			return this.upperPercentile;
		}
		// Only 51 to 99 is stored; out-of-range input keeps the old value silently. For example,
		// with 95 stored, 100 leaves 95, yet statistics are still recalculated and the change is
		// still raised.
		public void SetUpperPercentile(int value)
		{
			if (value > 50 && value < 100)
			{
				this.upperPercentile = value;
			}
			this.RefreshBindings();
			this.RaisePropertyChanged("UpperPercentileValue");
		}
		public string GetUpperPercentileText()
		{
			return string.Format("{0}%", this.GetUpperPercentile());
		}
		// Trailing percent signs are trimmed before parsing, so "90%" sets 90, while non-numeric
		// text is ignored. Null text throws NullReferenceException from TrimEnd.
		public void SetUpperPercentileText(string text)
		{
			int num = 0;
			if (int.TryParse(text.TrimEnd(new char[]
			{
				'%'
			}), out num))
			{
				this.SetUpperPercentile(num);
			}
		}
		// The interface setter throws on values outside 51 to 99 instead of ignoring them, and it
		// neither recalculates statistics nor raises PropertyChanged.
		int GalteZa.IExperiment.UpperPercentile
		{
			get
			{
				return this.upperPercentile;
			}
			set
			{
				if (value <= 50 || value >= 100)
				{
					throw new System.ArgumentOutOfRangeException("UpperPercentile", "value must be greater than 50 and less than 100");
				}
				this.upperPercentile = value;
			}
		}
		// The choices are offered in this order; the fourth entry is the DefaultConfidenceLabel
		// constant, not a literal.
		private string[] GetUpperPercentileOptions()
		{
			return new string[]
			{
				"75%",
				"80%",
				"90%",
				DefaultConfidenceLabel,
				"99%"
			};
		}
		public int GetLowerPercentile()
		{
			return this.lowerPercentile;
		}
		// Only 1 to 49 is stored; other values keep the old one silently, while statistics are
		// still recalculated and the change is still raised.
		public void SetLowerPercentile(int value)
		{
			if (value < 50 && value > 0)
			{
				this.lowerPercentile = value;
			}
			this.RefreshBindings();
			this.RaisePropertyChanged("LowerPercentileValue");
		}
		public string GetLowerPercentileText()
		{
			return string.Format("{0}%", this.GetLowerPercentile());
		}
		// Parses like SetUpperPercentileText: "10%" sets 10, non-numeric text is ignored, and null
		// throws from TrimEnd.
		public void SetLowerPercentileText(string text)
		{
			int num = 0;
			if (int.TryParse(text.TrimEnd(new char[]
			{
				'%'
			}), out num))
			{
				this.SetLowerPercentile(num);
			}
		}
		// Throws on values outside 1 to 49, and it neither recalculates statistics nor raises
		// PropertyChanged.
		int GalteZa.IExperiment.LowerPercentile
		{
			get
			{
				return this.lowerPercentile;
			}
			set
			{
				if (value <= 0 || value >= 50)
				{
					throw new System.ArgumentOutOfRangeException("LowerPercentile", "value must be greater than 0 and less than 50");
				}
				this.lowerPercentile = value;
			}
		}
		// These choices mirror the upper options: for example, 25% pairs with 75% and 1% with 99%.
		private string[] GetLowerPercentileOptions()
		{
			return new string[]
			{
				"25%",
				"20%",
				"10%",
				"5%",
				"1%"
			};
		}
	}
}
