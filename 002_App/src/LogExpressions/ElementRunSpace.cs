/*
 * Runtime counterpart of a model element within one run. It holds one state instance per state
 * definition and one event source per event binding, plus links to a parent object run space, the
 * model run and the run's clock. Initialize, Clear and GetReportedStatistics walk the state
 * instances, while the naming and statistics-source members walk up the ParentRunSpace chain.
 * Trace, warning and error calls without a time are stamped with the clock's current hours and
 * forwarded to the ModelRun. Many virtual members return neutral defaults that subclasses
 * override.
 */
using App.Experiments;
using Bindings;
using Descriptors;
using Expressions2;
using Localization;
using PeriodicStatistics;
using Properties2;
using Resources2;
using GalteZa;
using System;
using System.Runtime.CompilerServices;

namespace LogExpressions
{
	internal abstract class ElementRunSpace : IRuntimeEventHandler, IStatisticsSourceProvider, Calendars.ExecutionContext
	{
		/// <summary>
		/// Filled by the constructor in the order of ElementDefinition.States, so slot i belongs to
		/// state definition i; it is an empty array, not null, when there are no states.
		/// </summary>
		public StateInstance[] StateRunSpaces;

		public EventSource[] EventRunSpaces;

		public readonly ModelElement ElementDefinition;

		private readonly ModelRun runContext;

		private readonly Constraints.Calendar clock;

		public readonly RunSpaceTableCache tableRowReferences;

		/// <summary>
		/// -1 means no active event; Clear sets it back to -1 in every display mode.
		/// </summary>
		public int ActiveEventIndex = -1;

		/// <summary>
		/// Null for a root run space and after ClearParent; IsRoot and the name builders read it
		/// through the virtual ParentRunSpace.
		/// </summary>
		private Storage.ObjectRunSpace parentRunSpace;

		/// <summary>
		/// Built lazily by GetElementData and then reused.
		/// </summary>
		private IElementData elementData;

		[SpecialName]
		public Constraints.Calendar GetModelContext()
		{
			return clock;
		}

		public ElementRunSpace(Storage.ObjectRunSpace parentObjectRunSpace, ModelRun y, ModelElement aa)
		{
			tableRowReferences = new RunSpaceTableCache(y, this);
			// Arrays are sized from the definition's counts, and the shared empty array is used
			// for a count of zero.
			StateRunSpaces = ((aa.States.Count > 0) ? new StateInstance[aa.States.Count] : Array.Empty<StateInstance>());
			EventRunSpaces = ((aa.Events.Count > 0) ? new EventSource[aa.Events.Count] : Array.Empty<EventSource>());
			parentRunSpace = parentObjectRunSpace;
			ElementDefinition = aa;
			runContext = y;
			// GetModelContext returns this clock; it supplies the access checks used by
			// ElementDataAdapter and the timestamps for trace and error calls.
			clock = runContext.Clock();
			int num = 0;
			int num2 = 0;
			foreach (StateVariable2 item in aa.States)
			{
				// Each state variable builds its own instance type with this run space as owner;
				// the running counter keeps each slot equal to its definition's position.
				StateRunSpaces[num++] = item.CreateStateRunSpace(this);
			}
			foreach (EventDefinitionBinding item2 in aa.Events)
			{
				EventRunSpaces[num2++] = new EventSource(item2, this);
			}
		}

		public void ClearParent()
		{
			parentRunSpace = null;
		}

		[SpecialName]
		public string GetDescription()
		{
			return ElementDefinition.Description;
		}

		[SpecialName]
		public string GetDescriptionOrName()
		{
			// A whitespace-only description counts as missing, so "  " falls back to the
			// definition's name rather than the instance name.
			if (string.IsNullOrWhiteSpace(GetDescription()))
			{
				return ElementDefinition.definition.Name;
			}
			return GetDescription();
		}

		public bool ShouldReportStatistics()
		{
			// The element's report-statistics property is evaluated against the parent run space;
			// only a result above 0 enables reporting.
			return ElementDefinition.HasPositiveValueFor(ParentRunSpace);
		}

