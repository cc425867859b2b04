/*
 * Keeps an ObjectDefinition and the definitions derived from it in step when its schema changes,
 * as properties, states, events, processes and property groups are inserted, removed, moved or
 * replaced. Each change is captured in a small context object, recorded by the base class and
 * reflected in the name registry. Listeners are told through UpdateAll, and the same change
 * reaches each direct child through ForEachDependentModel. Delegate fields, updated by
 * compare-exchange loops, let subscribers observe property inserts, removals, moves, object type
 * changes and session starts.
 */
using App.Collections;
using App.Experiments;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Definitions;
using Experimentation;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using GalteZa;
using GalteZa.Extensions;
using StateCollection = Bindings.StateCollection;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
using EventDefinition = Recording.EventDefinition;

namespace Storage
{
    internal partial class ObjectDefinition : Hosting.ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Sets local visibility to false on fifteen resource-related properties of the root
        /// property group, passing that same group as the context. SetResourceColumnsVisible is its
        /// exact mirror with true, so a property added to or dropped from one list belongs in the
        /// other as well. InitialCapacityName is the only entry taken from a member instead of a
        /// string literal.
        /// </summary>
        private void SetResourceColumnsHidden()
        {
            ContextFlags context = this.GetRootPropertyGroup();
            context.FindProperty("ResourceIdleCostRate", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("ResourceCostPerUse", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("ResourceUsageCostRate", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("LogResourceUsage", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("DisplayCategory", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("DisplayColor", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("IncludeInPlanResourceConstraints", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("CapacityType", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty(InitialCapacityName, FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("InitialWorkSchedule", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("WorkDayExceptions", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("WorkPeriodExceptions", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("RankingRule", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("RankingExpression", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
            context.FindProperty("DynamicSelectionRule", FactoryFlag.Flag0).SetLocalVisible(new bool?(false), context);
        }

        /// <summary>
        /// Reverses SetResourceColumnsHidden by setting local visibility to true on the same
        /// fifteen properties, in the same order and against the same root property group context.
        /// </summary>
        private void SetResourceColumnsVisible()
        {
            ContextFlags context = this.GetRootPropertyGroup();
            context.FindProperty("ResourceIdleCostRate", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("ResourceCostPerUse", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("ResourceUsageCostRate", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("LogResourceUsage", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("DisplayCategory", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("DisplayColor", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("IncludeInPlanResourceConstraints", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("CapacityType", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty(InitialCapacityName, FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("InitialWorkSchedule", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("WorkDayExceptions", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("WorkPeriodExceptions", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("RankingRule", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("RankingExpression", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
            context.FindProperty("DynamicSelectionRule", FactoryFlag.Flag0).SetLocalVisible(new bool?(true), context);
        }

        /// <summary>
        /// True exactly when IsRoot() reports this definition as the root; nothing else is
        /// consulted, so the answer follows the definition's place in the hierarchy.
        /// </summary>
        public override bool IsJustAFactory
        {
            get
            {
                return this.IsRoot();
            }
        }

        /// <summary>
        /// Gathers instances recursively: first this definition's own instances from
        /// GetInstances(), then, depth first and in Children order, the full list of each child. A
        /// null Children counts as no children. Example: a root with instances A and B and one
        /// child with instance C yields [A, B, C]. Unlike CollectAssociatedInstances, each level's
        /// ActiveElement is kept.
        /// </summary>
        public override List<ObjectInstance> AllAssociatedInstancesOfThisPropertyBagList
        {
            get
            {
                // The List constructor copies the instances, so each call returns a new list that
                // callers can change without touching what GetInstances() returned.
                List<ObjectInstance> list = new List<ObjectInstance>(this.GetInstances());
                if (this.Children != null)
                {
                    foreach (ObjectDefinition current in this.Children)
                    {
                        list.AddRange(current.AllAssociatedInstancesOfThisPropertyBagList);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Same recursive walk as AllAssociatedInstancesOfThisPropertyBagList, but each level drops
        /// its own ActiveElement before appending its children's results. Example: a root with
        /// instances A (active) and B and a child with C (active) and D yields [B, D].
        /// </summary>
        [SpecialName]
        public List<ObjectInstance> CollectAssociatedInstances()
        {
            List<ObjectInstance> list = new List<ObjectInstance>(this.GetInstances());
            // List.Remove takes out only the first occurrence and leaves the list unchanged when
            // ActiveElement is not in it.
            list.Remove(this.ActiveElement);
            if (this.Children != null)
            {
                foreach (ObjectDefinition current in this.Children)
                {
                    list.AddRange(current.CollectAssociatedInstances());
                }
            }
            return list;
        }

        /// <summary>
        /// Visits the distinct definitions behind the elements from elementsList(), in first-seen
        /// order, and stops as soon as the filter returns true, so the filter's result means stop
        /// rather than keep. The HashSet ensures a definition shared by several elements is passed
        /// only once; elements whose definition is not a T are skipped. Example: definitions X, X,
        /// Y with filter(X) false call the filter on X and then Y only.
        /// </summary>
        public void ForEachDefinitionOfType<T>(FilterPredicate<T> filter) where T : ObjectDefinition
        {
            HashSet<T> hashSet = new HashSet<T>();
            foreach (IExportContext2 current in this.elementsList())
            {
                if (current.definition is T && !hashSet.Contains((T)current.definition))
                {
                    hashSet.Add((T)current.definition);
                    if (filter((T)current.definition))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes each element from elementsList() that is itself a T to the filter, in list order,
        /// and stops at the first element for which the filter returns true. Unlike
        /// ForEachDefinitionOfType there is no deduplication, and the type test is on the element
        /// rather than its definition.
        /// </summary>
        public void ForEachElementOfType<T>(FilterPredicate<T> filter) where T : IExportContext2
        {
            foreach (IExportContext2 current in this.elementsList())
            {
                if (current is T && filter((T)current))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Hands out an ElementEnumerator bound to this definition through Owner; which elements it
        /// yields, and in what order, is decided inside ElementEnumerator.
        /// </summary>
        [SpecialName]
        [IteratorStateMachine(typeof(ObjectDefinition.ElementEnumerator))]
        public IEnumerable<IExportContext2> EnumerateModelObjects()
        {
            return new ObjectDefinition.ElementEnumerator(-2)
            {
                Owner = this
            };
        }

        /// <summary>
        /// Collects the definitions behind ModelObjects and FacilityNodes into one set, so a
        /// definition used by several objects or nodes appears once. Because of the as-cast, a
        /// definition that is not an ObjectDefinition is stored as null, and the set can then hold
        /// a single null entry.
        /// </summary>
        public HashSet<ObjectDefinition> GetReferencedFacilities()
        {
            HashSet<ObjectDefinition> hashSet = new HashSet<ObjectDefinition>();
            foreach (IExportContext2 current in this.ModelObjects)
            {
                hashSet.Add(current.definition as ObjectDefinition);
            }
            foreach (FacilityNode current2 in this.FacilityNodes)
            {
                hashSet.Add(current2.definition as ObjectDefinition);
            }
            return hashSet;
        }

        public void ForEachElement(System.Action<ModelElement> action)
        {
            // The action sees processes, then model objects, then Elements, then FacilityNodes, in that
            // fixed order.
            foreach (ProcessElement current in this.Processes)
            {
                action(current);
            }
            foreach (IExportContext2 current2 in this.ModelObjects)
            {
                action(current2);
            }
            foreach (ModelElement current3 in this.Elements)
            {
                action(current3);
            }
            foreach (FacilityNode current4 in this.FacilityNodes)
            {
                action(current4);
            }
        }

        /// <summary>
        /// Calls the action once for each direct child, in Children order; grandchildren are not
        /// visited by this method itself. A null Children means the action never runs. Every
        /// notification in this file uses it to pass a change on to the children.
        /// </summary>
        internal void ForEachDependentModel(System.Action<ObjectDefinition> action)
        {
            if (this.Children != null)
            {
                foreach (ObjectDefinition current in this.Children)
                {
                    action(current);
                }
            }
        }

        /// <summary>
        /// Returns a ChildFacilityEnumerator whose Root is this definition; the traversal itself is
        /// defined by that enumerator type.
        /// </summary>
        [SpecialName]
        [IteratorStateMachine(typeof(ObjectDefinition.ChildFacilityEnumerator))]
        private IEnumerable<ObjectDefinition> EnumerateChildFacilities()
        {
            return new ObjectDefinition.ChildFacilityEnumerator(-2)
            {
                Root = this
            };
        }

        /// <summary>
        /// Asks the coordinator's ObjectErrors to validate the changed grid object, with both flags
        /// true. When TryDefer(null) returns true the call ends at once, and with no Coordinator it
        /// also does nothing. The insert and replace notifications call it for the new property.
        /// </summary>
        private void NotifyGridObjectChanged(IGridObject gridObject)
        {
            if (this.TryDefer(default(bool?)))
            {
                return;
            }
            if (this.Coordinator != null)
            {
                this.Coordinator.ObjectErrors().ValidateObject(gridObject, true, true);
            }
        }

        /// <summary>
        /// Adds a subscriber to PropertyInsertedHandler without a lock: it combines the last
        /// delegate seen with the handler and swaps it in with Interlocked.CompareExchange,
        /// retrying with the fresh value whenever another thread changed the field between the read
        /// and the swap. Adding the same handler twice makes it run twice per insert.
        /// </summary>
        [SpecialName]
        public void AddPropertyInsertedHandler(System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> handler)
        {
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action = this.PropertyInsertedHandler;
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2;
            do
            {
                action2 = action;
                System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> value = (System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>)System.Delegate.Combine(action2, handler);
                // CompareExchange returns what the field held before; when that equals action2 the
                // swap took effect and the loop ends, otherwise the loop retries from the returned
                // value.
                action = Interlocked.CompareExchange<System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>>(ref this.PropertyInsertedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Removes a subscriber with the same retry loop. Delegate.Remove drops the last occurrence
        /// of the handler, leaves the field's value unchanged when the handler is not subscribed,
        /// and yields null once the last handler is gone, which the raise sites treat as no
        /// subscribers.
        /// </summary>
        [SpecialName]
        public void RemovePropertyInsertedHandler(System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> handler)
        {
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action = this.PropertyInsertedHandler;
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2;
            do
            {
                action2 = action;
                System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> value = (System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>)System.Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>>(ref this.PropertyInsertedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// The base records the insert first. Then the name is registered (unless the property is a
        /// repeat group field), the new property is validated and RefreshAndUpdate runs, and only
        /// after that do PropertyInsertedHandler subscribers run, so they see a registered and
        /// refreshed definition. RefreshAndUpdate runs a second time after the children have been
        /// given the change.
        /// </summary>
        public override void NotifyPropertyInserted(ContextFlags context, PropertyDefinition property, int index, Dictionary<TableRow, IStringValueSource> mapping)
        {
            // CollectionAdder carries the index, property and mapping so that one of its methods
            // can be passed to ForEachDependentModel as an Action<ObjectDefinition> and applied to
            // each child.
            ObjectDefinition.CollectionAdder adder = new ObjectDefinition.CollectionAdder();
            adder.Index = index;
            adder.Element = property;
            adder.Mapping = mapping;
            base.NotifyPropertyInserted(context, adder.Element, adder.Index, adder.Mapping);
            // Repeat group fields never enter the name registry; the removal and replace handlers
            // apply the same test, so registering and removing names stay paired.
            if (!adder.Element.IsRepeatGroupField())
            {
                this.RegisterName(adder.Element.Name, adder.Element);
            }
            this.NotifyGridObjectChanged(adder.Element);
            this.RefreshAndUpdate();
            // Copying the delegate field into a local before the null check means a handler
            // removed on another thread between the check and the call cannot leave a null to be
            // invoked.
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2 = this.PropertyInsertedHandler;
            if (action2 != null)
            {
                action2(adder.Element, adder.Index, adder.Mapping);
            }
            // The change reaches child definitions only when context.ReachesDependentModels() holds. A non-null mapping
            // selects the mapped path, so children receive the row values instead of a plain
            // insert.
            if (context.ReachesDependentModels())
            {
                if (adder.Mapping != null)
                {
                    this.ForEachDependentModel(new System.Action<ObjectDefinition>(adder.ApplyWithMapping));
                }
                else
                {
                    this.ForEachDependentModel(new System.Action<ObjectDefinition>(adder.InsertElement));
                }
            }
            this.RefreshAndUpdate();
            // Changes are applied only on the definition that context.Owner names. NotifyChanged() is always the
            // last call on the context in these paths.
            if (context.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            context.NotifyChanged();
        }

        [SpecialName]
        public void AddPropertyRemovedHandler(System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> handler)
        {
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action = this.PropertyRemovedHandler;
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2;
            do
            {
                action2 = action;
                System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> value = (System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>)System.Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange<System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>>(ref this.PropertyRemovedHandler, value, action2);
            }
            while (action != action2);
        }

        [SpecialName]
        public void RemovePropertyRemovedHandler(System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> handler)
        {
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action = this.PropertyRemovedHandler;
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2;
            do
            {
                action2 = action;
                System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> value = (System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>)System.Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>>>(ref this.PropertyRemovedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Runs nearly in reverse of the insert: the name is removed and parent-change listeners
        /// and children are told before the base records the removal, and subscribers run after the
        /// base. The property's entries are then dropped from ObjectErrors and, when a project is
        /// open, each of its sessions revalidates its active element.
        /// </summary>
        public override void NotifyPropertyRemoved(ContextFlags context, PropertyDefinition property, int index, Dictionary<TableRow, IStringValueSource> mapping)
        {
            ObjectDefinition.ParentPropertyUpdater updater = new ObjectDefinition.ParentPropertyUpdater();
            updater.Property = property;
            updater.Index = index;
            updater.Mapping = mapping;
            if (!updater.Property.IsRepeatGroupField())
            {
                this.RemoveName(updater.Property.Name, updater.Property);
            }
            // Listeners receive updater.NotifyParentChange; the Leaf handler set, the true flag,
            // the two nulls and the Initial defaults are the same arguments every UpdateAll call
            // in this file passes.
            this.UpdateAll(new System.Action<IParentChangeListener>(updater.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            if (context.ReachesDependentModels())
            {
                this.ForEachDependentModel(new System.Action<ObjectDefinition>(updater.ApplyPropertyChange));
            }
            base.NotifyPropertyRemoved(context, updater.Property, updater.Index, updater.Mapping);
            System.Action<PropertyDefinition, int, Dictionary<TableRow, IStringValueSource>> action2 = this.PropertyRemovedHandler;
            if (action2 != null)
            {
                action2(updater.Property, updater.Index, updater.Mapping);
            }
            // This path needs a Coordinator: unlike NotifyGridObjectChanged it does not test
            // Coordinator for null before calling ObjectErrors().
            this.Coordinator.ObjectErrors().RemoveObjectErrors(updater.Property);
            if (this.Coordinator.Project != null)
            {
                // The ValidateActiveElement delegate is created on first use and kept in
                // DelegateCache.ValidateActiveElementAction, so later removals reuse the same
                // delegate instead of allocating another.
                this.Coordinator.Project.Sessions.ForEach(ObjectDefinition.DelegateCache.ValidateActiveElementAction ?? (ObjectDefinition.DelegateCache.ValidateActiveElementAction = new System.Action<ModelSession>(ObjectDefinition.DelegateCache.Instance.ValidateActiveElement)));
            }
            if (context.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            context.NotifyChanged();
        }

        /// <summary>
        /// Lock-free subscription to PropertyMovedHandler, using the same compare-exchange retry
        /// loop as AddPropertyInsertedHandler; subscribers receive the context and the two indices.
        /// </summary>
        [SpecialName]
        public void AddPropertyMovedHandler(System.Action<ContextFlags, int, int> handler)
        {
            System.Action<ContextFlags, int, int> action = this.PropertyMovedHandler;
            System.Action<ContextFlags, int, int> action2;
            do
            {
                action2 = action;
                System.Action<ContextFlags, int, int> value = (System.Action<ContextFlags, int, int>)System.Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange<System.Action<ContextFlags, int, int>>(ref this.PropertyMovedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Lock-free removal from PropertyMovedHandler, with the same retry loop and
        /// Delegate.Remove rules as RemovePropertyInsertedHandler.
        /// </summary>
        [SpecialName]
        public void RemovePropertyMovedHandler(System.Action<ContextFlags, int, int> handler)
        {
            System.Action<ContextFlags, int, int> action = this.PropertyMovedHandler;
            System.Action<ContextFlags, int, int> action2;
            do
            {
                action2 = action;
                System.Action<ContextFlags, int, int> value = (System.Action<ContextFlags, int, int>)System.Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<System.Action<ContextFlags, int, int>>(ref this.PropertyMovedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// The base records the move first, then subscribers run, then the children are told when
        /// the context reaches dependent models. PropertyMoveContext keeps fromIndex in Start and
        /// toIndex in Count, and those two values are what the base, the handlers and the children
        /// receive. Example: moving the property at 2 to 5 gives Start 2 and Count 5.
        /// </summary>
        public override void NotifyPropertyMoved(ContextFlags context, int fromIndex, int toIndex)
        {
            ObjectDefinition.PropertyMoveContext moveContext = new ObjectDefinition.PropertyMoveContext();
            moveContext.Start = fromIndex;
            moveContext.Count = toIndex;
            base.NotifyPropertyMoved(context, moveContext.Start, moveContext.Count);
            System.Action<ContextFlags, int, int> action2 = this.PropertyMovedHandler;
            if (action2 != null)
            {
                action2(context, moveContext.Start, moveContext.Count);
            }
            if (context.ReachesDependentModels())
            {
                this.ForEachDependentModel(new System.Action<ObjectDefinition>(moveContext.Apply));
            }
            if (context.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            context.NotifyChanged();
        }

        /// <summary>
        /// Listeners, validation of the new property and RefreshAndUpdate all come before the
        /// children, so the children are updated only after this definition has been refreshed. The
        /// change kind travels to the children in replacer.Link.
        /// </summary>
        public override void NotifyPropertyReplaced(ContextFlags context, int index, PropertyDefinition oldProperty, PropertyDefinition newProperty, PropertyDefinition.PropertyChangeKind changeKind)
        {
            ObjectDefinition.ParentPropertyReplacer replacer = new ObjectDefinition.ParentPropertyReplacer();
            replacer.OldProperty = oldProperty;
            replacer.Index = index;
            replacer.NewProperty = newProperty;
            replacer.Link = changeKind;
            // Only the old property is tested for being a repeat group field, and that result also
            // decides whether the new property's name is registered.
            if (!replacer.OldProperty.IsRepeatGroupField())
            {
                this.RemoveName(replacer.OldProperty.Name, replacer.OldProperty);
                this.RegisterName(replacer.NewProperty.Name, replacer.NewProperty);
            }
            this.UpdateAll(new System.Action<IParentChangeListener>(replacer.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            this.NotifyGridObjectChanged(replacer.NewProperty);
            this.RefreshAndUpdate();
            if (context.ReachesDependentModels())
            {
                this.ForEachDependentModel(new System.Action<ObjectDefinition>(replacer.ApplyReplace));
            }
            if (context.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            context.NotifyChanged();
            // Base is notified last, after NotifyChanged(). In the insert and move handlers base runs first.
            base.NotifyPropertyReplaced(context, replacer.Index, replacer.OldProperty, replacer.NewProperty, replacer.Link);
        }

        /// <summary>
        /// Besides telling the children, this carries a default change onto the active element: a
        /// value still equivalent to the old default string is moved to the new default, and any
        /// other value is left as it is. Example: a default changed from 5 to 10 turns an active
        /// value of 5 into 10 but leaves 7 alone.
        /// </summary>
        public override void NotifyPropertyDefaultChanged(ContextFlags context, PropertyDefinition property, string oldDefault, string newDefault)
        {
            ObjectDefinition.ElementRegistrar registrar = new ObjectDefinition.ElementRegistrar();
            registrar.Property = property;
            // The ContextFlags is stored under the name ObjectType; every later use of
            // registrar.ObjectType in this method is that context.
            registrar.ObjectType = context;
            // OldDefault carries the old default and NewDefault carries the new one; the rest of this
            // method depends on that pairing.
            registrar.OldDefault = oldDefault;
            registrar.NewDefault = newDefault;
            base.NotifyPropertyDefaultChanged(registrar.ObjectType, registrar.Property, registrar.OldDefault, registrar.NewDefault);
            // Three guards apply: an active element must exist, the change must be on this
            // definition's root property group rather than some other group, and PendingEvents
            // must not be active. When any of them fails, only the base and the children learn of
            // the change.
            if (this.ActiveElement != null && registrar.ObjectType == this.GetRootPropertyGroup() && !this.PendingEvents.IsActive)
            {
                // The instance is looked up by the property's PropertyIndex, so the active
                // element's property group has to follow the definition's property order.
                PropertyInstance instance = this.ActiveElement.propertyGroup[registrar.Property.PropertyIndex];
                if (instance.HasEquivalentStringValueToDefaultString(registrar.OldDefault))
                {
                    instance.RawValue = instance.NormalizeValue(registrar.NewDefault);
                }
            }
            if (registrar.ObjectType.ReachesDependentModels())
            {
                this.ForEachDependentModel(new System.Action<ObjectDefinition>(registrar.Apply));
            }
            if (registrar.ObjectType.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            registrar.ObjectType.NotifyChanged();
        }

        /// <summary>
        /// Moves stored unit sub-types from the old value to the new one. When the change is on the
        /// root property group and an active element exists, the active element and then every
        /// instance of every experiment from the coordinator are updated, each only where its
        /// integer value equals the old sub-type. Example: with old 1 and new 3, a value of 1
        /// becomes 3 and a value of 2 stays 2.
        /// </summary>
        public override void NotifyNumericPropertyDefaultUnitSubTypeChanged(NumericProperty property, ContextFlags context, int oldSubType, int newSubType)
        {
            // In ObjectTypeResolver, TransferPoint holds the property, Index the old sub-type and
            // Count the new one; the rest of the method reads them under those names.
            ObjectDefinition.ObjectTypeResolver resolver = new ObjectDefinition.ObjectTypeResolver();
            resolver.Source = context;
            resolver.Owner = this;
            resolver.TransferPoint = property;
            resolver.Index = oldSubType;
            resolver.Count = newSubType;
            base.NotifyNumericPropertyDefaultUnitSubTypeChanged(resolver.TransferPoint, resolver.Source, resolver.Index, resolver.Count);
            // Unlike the default-change handler, there is no PendingEvents test here.
            if (this.ActiveElement != null && resolver.Source == this.GetRootPropertyGroup())
            {
                // Properties at that index that are not a UnitizedNumericProperty come back as
                // null and are skipped, both here and for the experiment instances.
                UnitizedNumericProperty numericProperty = this.ActiveElement.propertyGroup[resolver.TransferPoint.PropertyIndex] as UnitizedNumericProperty;
                if (numericProperty != null && numericProperty.GetIntegerValue() == resolver.Index)
                {
                    numericProperty.SetIntegerValue(resolver.Count);
                }
                if (this.Coordinator != null)
                {
                    // Experiment instances are updated only inside this block, so with no active
                    // element, or for a change on a group other than the root, they keep their old
                    // sub-type.
                    foreach (Experiment2 current in this.Coordinator.GetExperiments())
                    {
                        foreach (ObjectInstance current2 in current.GetInstances())
                        {
                            UnitizedNumericProperty instanceProperty = current2.propertyGroup[resolver.TransferPoint.PropertyIndex] as UnitizedNumericProperty;
                            if (instanceProperty != null && instanceProperty.GetIntegerValue() == resolver.Index)
                            {
                                instanceProperty.SetIntegerValue(resolver.Count);
                            }
                        }
                    }
                }
            }
            if (resolver.Source.ReachesDependentModels())
            {
                this.ForEachDependentModel(new System.Action<ObjectDefinition>(resolver.Apply));
            }
            if (resolver.Source.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            resolver.Source.NotifyChanged();
        }

        /// <summary>
        /// The order is: base, then ObjectTypeChangedHandler subscribers, then parent-change
        /// listeners, then the children, and only after that RefreshAndUpdate, ApplyChanges when
        /// this definition owns the context, and NotifyChanged.
        /// </summary>
        public override void NotifyObjectInstanceObjectTypeChanged(ObjectReferenceProperty property, ContextFlags context)
        {
            ObjectDefinition.ObjectTypeChangeContext changeContext = new ObjectDefinition.ObjectTypeChangeContext();
            changeContext.Type = property;
            changeContext.ObjectType = context;
            base.NotifyObjectInstanceObjectTypeChanged(changeContext.Type, changeContext.ObjectType);
            System.Action<ObjectReferenceProperty> typeChangedAction = this.ObjectTypeChangedHandler;
            if (typeChangedAction != null)
            {
                typeChangedAction(changeContext.Type);
            }
            this.UpdateAll(new System.Action<IParentChangeListener>(changeContext.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            // Unlike the property handlers, this passes the change to the children whether or not
            // context.ReachesDependentModels() holds.
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(changeContext.NotifyObjectTypeChanged));
            this.RefreshAndUpdate();
            if (changeContext.ObjectType.Owner == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
            changeContext.ObjectType.NotifyChanged();
        }

        /// <summary>
        /// Lock-free subscription to ObjectTypeChangedHandler with the compare-exchange retry loop.
        /// Subscribers are raised both for object type changes and for auto-create parameter
        /// changes.
        /// </summary>
        [SpecialName]
        public void AddObjectTypeChangedHandler(System.Action<ObjectReferenceProperty> handler)
        {
            System.Action<ObjectReferenceProperty> action = this.ObjectTypeChangedHandler;
            System.Action<ObjectReferenceProperty> action2;
            do
            {
                action2 = action;
                System.Action<ObjectReferenceProperty> value = (System.Action<ObjectReferenceProperty>)System.Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange<System.Action<ObjectReferenceProperty>>(ref this.ObjectTypeChangedHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Lock-free removal from ObjectTypeChangedHandler, with the same retry loop and
        /// Delegate.Remove rules as the other removal methods.
        /// </summary>
        [SpecialName]
        public void RemoveObjectTypeChangedHandler(System.Action<ObjectReferenceProperty> handler)
        {
            System.Action<ObjectReferenceProperty> action = this.ObjectTypeChangedHandler;
            System.Action<ObjectReferenceProperty> action2;
            do
            {
                action2 = action;
                System.Action<ObjectReferenceProperty> value = (System.Action<ObjectReferenceProperty>)System.Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<System.Action<ObjectReferenceProperty>>(ref this.ObjectTypeChangedHandler, value, action2);
            }
            while (action != action2);
        }

        public override void NotifyObjectInstanceAutoCreateParametersChanged(ObjectReferenceProperty property, ContextFlags context)
        {
            base.NotifyObjectInstanceAutoCreateParametersChanged(property, context);
            // This raises the same handler as an object type change, without passing anything to
            // the children and without calling NotifyChanged() on the context.
            System.Action<ObjectReferenceProperty> action = this.ObjectTypeChangedHandler;
            if (action != null)
            {
                action(property);
            }
        }

        /// <summary>
        /// State notifications take a StateCollection instead of ContextFlags: the change always
        /// reaches the children, with no ReachesDependentModels test, and no NotifyChanged call
        /// follows. The state's name is registered after the base records it, and RefreshAndUpdate
        /// runs after the children have been told.
        /// </summary>
        public override void NotifyStateAdded(StateCollection states, StateVariableDefinition state, int index)
        {
            ObjectDefinition.StateAddContext addContext = new ObjectDefinition.StateAddContext();
            addContext.Index = index;
            addContext.State = state;
            base.NotifyStateAdded(states, addContext.State, addContext.Index);
            this.RegisterName(addContext.State.Name, addContext.State);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(addContext.Apply));
            this.RefreshAndUpdate();
            // A null collection is allowed: the test short-circuits and ApplyChanges is skipped;
            // otherwise it runs only when the collection's Model is this definition.
            if (states != null && states.Model == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
        }

        /// <summary>
        /// Runs in reverse of the add: the name is removed and listeners and children are told
        /// before the base records the removal, and the state's errors are then cleared from
        /// ObjectErrors. That call needs a Coordinator, since it is not tested for null here.
        /// </summary>
        public override void NotifyStateRemoved(StateCollection states, StateVariableDefinition state)
        {
            ObjectDefinition.StateChanger changer = new ObjectDefinition.StateChanger();
            changer.State = state;
            this.RemoveName(changer.State.Name, changer.State);
            this.UpdateAll(new System.Action<IParentChangeListener>(changer.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(changer.RemoveState));
            base.NotifyStateRemoved(states, changer.State);
            this.Coordinator.ObjectErrors().RemoveObjectErrors(changer.State);
            if (states != null && states.Model == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
        }

        /// <summary>
        /// Only forwards the move, children first and then the base; there is no name change, no
        /// refresh and no ApplyChanges call.
        /// </summary>
        public override void NotifyStateMoved(StateCollection states, StateVariableDefinition state, int fromIndex, int toIndex)
        {
            ObjectDefinition.StateMoveContext moveContext = new ObjectDefinition.StateMoveContext();
            moveContext.From = fromIndex;
            moveContext.To = toIndex;
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(moveContext.Apply));
            base.NotifyStateMoved(states, state, moveContext.From, moveContext.To);
        }

        /// <summary>
        /// Swaps the registered name without the repeat-group test that property replacement uses,
        /// then informs listeners, refreshes, updates the children and tells the base last. No
        /// ApplyChanges call happens here.
        /// </summary>
        public override void NotifyStateReplaced(StateCollection states, int index, StateVariableDefinition oldState, StateVariableDefinition newState)
        {
            ObjectDefinition.StateReplaceContext replaceContext = new ObjectDefinition.StateReplaceContext();
            replaceContext.OldState = oldState;
            replaceContext.Index = index;
            replaceContext.NewState = newState;
            this.RemoveName(replaceContext.OldState.Name, replaceContext.OldState);
            this.RegisterName(replaceContext.NewState.Name, replaceContext.NewState);
            this.UpdateAll(new System.Action<IParentChangeListener>(replaceContext.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            this.RefreshAndUpdate();
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(replaceContext.ApplyReplace));
            base.NotifyStateReplaced(states, replaceContext.Index, replaceContext.OldState, replaceContext.NewState);
        }

        /// <summary>
        /// Same sequence as NotifyStateAdded, with ApplyChanges guarded by events.Definition being
        /// this definition instead of a Model test; a null collection skips it.
        /// </summary>
        public override void NotifyEventAdded(EventCollection events, EventDefinition eventDefinition, int index)
        {
            ObjectDefinition.EventAddContext addContext = new ObjectDefinition.EventAddContext();
            addContext.Index = index;
            addContext.Event = eventDefinition;
            base.NotifyEventAdded(events, addContext.Event, addContext.Index);
            this.RegisterName(addContext.Event.Name, addContext.Event);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(addContext.Apply));
            this.RefreshAndUpdate();
            if (events != null && events.Definition == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
        }

        /// <summary>
        /// Same sequence as NotifyStateRemoved: name removal, listeners and children before the
        /// base. No errors are cleared from ObjectErrors in this case.
        /// </summary>
        public override void NotifyEventRemoved(EventCollection events, EventDefinition eventDefinition)
        {
            ObjectDefinition.EventRemoveContext removeContext = new ObjectDefinition.EventRemoveContext();
            removeContext.Event = eventDefinition;
            this.RemoveName(removeContext.Event.Name, removeContext.Event);
            this.UpdateAll(new System.Action<IParentChangeListener>(removeContext.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(removeContext.Apply));
            base.NotifyEventRemoved(events, removeContext.Event);
            if (events != null && events.Definition == this)
            {
                this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            }
        }

        /// <summary>
        /// Like NotifyStateMoved: the children are told before the base, and nothing is registered,
        /// refreshed or applied.
        /// </summary>
        public override void NotifyEventMoved(EventCollection events, EventDefinition eventDefinition, int fromIndex, int toIndex)
        {
            ObjectDefinition.EventMoveContext moveContext = new ObjectDefinition.EventMoveContext();
            moveContext.From = fromIndex;
            moveContext.To = toIndex;
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(moveContext.Apply));
            base.NotifyEventMoved(events, eventDefinition, moveContext.From, moveContext.To);
        }

        /// <summary>
        /// Like NotifyStateReplaced: the names swap unconditionally, then listeners, refresh,
        /// children, and the base last, with no ApplyChanges call.
        /// </summary>
        public override void NotifyEventReplaced(EventCollection events, int index, EventDefinition oldEvent, EventDefinition newEvent)
        {
            ObjectDefinition.EventReplaceContext replaceContext = new ObjectDefinition.EventReplaceContext();
            replaceContext.OldEvent = oldEvent;
            replaceContext.Index = index;
            replaceContext.NewEvent = newEvent;
            this.RemoveName(replaceContext.OldEvent.Name, replaceContext.OldEvent);
            this.RegisterName(replaceContext.NewEvent.Name, replaceContext.NewEvent);
            this.UpdateAll(new System.Action<IParentChangeListener>(replaceContext.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, null, null, ObjectDefinition.ChangeHandlerDefaults.Initial);
            this.RefreshAndUpdate();
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(replaceContext.ApplyReplace));
            base.NotifyEventReplaced(events, replaceContext.Index, replaceContext.OldEvent, replaceContext.NewEvent);
        }

        /// <summary>
        /// Registers the process under its InstanceName rather than a Name, passes it to the
        /// children, then refreshes and applies all changes unconditionally, since processes have
        /// no context owner test. Processes itself is not changed by this method.
        /// </summary>
        private void OnProcessInserted(ProcessElement process, int index)
        {
            ObjectDefinition.ElementAttacher attacher = new ObjectDefinition.ElementAttacher();
            attacher.Element = process;
            attacher.Index = index;
            this.RegisterName(attacher.Element.InstanceName, attacher.Element);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(attacher.Apply));
            this.RefreshAndUpdate();
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Unregisters the process by InstanceName and passes the removal, together with its flag,
        /// to the children before applying all changes; unlike the insert there is no
        /// RefreshAndUpdate.
        /// </summary>
        private void OnProcessRemoved(ProcessElement process, bool flag)
        {
            ObjectDefinition.ElementDetacher detacher = new ObjectDefinition.ElementDetacher();
            detacher.Element = process;
            detacher.Flag = flag;
            this.RemoveName(detacher.Element.InstanceName, detacher.Element);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(detacher.Apply));
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Moves a process by remove-then-insert, so toIndex is a position in the list after the
        /// removal. Example: [P0, P1, P2, P3] moving 0 to 2 gives [P1, P2, P0, P3]. The children
        /// then repeat the move; no ApplyChanges call follows.
        /// </summary>
        private void MoveProcessElement(int fromIndex, int toIndex)
        {
            ObjectDefinition.IndexMover mover = new ObjectDefinition.IndexMover();
            mover.From = fromIndex;
            mover.To = toIndex;
            ProcessElement item = this.Processes[mover.From];
            this.Processes.RemoveAt(mover.From);
            this.Processes.Insert(mover.To, item);
            // Every RunSpaceIndex is rewritten, not only those between the two positions, so
            // afterwards each process's RunSpaceIndex equals its index in Processes.
            for (int i = 0; i < this.Processes.Count; i++)
            {
                this.Processes[i].RunSpaceIndex = i;
            }
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(mover.Apply));
        }

        /// <summary>
        /// Inserts into the root property group's categories before notifying, so the children are
        /// told after this definition's list has changed; the remove and replace helpers follow the
        /// same order.
        /// </summary>
        private void InsertPropertyGroup(PropertyGroup group, int index)
        {
            this.GetRootPropertyGroup().GetCategories().Insert(index, group);
            this.NotifyPropertyGroupInserted(group, index);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, and the notification runs even when the
        /// group was not in the list.
        /// </summary>
        private void RemovePropertyGroup(PropertyGroup group)
        {
            this.GetRootPropertyGroup().GetCategories().Remove(group);
            this.NotifyPropertyGroupRemoved(group);
        }

        /// <summary>
        /// Overwrites the category at index in place; the List indexer throws when index is outside
        /// the current range.
        /// </summary>
        private void ReplacePropertyGroup(int index, PropertyGroup group)
        {
            this.GetRootPropertyGroup().GetCategories()[index] = group;
            this.NotifyPropertyGroupReplaced(index, group);
        }

        /// <summary>
        /// Passes the group and index to each child through ElementInsertContext.Apply and then
        /// applies all changes; group notifications neither test a context owner nor call a base
        /// method.
        /// </summary>
        public void NotifyPropertyGroupInserted(PropertyGroup group, int index)
        {
            ObjectDefinition.ElementInsertContext insertContext = new ObjectDefinition.ElementInsertContext();
            insertContext.Part = group;
            insertContext.Index = index;
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(insertContext.Apply));
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Same pattern as NotifyPropertyGroupInserted for a removal, which identifies the group
        /// alone, without an index.
        /// </summary>
        public void NotifyPropertyGroupRemoved(PropertyGroup group)
        {
            ObjectDefinition.ElementRemoveContext removeContext = new ObjectDefinition.ElementRemoveContext();
            removeContext.Part = group;
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(removeContext.Apply));
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Same pattern as NotifyPropertyGroupInserted for a replacement at index, carried to the
        /// children by ElementReplaceContext.
        /// </summary>
        private void NotifyPropertyGroupReplaced(int index, PropertyGroup group)
        {
            ObjectDefinition.ElementReplaceContext replaceContext = new ObjectDefinition.ElementReplaceContext();
            replaceContext.Index = index;
            replaceContext.Part = group;
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(replaceContext.Apply));
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Remove-then-insert move; as in MoveProcessElement, toIndex counts positions after the
        /// removal.
        /// </summary>
        private void MoveListItem(List<PropertyGroup> groups, int fromIndex, int toIndex)
        {
            PropertyGroup group = groups[fromIndex];
            groups.RemoveAt(fromIndex);
            groups.Insert(toIndex, group);
        }

        /// <summary>
        /// Reorders this definition's categories and then repeats the move on each child; unlike
        /// the other group changes, no ApplyChanges follows.
        /// </summary>
        private void MovePropertyGroup(int fromIndex, int toIndex)
        {
            ObjectDefinition.ElementMoveContext moveContext = new ObjectDefinition.ElementMoveContext();
            moveContext.From = fromIndex;
            moveContext.To = toIndex;
            this.MoveListItem(this.GetRootPropertyGroup().GetCategories(), moveContext.From, moveContext.To);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(moveContext.Apply));
        }

        /// <summary>
        /// Lock-free subscription to SessionCleanupHandler. Subscribers run each time BeginSession
        /// starts a session and can append their own disposables to the list it passes them.
        /// </summary>
        [SpecialName]
        public void AddSessionCleanupHandler(System.Action<List<System.IDisposable>> handler)
        {
            System.Action<List<System.IDisposable>> action = this.SessionCleanupHandler;
            System.Action<List<System.IDisposable>> action2;
            do
            {
                action2 = action;
                System.Action<List<System.IDisposable>> value = (System.Action<List<System.IDisposable>>)System.Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange<System.Action<List<System.IDisposable>>>(ref this.SessionCleanupHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Lock-free removal from SessionCleanupHandler, with the same retry loop and
        /// Delegate.Remove rules as the other removal methods.
        /// </summary>
        [SpecialName]
        public void RemoveSessionCleanupHandler(System.Action<List<System.IDisposable>> handler)
        {
            System.Action<List<System.IDisposable>> action = this.SessionCleanupHandler;
            System.Action<List<System.IDisposable>> action2;
            do
            {
                action2 = action;
                System.Action<List<System.IDisposable>> value = (System.Action<List<System.IDisposable>>)System.Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange<System.Action<List<System.IDisposable>>>(ref this.SessionCleanupHandler, value, action2);
            }
            while (action != action2);
        }

        /// <summary>
        /// Starts a session by suspending updates and then letting each SessionCleanupHandler
        /// subscriber append to the same list. Everything is returned as one DisposableGroup, which
        /// the caller disposes to end the session; the update suspension is always its first entry.
        /// </summary>
        public IDisposable BeginSession()
        {
            List<System.IDisposable> list = new List<System.IDisposable>
            {
                this.SuspendUpdates()
            };
            System.Action<List<System.IDisposable>> action = this.SessionCleanupHandler;
            if (action != null)
            {
                action(list);
            }
            return new DisposableGroup(list.ToArray());
        }

        /// <summary>
        /// Applies changes internally with ChangeFlags.None and false, then clears facility state
        /// on each direct child, through a delegate created on first use and kept in
        /// DelegateCache.ClearFacilityStateAction.
        /// </summary>
        private void RegisterDefaults()
        {
            this.ApplyChangesInternal(ObjectDefinition.ChangeFlags.None, false);
            this.ForEachDependentModel(ObjectDefinition.DelegateCache.ClearFacilityStateAction ?? (ObjectDefinition.DelegateCache.ClearFacilityStateAction = new System.Action<ObjectDefinition>(ObjectDefinition.DelegateCache.Instance.ClearFacilityState)));
        }
    }
}
