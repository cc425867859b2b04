/*
 * Keeps an object definition's dependants in step with its changes. It pushes rename notifications
 * to bound tables and log expressions, and reports removed child sessions to the change listener
 * and query helper. It also guards list-change events and a keyed cache with nesting counters, and
 * records deferred string replacements and change descriptions stamped with the current nesting
 * depth so later filters can pick entries by depth. The rest is add/remove pairs that attach
 * handlers to this definition's events.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using AllocationModel;
using App.Collections;
using App.Experiments;
using Bindings;
using Experimentation;
using LogExpressions;
using Nodes;
using Properties;
using Support;
using Tables;
using ElementDefinition = Hosting.ElementDefinition;
using ResourceInfoLogExpression = DataTable2.ResourceInfoLogExpression;

namespace Storage
{
	internal partial class ObjectDefinition : ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
	{
		/// <summary>
		/// Refreshes the columns of every bound table first, then calls NotifyNameChanged on each
		/// expression in each expression collection in turn. Each foreach casts its elements to the
		/// declared type, so an element of another type throws InvalidCastException and the
		/// remaining notifications are skipped.
		/// </summary>
		internal void ProcessAll()
		{
			foreach (BoundTable table in GetScheduleHelper())
			{
				table.RefreshColumns();
			}
			foreach (ResourceLogExpression resourceExpression in getAnimationSettings())
			{
				resourceExpression.NotifyNameChanged();
			}
			foreach (ResourceStateLogExpression resourceStateExpression in getTagCollection())
			{
				resourceStateExpression.NotifyNameChanged();
			}
			foreach (ResourceCapacityLogExpression capacityExpression in getDataCollection())
			{
				capacityExpression.NotifyNameChanged();
			}
			foreach (TaskLogExpression taskExpression in getStateCollection())
			{
				taskExpression.NotifyNameChanged();
			}
			foreach (IExpressionColumn column in getStatisticsSettings())
			{
				column.NotifyNameChanged();
			}
			foreach (ResourceInfoLogExpression infoExpression in getSourceCollection())
			{
				infoExpression.NotifyNameChanged();
			}
			foreach (ConstraintExpression constraintExpression in getExpressionStore())
			{
				constraintExpression.NotifyNameChanged();
			}
			foreach (TransporterLogExpression transporterExpression in getResourceSettings())
			{
				transporterExpression.NotifyNameChanged();
			}
			foreach (MaterialUsageLogExpression materialExpression in getViewSettings())
			{
				materialExpression.NotifyNameChanged();
			}
			foreach (InventoryReviewLogExpression inventoryExpression in getTaskSettings())
			{
				inventoryExpression.NotifyNameChanged();
			}
			foreach (StateObservationExpression observationExpression in GetResourceCollection())
			{
				observationExpression.NotifyNameChanged();
			}
			foreach (TallyLogExpression tallyExpression in GetNodeCollection())
			{
				tallyExpression.NotifyNameChanged();
			}
			foreach (PeriodicOutputStatisticLogExpression periodicOutputExpression in GetLinkCollection())
			{
				periodicOutputExpression.NotifyNameChanged();
			}
			foreach (PeriodicStateStatisticLogExpression periodicStateExpression in GetRouteCollection())
			{
				periodicStateExpression.NotifyNameChanged();
			}
			foreach (PeriodicTallyLogExpression periodicTallyExpression in GetPathCollection())
			{
				periodicTallyExpression.NotifyNameChanged();
			}
		}

		/// <summary>
		/// Forwards the session to the change listener when one is set; with no listener the call
		/// does nothing.
		/// </summary>
		internal void NotifyElementAdded(ModelSession session)
		{
			if (changeListener != null)
			{
				changeListener.OnObjectChanged(session);
			}
		}

		/// <summary>
		/// The session's definition leaves Children before the listener runs, so the listener
		/// already sees the reduced list. The query helper's internal reference is dropped whether
		/// or not a listener is set.
		/// </summary>
		internal void NotifyElementRemoved(ModelSession session)
		{
			if (Children.Contains(session.GetObjectDefinition()))
			{
				Children.Remove(session.GetObjectDefinition());
			}
			if (changeListener != null)
			{
				changeListener.OnObjectRemoved(session);
			}
			GetQueryHelper().RemoveInternalReference(session.GetObjectDefinition());
		}

		/// <summary>
		/// True as soon as one instance passes MatchesState with the given definition as Owner;
		/// false when there are no instances.
		/// </summary>
		public bool ContainsModel(ObjectDefinition definition)
		{
			ElementMatchContext context = new ElementMatchContext();
			context.Owner = definition;
			return Enumerable.Any<ObjectInstance>(GetObjectInstances(), new Func<ObjectInstance, bool>(context.MatchesState));
		}

		/// <summary>
		/// Instances that are FacilityNodes with a ReferencedObject are skipped. Every other
		/// instance, including non-node ones, counts when its Parent has the Gamma relation to the
		/// given definition, and the first such instance returns true.
		/// </summary>
		public bool IsLinkedTo(ObjectDefinition definition)
		{
			foreach (ObjectInstance instance in GetObjectInstances())
			{
				FacilityNode node = (object)instance as FacilityNode;
				if (node == null || node.ReferencedObject == null)
				{
					if (definition.GetInheritanceRelation(instance.Parent) == DefinitionRelation.Gamma)
					{
						return true;
					}
				}
			}
			return false;
		}

		public string GetDisplayName()
		{
			return categoryName;
		}

		/// <summary>
		/// Stores the name and then runs ApplyChangesInternal with no change flags, so dependants
		/// are updated even though no flag is raised.
		/// </summary>
		public void SetDisplayName(string value)
		{
			categoryName = value;
			ApplyChangesInternal(ChangeFlags.None, false);
		}

		public string GetDescription()
		{
			return description;
		}

		/// <summary>
		/// Same pattern as SetDisplayName: store, then apply changes with no flags.
		/// </summary>
		public void SetDescription(string value)
		{
			description = value;
			ApplyChangesInternal(ChangeFlags.None, false);
		}

		/// <summary>
		/// The error text of a name in this definition's scope (a reserved word, or a name that
		/// several items share); null when the name is fine.
		/// </summary>
		public string Translate(string name)
		{
			return GetNameScope().GetConflictMessage(name);
		}

		/// <summary>
		/// Only the outermost call saves the list's RaiseListChangedEvents setting into isLocked
		/// and switches events off. Nested calls, made while the guard is active, just open another
		/// scope, so the saved value is never overwritten with false.
		/// </summary>
		public NestingCounter.CounterScope SuspendListEvents()
		{
			if (!listChangeGuard.IsActive)
			{
				isLocked = Elements.RaiseListChangedEvents;
				Elements.RaiseListChangedEvents = false;
			}
			return listChangeGuard.CreateScope();
		}

		/// <summary>
		/// Restores the setting saved by the outermost suspend. When events come back on,
		/// ResetBindings lets bound views catch up on every change made while they were silent.
		/// </summary>
		private void ResumeListEvents()
		{
			Elements.RaiseListChangedEvents = isLocked;
			if (Elements.RaiseListChangedEvents)
			{
				Elements.ResetBindings();
			}
		}

		/// <summary>
		/// Values are kept by GetOrCreateCached only while a scope from this guard is active.
		/// </summary>
		public NestingCounter.CounterScope BeginCacheScope()
		{
			return cacheGuard.CreateScope();
		}

		/// <summary>
		/// Outside a cache scope this returns null and never calls the factory. Inside one, a null
		/// factory or a null result is not stored, so the factory runs again on the next call. For
		/// example, the first call for key "k" runs the factory and stores the value, and a second
		/// call inside the scope returns that stored object.
		/// </summary>
		public object GetOrCreateCached(string key, Func<ObjectDefinition, object> factory)
		{
			if (cacheGuard.IsActive)
			{
				object value;
				if (!cache.TryGetValue(key, out value))
				{
					value = factory != null ? factory(this) : null;
					if (value != null)
					{
						cache[key] = value;
					}
				}
				return value;
			}
			return null;
		}

		/// <summary>
		/// Disposes every cached value that implements IDisposable before emptying the dictionary,
		/// so the definition keeps no disposed objects.
		/// </summary>
		private void DisposeCache()
		{
			foreach (KeyValuePair<string, object> entry in cache)
			{
				IDisposable disposable = entry.Value as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			cache.Clear();
		}

		/// <summary>
		/// A null or empty pattern is ignored, but the replacement may be empty. Each entry is
		/// tagged with the current nesting depth for FindDeferredAssignments.
		/// </summary>
		public void AddDeferredAssignment(string pattern, string replacement)
		{
			if (!string.IsNullOrEmpty(pattern))
			{
				deferredAssignments.Add(new StringReplacementChange(GetNestingDepth(), pattern, replacement));
			}
		}

		/// <summary>
		/// Returns a new list of the entries that ExceedsThreshold accepts for the given threshold;
		/// the stored list is not changed.
		/// </summary>
		private List<StringReplacementChange> FindDeferredAssignments(int threshold)
		{
			ChildFilterContext context = new ChildFilterContext();
			context.Threshold = threshold;
			return deferredAssignments.FindAll(new Predicate<StringReplacementChange>(context.ExceedsThreshold));
		}

		/// <summary>
		/// Uses the parent facility's nesting depth as the threshold against the source's deferred
		/// entries, so ParentFacility must be set. Nothing is applied when no entry passes.
		/// </summary>
		public void ApplyAssignmentsFrom(ObjectDefinition source)
		{
			ObjectDefinition parent = ParentFacility;
			List<StringReplacementChange> assignments = source.FindDeferredAssignments(parent.GetNestingDepth());
			if (assignments.Count > 0)
			{
				AddAutoCompleteChoices(assignments);
			}
		}

		/// <summary>
		/// Applies the replacements to this model first, then hands the same list to each dependent
		/// model through LoadItems.
		/// </summary>
		private void AddAutoCompleteChoices(List<StringReplacementChange> assignments)
		{
			AssignmentContext context = new AssignmentContext();
			context.Items = assignments;
			StringReplacementChange.ApplyToModel(this, context.Items);
			ForEachDependentModel(new Action<ObjectDefinition>(context.LoadItems));
		}

		/// <summary>
		/// Null or empty text is ignored. Otherwise all changes are applied first; then the entry
		/// for the current depth is overwritten, or a new one is appended. Example: at depth 3, a
		/// last entry of version 3 gets the new text, while a last entry of version 2 leaves it
		/// alone and adds a version-3 entry.
		/// </summary>
		public void SetPendingValue(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				ApplyChanges(ChangeFlags.All);
				ChangeDescription pending = FindPendingValue();
				if (pending != null)
				{
					pending.SetDescription(value);
					return;
				}
				changeDescriptions.Add(new ChangeDescription(GetNestingDepth(), value));
			}
		}

		/// <summary>
		/// Returns null when no description belongs to the current nesting depth.
		/// </summary>
		public string GetPendingValue()
		{
			ChangeDescription pending = FindPendingValue();
			if (pending != null)
			{
				return pending.GetDescription();
			}
			return null;
		}

		/// <summary>
		/// Only the last description is checked, and only once the definition is initialized and
		/// the list is non-empty. An older entry with the current version is not found.
		/// </summary>
		private ChangeDescription FindPendingValue()
		{
			if (IsInitializedFlag() && changeDescriptions.Count > 0)
			{
				ChangeDescription last = changeDescriptions[changeDescriptions.Count - 1];
				if (last.GetVersion() == GetNestingDepth())
				{
					return last;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the texts of the entries that ExceedsSecondaryThreshold accepts for the version,
		/// in stored order. The converter delegate is created once and kept in DelegateCache. It
		/// returns null rather than an empty sequence when nothing matches.
		/// </summary>
		public IEnumerable<string> GetValuesFor(int version)
		{
			IdFilterContext context = new IdFilterContext();
			context.Threshold = version;
			List<string> values = changeDescriptions.FindAll(new Predicate<ChangeDescription>(context.ExceedsSecondaryThreshold)).ConvertAll<string>(DelegateCache.ChangeTextConverter ?? (DelegateCache.ChangeTextConverter = new Converter<ChangeDescription, string>(DelegateCache.Instance.GetChangeText)));
			if (values.Count > 0)
			{
				return values;
			}
			return null;
		}

		/// <summary>
		/// Each add/remove pair from here on combines the handler into, or removes it from, the
		/// event named in its body. Overloads are chosen by the handler's argument type, so one
		/// method name can reach different events, and removing a handler that was never added
		/// leaves the event unchanged.
		/// </summary>
		public void AddArrived(EventHandler<ProcessAddedEventArgs> handler)
		{
			elementAdded += handler;
		}

		public void RemoveArrived(EventHandler<ProcessAddedEventArgs> handler)
		{
			elementAdded -= handler;
		}

		public void AddDeparted(EventHandler<ProcessAddedEventArgs> handler)
		{
			elementRemoved += handler;
		}

		public void RemoveDeparted(EventHandler<ProcessAddedEventArgs> handler)
		{
			elementRemoved -= handler;
		}

		public void AddArrived(EventHandler<ElementInsertedEventArgs> handler)
		{
			ElementAdded += handler;
		}

		public void RemoveArrived(EventHandler<ElementInsertedEventArgs> handler)
		{
			ElementAdded -= handler;
		}

		/// <summary>
		/// An ElementInfoBase handler passed to AddArrived is attached to ElementRemoved.
		/// </summary>
		public void AddArrived(EventHandler<ElementInfoBase> handler)
		{
			ElementRemoved += handler;
		}

		public void RemoveArrived(EventHandler<ElementInfoBase> handler)
		{
			ElementRemoved -= handler;
		}

		/// <summary>
		/// An ElementInfoBase handler passed to AddDeparted is attached to ElementMoved.
		/// </summary>
		public void AddDeparted(EventHandler<ElementInfoBase> handler)
		{
			ElementMoved += handler;
		}

		public void RemoveDeparted(EventHandler<ElementInfoBase> handler)
		{
			ElementMoved -= handler;
		}

		public void AddArrived(EventHandler<ElementAddedEventArgs> handler)
		{
			ObjectsQueried += handler;
		}

		public void RemoveArrived(EventHandler<ElementAddedEventArgs> handler)
		{
			ObjectsQueried -= handler;
		}

		/// <summary>
		/// Attaches the handler to ObjectAdded.
		/// </summary>
		public void AddElementMoved(EventHandler<ElementInfoBase> handler)
		{
			ObjectAdded += handler;
		}

		public void RemoveElementMoved(EventHandler<ElementInfoBase> handler)
		{
			ObjectAdded -= handler;
		}

		/// <summary>
		/// Attaches the handler to ObjectRemoved.
		/// </summary>
		public void AddElementRenamed(EventHandler<ElementInfoBase> handler)
		{
			ObjectRemoved += handler;
		}

		public void RemoveElementRenamed(EventHandler<ElementInfoBase> handler)
		{
			ObjectRemoved -= handler;
		}

		public void AddContentChangedHandler(EventHandler<ElementInfoBase> handler)
		{
			elementUpdatedHandler += handler;
		}

		public void RemoveContentChangedHandler(EventHandler<ElementInfoBase> handler)
		{
			elementUpdatedHandler -= handler;
		}

		public void AddArrived(EventHandler<IntelligentObjectAddedArgs> handler)
		{
			ObjectConnected += handler;
		}

		public void RemoveArrived(EventHandler<IntelligentObjectAddedArgs> handler)
		{
			ObjectConnected -= handler;
		}

		public void AddArrived(EventHandler<IntelligentObjectArgs> handler)
		{
			NodeChanged += handler;
		}

		public void RemoveArrived(EventHandler<IntelligentObjectArgs> handler)
		{
			NodeChanged -= handler;
		}

		public void AddDeparted(EventHandler<IntelligentObjectArgs> handler)
		{
			ModelChanged += handler;
		}

		public void RemoveDeparted(EventHandler<IntelligentObjectArgs> handler)
		{
			ModelChanged -= handler;
		}

		public void AddArrived(EventHandler<ExperimentAddedArgs> handler)
		{
			ValueChanged += handler;
		}

		public void RemoveArrived(EventHandler<ExperimentAddedArgs> handler)
		{
			ValueChanged -= handler;
		}

		public void AddArrived(EventHandler<ExperimentRemovedArgs> handler)
		{
			objectRenamedHandlers += handler;
		}

		public void RemoveArrived(EventHandler<ExperimentRemovedArgs> handler)
		{
			objectRenamedHandlers -= handler;
		}

		public void AddArrived(EventHandler<ExperimentChangedArgs> handler)
		{
			NodeAdded += handler;
		}

		public void RemoveArrived(EventHandler<ExperimentChangedArgs> handler)
		{
			NodeAdded -= handler;
		}

		/// <summary>
		/// Attaches the handler to NodeRemoved.
		/// </summary>
		public void AddChildModelAdded(EventHandler<ElementInfoBase> handler)
		{
			NodeRemoved += handler;
		}

		public void RemoveChildModelAdded(EventHandler<ElementInfoBase> handler)
		{
			NodeRemoved -= handler;
		}

		public void AddArrived(EventHandler<ResetArgs> handler)
		{
			LinkAdded += handler;
		}

		public void RemoveArrived(EventHandler<ResetArgs> handler)
		{
			LinkAdded -= handler;
		}

		public void AddDeparted(EventHandler<ResetArgs> handler)
		{
			LinkInserted += handler;
		}

		public void RemoveDeparted(EventHandler<ResetArgs> handler)
		{
			LinkInserted -= handler;
		}

		/// <summary>
		/// A ResetArgs handler passed here is attached to LinkRemoved.
		/// </summary>
		public void AddElementMoved(EventHandler<ResetArgs> handler)
		{
			LinkRemoved += handler;
		}
	}
}
#pragma warning restore 1591