		public virtual void GetReportedStatistics(IStatisticsArchive y)
		{
			// When reporting is off, no state reports anything; otherwise ReportStateStatistics
			// lets subclasses filter states one at a time.
			if (!ShouldReportStatistics())
			{
				return;
			}
			StateInstance[] states = StateRunSpaces;
			foreach (StateInstance qU in states)
			{
				if (ReportStateStatistics(qU))
				{
					qU.GetReportedStatistics(y);
				}
			}
		}

		public virtual bool ReportStateStatistics(StateInstance y)
		{
			return true;
		}

		[SpecialName]
		public ModelRun GetRunContext()
		{
			return runContext;
		}

		public override string ToString()
		{
			return Name;
		}

		public virtual Dorvetec.DorvetecEnums.UnitType DynamicUnits => default(Dorvetec.DorvetecEnums.UnitType);

		public virtual bool IsAgentPopulationMember => false;

		public virtual bool IsAgentPopulationMemberOnFreeList => false;

		public virtual bool IsAgentPopulationStaticParent => false;

		public virtual bool IsAgentPopulationMemberOfStaticParent(ElementRunSpace y)
		{
			return false;
		}

		public virtual ElementRunSpace ParentPopulation => null;

		public virtual bool IsDestroyable => false;

		/// <summary>
		/// y resets every state to its initial value; aa also initializes statistics. With aa true
		/// and y false, states whose definition auto-resets when statistics are cleared get
		/// ResetState first, unless the run space is destroyable. For example, Initialize(false,
		/// true) on a non-destroyable element resets only the auto-reset states, then initializes
		/// statistics for all states.
		/// </summary>
		public virtual void Initialize(bool y, bool aa)
		{
			StateInstance[] states = StateRunSpaces;
			foreach (StateInstance qU in states)
			{
				if (y)
				{
					qU.ResetToInitial();
				}
				if (!aa)
				{
					continue;
				}
				if (!y && qU.GetStateVariable().Definition.AutoResetWhenStatisticsCleared && !IsDestroyable)
				{
					ResetState(qU);
				}
				qU.InitializeStatistics();
			}
		}

		protected virtual void ResetState(StateInstance y)
		{
			y.ResetState();
		}

		public virtual void AfterInitialize()
		{
		}

		public virtual void Clear(DisplayMode y)
		{
			// The default DisplayMode leaves states and events untouched; only ActiveEventIndex is
			// reset.
			if (y != default(DisplayMode))
			{
				StateInstance[] states = StateRunSpaces;
				foreach (StateInstance qU in states)
				{
					qU.ClearState(y);
				}
				EventSource[] events = EventRunSpaces;
				for (int i = 0; i < events.Length; i++)
				{
					events[i].Reset(y);
				}
			}
			ActiveEventIndex = -1;
		}

		public virtual bool CanSkipWaitingForEvent(Definitions.TokenRunSpace2 y, EventSource aa)
		{
			return false;
		}

		public virtual void NotifyReferenceAdded()
		{
		}

		public virtual void NotifyReferenceRemoved()
		{
		}

		public virtual string Name => ElementDefinition.InstanceName;

		public virtual string HierarchicalName
		{
			get
			{
				// Names are joined with dots from just below the root, and the root's own name is
				// omitted. For example, with root R, child A and this element B under A, the
				// result is "A.B".
				if (ParentRunSpace != null && !((ElementRunSpace)ParentRunSpace).IsRoot())
				{
					return ParentRunSpace.HierarchicalName + "." + Name;
				}
				return Name;
			}
		}

		public virtual string DisplayName => Name;

		[SpecialName]
		public virtual string GetDisplayPath()
		{
			if (ParentRunSpace != null && !((ElementRunSpace)ParentRunSpace).IsRoot())
			{
				// Built from the parent's GetGlobalNetwork text plus a dot and DisplayName; when
				// the parent is missing or is the root, only DisplayName is returned.
				return ParentRunSpace.GetGlobalNetwork() + "." + DisplayName;
			}
			return DisplayName;
		}

		[SpecialName]
		public string GetNameWithDisplay()
		{
			string name = Name;
			string displayName = DisplayName;
			// Name "Server1" with DisplayName "Main Server" gives "Main Server (Server1)"; an
			// equal or null DisplayName gives just the name.
			if (name != displayName && displayName != null)
			{
				return $"{displayName} ({name})";
			}
			return name;
		}

		[SpecialName]
		public string GetQualifiedName()
		{
			string hierarchicalName = HierarchicalName;
			string hName = GetDisplayPath();
			// Same pattern one level up: the display path comes first and the hierarchical name
			// follows in parentheses, but only when the two differ.
			if (hierarchicalName != hName && hName != null)
			{
				return $"{hName} ({hierarchicalName})";
			}
			return hierarchicalName;
		}

		public virtual bool ValidateVolumeRateChange(double y)
		{
			return true;
		}

		public virtual bool ValidateWeightRateChange(double y)
		{
			return true;
		}

		public virtual bool TraceFlag => GetRunContext().TraceFlag;

		public void traceMethod(Definitions.TokenRunSpace2 tokenRunSpace, ScopeKind y, string aa)
		{
			// The overloads without a time argument use the clock's current hours and delegate to
			// the overloads that take an explicit time.
			traceMethod(GetModelContext().CurrentHours(), tokenRunSpace, y, aa);
		}

		public void traceMethod(double y, Definitions.TokenRunSpace2 tokenRunSpace, ScopeKind aa, string ab)
		{
			GetRunContext().traceMethod(y, tokenRunSpace, aa, ab);
		}

		public void runtimeWarningHandler(Storage.ObjectRunSpace objectRunSpace, RuntimeWarning y, Definitions.TokenRunSpace2 tokenRunSpace, string aa, string ab, string details)
		{
			runtimeWarningHandler(objectRunSpace, y, GetModelContext().CurrentHours(), tokenRunSpace, aa, ab, details);
		}

		public void runtimeWarningHandler(Storage.ObjectRunSpace objectRunSpace, RuntimeWarning y, double aa, Definitions.TokenRunSpace2 tokenRunSpace, string ab, string ac, string details)
		{
			GetRunContext().runtimeWarningHandler(objectRunSpace, y, aa, tokenRunSpace, ab, ac, details);
		}

		public void runtimeErrorHandler(Calendars.ExecutionContext runSpaceContext, ObjectInstance y, PropertyInstance aa, string message, ElementRunSpace ab)
		{
			runtimeErrorHandler(GetModelContext().CurrentHours(), runSpaceContext, y, aa, message, ab);
		}

		public void runtimeErrorHandler(double y, Calendars.ExecutionContext runSpaceContext, ObjectInstance aa, PropertyInstance ab, string message, ElementRunSpace ac)
		{
			GetRunContext().runtimeErrorHandler(y, runSpaceContext, aa, ab, message, ac);
		}

		/// <summary>
		/// Describes where statistics come from, using the object returned by
		/// GetStatisticsDataSourceIntelligentObject. For a missing or root source object, the
		/// description and unit come from its definition, with "None" when there is no object.
		/// Otherwise they come from the instance, and the unit is dropped for a static population
		/// parent. A given y becomes SourceName; otherwise this element's Name does.
		/// </summary>
		public virtual StatisticsSourceInfo GetStatisticsDataSourceInfo(string y)
		{
			StatisticsSourceInfo result = default(StatisticsSourceInfo);
			Storage.ObjectRunSpace statisticsDataSourceIntelligentObject = GetStatisticsDataSourceIntelligentObject();
			if (((statisticsDataSourceIntelligentObject != null) ? statisticsDataSourceIntelligentObject.ParentRunSpace : null) == null)
			{
				string text = ((statisticsDataSourceIntelligentObject != null) ? statisticsDataSourceIntelligentObject.ElementDefinition.DefinitionName : null);
				if (text == null)
				{
					text = "None";
				}
				result.SourceDescription = text;
				result.SourceUnit = statisticsDataSourceIntelligentObject?.ElementDefinition.DisplayName;
			}
			else
			{
				string text2 = ((statisticsDataSourceIntelligentObject != null) ? statisticsDataSourceIntelligentObject.Name : null);
				if (text2 == null)
				{
					text2 = "None";
				}
				result.SourceDescription = text2;
				result.SourceUnit = ((!IsAgentPopulationStaticParent) ? statisticsDataSourceIntelligentObject?.DisplayName : null);
			}
			string text3 = null;
			if (y != null)
			{
				if (statisticsDataSourceIntelligentObject?.ParentRunSpace != null)
				{
					text3 = statisticsDataSourceIntelligentObject.Name + " " + y;
				}
				else
				{
					text3 = y;
				}
				result.SourceName = y;
			}
			else
			{
				if ((object)statisticsDataSourceIntelligentObject != statisticsDataSourceIntelligentObject?.ParentRunSpace && statisticsDataSourceIntelligentObject?.ParentRunSpace != null)
				{
					text3 = statisticsDataSourceIntelligentObject.Name + "." + Name;
				}
				else
				{
					text3 = Name;
				}
				result.SourceName = Name;
			}
			string text4 = statisticsDataSourceIntelligentObject?.ElementDefinition.definition.Name;
			if (text4 == null)
			{
				text4 = "Unknown";
			}
			result.SourceCategory = text4;
			// The walk starts at the source object's parent and stops below the root. Each step
			// moves SourceName down to the path built so far, takes the description and category
			// from the current ancestor, and prefixes that ancestor's name. For example, with root
			// R, P, Q as source and element E, the result is SourceName "Q.E", description "P" and
			// P's definition name as category.
			Storage.ObjectRunSpace wv = ((statisticsDataSourceIntelligentObject?.ParentRunSpace == null) ? statisticsDataSourceIntelligentObject : statisticsDataSourceIntelligentObject.ParentRunSpace);
			if ((object)wv != statisticsDataSourceIntelligentObject)
			{
				while (wv != null && wv.ParentRunSpace != null)
				{
					result.SourceName = text3;
					result.SourceDescription = wv.Name;
					result.SourceCategory = wv.ElementDefinition.definition.Name;
					text3 = result.SourceDescription + "." + text3;
					wv = wv.ParentRunSpace;
				}
			}
			return result;
		}

		public virtual Storage.ObjectRunSpace GetStatisticsDataSourceIntelligentObject()
		{
			return ParentRunSpace;
		}

		public virtual Storage.ObjectRunSpace DataSourceParent => ParentRunSpace;

		/// <summary>
		/// Falls back to this run space when DataSourceParent is null.
		/// </summary>
		public ElementRunSpace DataSourceParentOrSelf => (ElementRunSpace)DataSourceParent ?? this;

		/// <summary>
		/// The base setter discards the value and the getter returns null, so a subclass must
		/// override both for an override to take effect.
		/// </summary>
		public virtual Storage.ObjectRunSpace ParentOverride
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public virtual Storage.ObjectRunSpace ParentRunSpace => parentRunSpace;

		/// <summary>
		/// The object this run space acts for; by default the one set through ParentOverride.
		/// </summary>
		public virtual Storage.ObjectRunSpace AssociatedObjectRunSpace
		{
			get
			{
				return ParentOverride;
			}
			set
			{
				ParentOverride = value;
			}
		}

		public virtual Storage.ObjectRunSpace ContextObjectRunSpace => ParentRunSpace;

		public ElementRunSpace ContextElementRunSpace => ContextObjectRunSpace;

		public virtual Storage.ObjectRunSpace ParentObjectRunSpace => ParentRunSpace;

		public virtual ModelElement MyElementInstance => ElementDefinition;

		public virtual RunSpaceTableCache GetTableRowReferences()
		{
			return tableRowReferences;
		}

		[SpecialName]
		public bool IsRoot()
		{
			// Uses the virtual ParentRunSpace, so a subclass that overrides the parent also
			// changes which run spaces count as root.
			return ParentRunSpace == null;
		}

		public bool IsDescendantOf(Storage.ObjectRunSpace y)
		{
			// Compares ancestors by reference, walking up one parent per recursive call. It
			// returns false for a root and when y is this run space itself.
			if (ParentRunSpace != null)
			{
				if ((object)ParentRunSpace == y)
				{
					return true;
				}
				return ((ElementRunSpace)ParentRunSpace).IsDescendantOf(y);
			}
			return false;
		}

		protected virtual IElementData CreateElementData()
		{
			return new App.Collections.ElementDataAdapter(this);
		}

		[SpecialName]
		public IElementData GetElementData()
		{
			// The first call goes through the virtual CreateElementData so that subclasses can
			// supply their own adapter; later calls return the cached instance.
			if (elementData == null)
			{
				elementData = CreateElementData();
			}
			return elementData;
		}
	}
}
