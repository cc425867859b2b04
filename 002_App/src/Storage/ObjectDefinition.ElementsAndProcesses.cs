/*
 * Keeps one model definition's member collections in step with another's, records and re-applies
 * property defaults, manages sub-models and change handlers, and adds, replaces and restores
 * elements and processes. Each Sync method builds a list adapter and passes SequenceAligner.Align
 * a count, a get-at and a compare delegate from DelegateCache, plus the adapter's edit callbacks.
 * CaptureDefaults builds a DefaultsSnapshot. RestoreDefaults applies one and returns a new
 * snapshot that undoes it when passed back in. New elements and processes go through a shared path
 * that raises elementAdded, registers the name and updates every dependent model. Processes sit in
 * slots keyed by RunSpaceIndex, and an override owned by this model can stand in for the parent's
 * process.
 */
namespace Storage
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using AddInLoading;
    using App.Collections;
    using Bindings;
    using Calendars;
    using ComponentExtensions;
    using Constraints;
    using Definitions;
    using Descriptors;
    using Experimentation;
    using LogExpressions;
    using ModelElements;
    using Nodes;
    using Properties2;
    using PropertyGrid;
    using Recording;
    using Schedules;
    using Scheduling;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using GalteZa.Extensions;
    using Steps;
    using Support;
    using Tables;
    using Textures;
    using Visuals;
    using Xml;
    using ElementDefinition = Hosting.ElementDefinition;

    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, IFacility, IIntelligentObjects, IExperiments, IRunSetup, IGenericQuery
    {
        #region Collection synchronisation

        /// <summary>
        /// Target's list is read through CountElements and GetElementAt. Inserts, moves, removals
        /// and replacements go through the adapter, which carries owner and target for its
        /// callbacks. Owner and target may be different definitions.
        /// </summary>
        private static void SyncElementLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new ElementListAdapter();
            adapter.Owner = owner;
            adapter.Items = target;
            // Aligns target's Elements with source's, matching items through CompareElementsByName. The
            // adapter carries owner and target for the callbacks.
            SequenceAligner.Align<ModelElement, BindingList<ModelElement>>(adapter.Items.Elements, source.Elements,
                DelegateCache.Instance.CountElements, DelegateCache.Instance.GetElementAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareElementsByName, adapter.RemoveItem, adapter.ReplaceItem, adapter.OnListReset);
        }

        /// <summary>
        /// Uses the same alignment pattern for the facility nodes returned by objectsList(), with
        /// items matched through CompareNodesByName.
        /// </summary>
        private static void SyncInstanceLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new EntityListAdapter();
            adapter.Owner = owner;
            adapter.Items = target;
            SequenceAligner.Align<FacilityNode, IList<FacilityNode>>(adapter.Items.objectsList(), source.objectsList(),
                DelegateCache.Instance.CountNodes, DelegateCache.Instance.GetNodeAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareNodesByName, adapter.RemoveItem, adapter.ReplaceItem, adapter.OnListReset);
        }

        /// <summary>
        /// Aligns the lists from elementsList() with the same pattern. Items are matched through
        /// CompareModelObjectsByNameAndEnds rather than a plain name comparison.
        /// </summary>
        private static void SyncChildLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new TableRowListAdapter();
            adapter.Owner = owner;
            adapter.Items = target;
            SequenceAligner.Align<IExportContext2, IList<IExportContext2>>(adapter.Items.elementsList(), source.elementsList(),
                DelegateCache.Instance.CountModelObjects, DelegateCache.Instance.GetModelObjectAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareModelObjectsByNameAndEnds, adapter.RemoveItem, adapter.ReplaceItem, adapter.OnListReset);
        }

        /// <summary>
        /// Aligns the transfer point lists, with items matched by CompareTransferPointsById rather
        /// than by name.
        /// </summary>
        private static void SyncCollectionLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new ObjectDefinitionListAdapter();
            adapter.Owner = owner;
            adapter.Items = target;
            SequenceAligner.Align<ExternalNodeElement, IList<ExternalNodeElement>>(adapter.Items.transferPointsList(), source.transferPointsList(),
                DelegateCache.Instance.CountTransferPoints, DelegateCache.Instance.GetTransferPointAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareTransferPointsById, adapter.RemoveItem, adapter.ReplaceItem, adapter.OnListReset);
        }

        /// <summary>
        /// Aligns the Processes lists, with items matched through CompareProcessesAndSyncName.
        /// </summary>
        private static void SyncProcessLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new ElementDefinitionListAdapter();
            adapter.Owner = owner;
            adapter.Items = target;
            SequenceAligner.Align<ProcessElement, List<ProcessElement>>(adapter.Items.Processes, source.Processes,
                DelegateCache.Instance.CountProcesses, DelegateCache.Instance.GetProcessAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareProcessesAndSyncName, adapter.RemoveItem, adapter.ReplaceItem, adapter.OnListReset);
        }

        /// <summary>
        /// The adapter gets no Items here: the target's collection goes straight to Align. The
        /// final callback is DelegateCache's OnLookupTablesAligned, not the adapter's OnListReset.
        /// </summary>
        private static void SyncOutputLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new LookupTableListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<LookupTable, FunctionTableCollection>(target.getObjectCollection(), source.getObjectCollection(),
                DelegateCache.Instance.CountLookupTables, DelegateCache.Instance.GetLookupTableAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareLookupTablesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnLookupTablesAligned);
        }

        /// <summary>
        /// Aligns the tables from GetScheduleHelper(). After alignment the final callback is
        /// DelegateCache's RenumberTables, not an adapter method.
        /// </summary>
        private static void SyncInputLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new BoundTableListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<BoundTable, TableCollection>(target.GetScheduleHelper(), source.GetScheduleHelper(),
                DelegateCache.Instance.CountTables, DelegateCache.Instance.GetTableAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareTablesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.RenumberTables);
        }

        /// <summary>
        /// Aligns the changeover matrices from getRunSetup(), with items matched by name. The final
        /// callback comes from DelegateCache.
        /// </summary>
        private static void SyncPropertyLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new ChangeoverMatrixListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<ChangeoverMatrix, ChangeoverMatrixCollection>(target.getRunSetup(), source.getRunSetup(),
                DelegateCache.Instance.CountChangeoverMatrices, DelegateCache.Instance.GetChangeoverMatrixAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareChangeoverMatricesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnChangeoverMatricesAligned);
        }

        /// <summary>
        /// Aligns the day pattern lists that both definitions reach through
        /// getExperimentSetup().GetDays(), with items matched by name.
        /// </summary>
        private static void SyncTaskLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new DayPatternListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<DayPattern2, DayPatternList>(target.getExperimentSetup().GetDays(), source.getExperimentSetup().GetDays(),
                DelegateCache.Instance.CountDayPatterns, DelegateCache.Instance.GetDayPatternAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareDayPatternsByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnDayPatternsAligned);
        }

        /// <summary>
        /// Aligns the work schedules from getExperimentSetup().GetSchedules() in the same way as
        /// the day patterns.
        /// </summary>
        private static void SyncResourceLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new WorkScheduleListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<WorkSchedule, ScheduleCollection>(target.getExperimentSetup().GetSchedules(), source.getExperimentSetup().GetSchedules(),
                DelegateCache.Instance.CountWorkSchedules, DelegateCache.Instance.GetWorkScheduleAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareWorkSchedulesByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnWorkSchedulesAligned);
        }

        /// <summary>
        /// Aligns the schedule exception lists from getExperimentSetup().GetExceptions(), with
        /// items matched by name.
        /// </summary>
        private static void SyncStateLists(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            var adapter = new ScheduleExceptionListAdapter();
            adapter.Owner = owner;
            SequenceAligner.Align<TableSchedule, TableScheduleList>(target.getExperimentSetup().GetExceptions(), source.getExperimentSetup().GetExceptions(),
                DelegateCache.Instance.CountScheduleExceptions, DelegateCache.Instance.GetScheduleExceptionAt,
                adapter.InsertItem, adapter.MoveItem, DelegateCache.Instance.CompareScheduleExceptionsByName, adapter.RemoveItem, adapter.ReplaceItem, DelegateCache.Instance.OnScheduleExceptionsAligned);
        }

        /// <summary>
        /// First collects the script items of owner and of each enclosing facility below the root.
        /// Then each script step in owner's processes is pointed at the collected item whose name
        /// matches its definition. A step with no match is swapped for a default step of the same
        /// instance name.
        /// </summary>
        private static void SyncReferences(ObjectDefinition owner, ObjectDefinition source, ObjectDefinition target)
        {
            // The set stores an item reachable from several facility levels only once.
            var facilityToNestedArrays = new HashSet<global::Visuals.ScriptItem>();

            ObjectDefinition currentNode;
            // The walk stops at a null parent or at the root, and the root's own script steps are
            // never collected. If owner is itself the root, the set stays empty and every script
            // step is replaced.
            for (currentNode = owner; currentNode != null && !currentNode.IsRoot(); currentNode = currentNode.ParentFacility)
            {
                // Pre compute list of entries for containing facilities.
                foreach (global::Visuals.ScriptItem nestedArray in currentNode.GetScriptSteps())
                {
                    facilityToNestedArrays.Add(nestedArray);
                }
            }

            // Nested model arrays are responsible for updating their array contents.
            List<ModelStep> nonArrayControllers = new List<ModelStep>();
            foreach (ProcessElement elementNode in owner.Processes)
            {
                // A single list is reused for each process, so it is emptied before that process's
                // steps are scanned.
                nonArrayControllers.Clear();
                foreach (ModelStep namedAggregated in elementNode.GetSteps())
                {
                    var modelArray = namedAggregated as global::Visuals.ScriptStep;

                    if (modelArray != null)
                    {
                        // A script step is matched by name against the collected arrays. On a match,
                        // the array is handed to the step.
                        var matcher = new SameNameElementMatcher();
                        // The step's definition, cast to ScriptItem, is the value compared by name
                        // against the collected items.
                        matcher.Target = (global::Visuals.ScriptItem)namedAggregated.definition;
                        var parent = facilityToNestedArrays.FirstOrDefault(matcher.Matches);
                        if (parent != null)
                        {
                            modelArray.SetScriptItem(parent);
                        }
                        else
                        {
                            // Unmatched script steps are only collected here. They are replaced after
                            // the scan, so the step list is not changed while GetSteps is being
                            // enumerated.
                            nonArrayControllers.Add(namedAggregated);
                        }
                    }
                }

                foreach (var controller in nonArrayControllers)
                {
                    // A default step definition is loaded from owner's Context for each replaced
                    // step.
                    var stepDefinition = SingletonStepDefinition<DefaultStepDefinition>.LoadStepList(owner.Context);
                    // The new step takes the old step's InstanceName, so names used elsewhere in
                    // the process still resolve.
                    var element = elementNode.AddElement((StepDefinition)stepDefinition, controller.InstanceName);
                    // The sequence is connected while the old step is still in the process.
                    // RemoveStep only runs after the new step has been linked.
                    elementNode.ConnectStepSequence(element, controller);
                    elementNode.RemoveStep(controller, false);
                }
            }
        }

        #endregion

        #region Model change notification

        /// <summary>
        /// Hands this model and the sub-model to ChangeBaseClass. Nothing else happens here.
        /// </summary>
        public void AttachSubModel(ObjectDefinition model)
        {
            ChangeBaseClass(this, model);
        }

        /// <summary>
        /// Adds without a lock: the current delegate is combined with the handler, then
        /// CompareExchange stores the result only if the field still holds the value that was read.
        /// If another thread changed the field in between, the loop retries with the newer value.
        /// Adding the same handler twice makes it run twice.
        /// </summary>
        public void AddArrived(EventHandler<ModelChangedArgs> handler)
        {
            EventHandler<ModelChangedArgs> current = changeHandler;
            EventHandler<ModelChangedArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<ModelChangedArgs>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref changeHandler, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Uses the same compare-and-retry loop as AddArrived. Delegate.Remove drops the last
        /// matching occurrence. Removing a handler that was never added leaves the list unchanged,
        /// and the loop finishes after one pass.
        /// </summary>
        public void RemoveArrived(EventHandler<ModelChangedArgs> handler)
        {
            EventHandler<ModelChangedArgs> current = changeHandler;
            EventHandler<ModelChangedArgs> previous;
            do
            {
                previous = current;
                var remaining = (EventHandler<ModelChangedArgs>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref changeHandler, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// With no subscribers this does nothing. Otherwise handlers receive this model as sender
        /// and the old and new models in the args.
        /// </summary>
        private void RaiseChanged(ObjectDefinition oldModel, ObjectDefinition newModel)
        {
            if (changeHandler != null)
            {
                changeHandler(this, new ModelChangedArgs(oldModel, newModel));
            }
        }

        #endregion

        #region GenericQuery Members

        /// <inheritdoc/>
        public object CaptureDefaults(IExportContext2 node)
        {
            // The PendingEvents scope spans the whole capture and is disposed on every exit,
            // including exceptions.
            using (var scope = PendingEvents.CreateScope())
            {
                var snapshot = new DefaultsSnapshot();
                // Definition is null when the node's definition is not an ObjectDefinition.
                snapshot.Definition = node.definition as ObjectDefinition;

                // Property definitions are looked up in this model's root property group by each
                // instance's PropertyIndex.
                ContextFlags metadata = GetRootPropertyGroup();
                int set;
                IDefaultsProvider facility;

                // The enumerator is handled by hand with try/finally. The same variable is reused
                // for each later pass over node and connector properties.
                List<PropertyInstance>.Enumerator properties = node.propertyGroup.GetPropertyInstances().GetEnumerator();
                try
                {
                    while (properties.MoveNext())
                    {
                        PropertyInstance collection = properties.Current;

                        // If the property has a value on this element, store it.
                        var existingPropertyValue = new PropertyRowCollection(null, false, null, null);
                        // The node's own value is loaded in DPk mode. A property with no rows has
                        // no value on this element and is skipped entirely.
                        collection.LoadInitialPropertyValue(existingPropertyValue, string.Empty, PropertyInstance.InstanceDefaults.DPk);

                        if (existingPropertyValue.Count > 0)
                        {
                            PropertyDefinition propertyMetadata = metadata[collection.GetDefinition().PropertyIndex];

                            //save the default of the first controller
                            var firstControllerDefaultValue = new PropertyRowCollection(null, false, null, null);
                            // This is read before LoadDefaultValueFrom runs. It therefore holds
                            // the default as it was, which is the value instances are compared
                            // against to decide whether they followed the default.
                            collection.GetDefaultInitialPropertyValue(firstControllerDefaultValue, null);

                            var name = collection.DefaultString;

                            var defaultValue = propertyMetadata.LoadDefaultValueFrom(collection, metadata);
                            // A null result records nothing for the property, and no instance
                            // overrides are saved for it.
                            if (defaultValue != null)
                            {
                                // RestoreDefaults later passes Item2 back to the same definition's
                                // RestoreDefaultValue.
                                snapshot.PropertyDefaults.Add(Tuple.Create(propertyMetadata, defaultValue));

                                var collectionDefaultValue = new PropertyRowCollection(null, false, null, null);
                                // This is read after LoadDefaultValueFrom. If that call changed
                                // the default, it holds the changed value, while
                                // firstControllerDefaultValue still holds the earlier one.
                                collection.GetDefaultInitialPropertyValue(collectionDefaultValue, null);

                                // Each instance of this model is checked. SaveOverride records and
                                // updates only the instances whose value still equals the earlier
                                // default.
                                foreach (ObjectInstance controllerMetadata in GetInstances())
                                {
                                    SaveOverride(controllerMetadata, propertyMetadata, firstControllerDefaultValue, collectionDefaultValue, snapshot);
                                }

                                // Child facilities get the same instance check. For repeating
                                // properties, the child's group is first exported under the
                                // property's DefaultString name.
                                foreach (ObjectDefinition aggrNode in EnumerateChildFacilities())
                                {
                                    RepeatingPropertyDefinition propertyMetadata2 = propertyMetadata as RepeatingPropertyDefinition;
                                    if (propertyMetadata2 != null)
                                    {
                                        var collectionDefaultValueOfEntryingInParent = new PropertyRowCollection(null, false, null, null);
                                        propertyMetadata2.ExportGroupValues(aggrNode.GetRootPropertyGroup(), collectionDefaultValueOfEntryingInParent, name);

                                        // If the child's exported rows match the earlier default,
                                        // the child has not diverged, so its default is reloaded
                                        // from the same property instance.
                                        if (!collectionDefaultValueOfEntryingInParent.HasDifferences(firstControllerDefaultValue))
                                        {
                                            propertyMetadata2.LoadDefaultValueFrom(collection, aggrNode.GetRootPropertyGroup());
                                        }
                                    }

                                    foreach (ObjectInstance controllerMetadata in aggrNode.GetInstances())
                                    {
                                        SaveOverride(controllerMetadata, propertyMetadata, firstControllerDefaultValue, collectionDefaultValue, snapshot);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    properties.Dispose();
                }

                // set indexes both node.NodeInstances and this model's transferPointsList(), so
                // the two must be in the same order. For example, the third connector (set 2) is
                // paired with transferPointsList()[2].
                set = 0;
                foreach (FacilityNode usageItem in node.NodeInstances) //connectors
                {
                    ExternalNodeElement designController = transferPointsList()[set];
                    // The transfer point's current rows are copied into cDefsA before the list is
                    // cleared. cDefsA is the "before" state stored in the snapshot, and the
                    // cleared list is refilled below.
                    PropertyRowCollection cListA = GetInitialPropertyValues(designController, true);
                    PropertyRow[] cDefsA = cListA.GetRowsView().ToArray();
                    cListA.ClearRows();

                    var defInstanceStateA = new PropertyRowCollection(null, false, null, null);
                    properties = usageItem.propertyGroup.GetPropertyInstances().GetEnumerator();
                    try
                    {
                        while (properties.MoveNext())
                        {
                            // Collects every connector property's default into one collection. The
                            // old rows are then laid over it, so defInstanceStateA is the defaults
                            // with the previous transfer point values applied.
                            properties.Current.GetDefaultInitialPropertyValue(defInstanceStateA, string.Empty);
                        }
                    }
                    finally
                    {
                        properties.Dispose();
                    }

                    defInstanceStateA.UpdateValues((IEnumerable<PropertyRow>)cDefsA);

                    var defInstanceState = new Dictionary<PropertyDefinition, PropertyRowCollection>();
                    properties = usageItem.propertyGroup.GetPropertyInstances().GetEnumerator();
                    try
                    {
                        while (properties.MoveNext())
                        {
                            PropertyInstance collection = properties.Current;
                            var defDesign = new PropertyRowCollection(null, false, null, null);
                            // Each property's DPL value is kept by definition, for use when an
                            // override is found. In the same pass, DPk values refill cListA, which
                            // then holds the connector's current values.
                            collection.LoadInitialPropertyValue(defDesign, string.Empty, PropertyInstance.InstanceDefaults.DPL);
                            defInstanceState[collection.GetDefinition()] = defDesign;

                            collection.LoadInitialPropertyValue(cListA, string.Empty, PropertyInstance.InstanceDefaults.DPk);
                        }
                    }
                    finally
                    {
                        properties.Dispose();
                    }

                    foreach (ObjectInstance controller in GetInstances())
                    {
                        // Instances without a parent are not checked for connector overrides.
                        if (controller.Parent != null)
                        {
                            // use instance model for override check
                            FacilityNode connectorModelInstance = ((IExportContext2)controller).NodeInstances[set];

                            properties = connectorModelInstance.propertyGroup.GetPropertyInstances().GetEnumerator();
                            try
                            {
                                while (properties.MoveNext())
                                {
                                    PropertyInstance collection = properties.Current;
                                    var matcher = new NamedPropertyMatcher();
                                    matcher.Target = collection;

                                    var defInstance = new PropertyRowCollection(null, false, null, null);
                                    collection.LoadInitialPropertyValue(defInstance, string.Empty, PropertyInstance.InstanceDefaults.DPL);

                                    bool isOverridden = false;
                                    // The raw value is compared with the definition's default
                                    // string only when cListA has no row with this property's
                                    // name. Whatever that comparison gives, this branch ends with
                                    // isOverridden equal to !defInstanceChanged: both cases where
                                    // the two disagree are rewritten.
                                    if (cListA.GetRowsView().FirstOrDefault(matcher.Matches) == null)
                                    {
                                        isOverridden = collection.GetDefinition().GetDefaultString(connectorModelInstance.propertyGroup.Accessor) == collection.RawValue;
                                        var defInstanceChanged = defInstance.HasDifferences(defInstanceStateA);
                                        if (defInstanceChanged && isOverridden != false)
                                        {
                                            isOverridden = false;
                                        }
                                        else if (!defInstanceChanged && !isOverridden)
                                        {
                                            isOverridden = true;
                                        }
                                    }

                                    if (!isOverridden)
                                    {
                                        // This second test also applies after the first branch
                                        // gave false. If the instance value differs from the
                                        // current connector rows but still equals the previous
                                        // default state, it counts as overridden.
                                        var isInherited = defInstance.HasDifferences(cListA);
                                        var hasChanged = !defInstance.HasDifferences(defInstanceStateA);
                                        if (isInherited & hasChanged)
                                        {
                                            isOverridden = true;
                                        }
                                    }

                                    //there was an override somewhere
                                    PropertyRowCollection defDesign;
                                    // An override is recorded only if the property was also found
                                    // on the design connector. defDesign is the design's DPL value
                                    // applied to the instance.
                                    if (isOverridden && defInstanceState.TryGetValue(collection.GetDefinition(), out defDesign))
                                    {
                                        var overrideValue = collection.ApplyInitialPropertyValues(defDesign, null);

                                        // The key is the property definition plus the connector
                                        // instance. A repeated key keeps the last entry written.
                                        snapshot.InstanceOverrides[Tuple.Create(collection.GetDefinition(), (ObjectInstance)connectorModelInstance)] = Tuple.Create(defInstance, defDesign, overrideValue);
                                    }
                                }
                            }
                            finally
                            {
                                properties.Dispose();
                            }
                        }
                    }

                    // Each transfer point stores its rows from before and after the capture, in
                    // that order.
                    snapshot.NodeRouteDefaults[designController] = Tuple.Create(cDefsA, cListA.GetRowsView().ToArray());
                    ++set;
                }

                // Secondary defaults are captured only when the secondary context is an
                // IDefaultsProvider. The node is passed with a null previous value, the reverse of
                // the call in RestoreDefaults.
                facility = GetSecondaryContext() as IDefaultsProvider;
                if (facility != null)
                {
                    snapshot.SetSecondaryDefaults(facility.UpdateDefaultsFromInstance(node, null));
                }

                return snapshot;
            }
        }

        /// <summary>
        /// Reads the node's property at the definition's index in DPL mode. If it has no
        /// differences from the earlier default, the new default is applied and the entry stores
        /// the earlier instance value, the applied default and the value returned. Instances whose
        /// value differs keep it, and nothing is recorded for them.
        /// </summary>
        void SaveOverride(ObjectInstance node, PropertyDefinition propMetadata, PropertyRowCollection defaultSet, PropertyRowCollection defaultDesign, DefaultsSnapshot snapshot)
        {
            var collection = node.propertyGroup[propMetadata.PropertyIndex];
            var defaultSetDesign = new PropertyRowCollection(null, false, null, null);
            collection.LoadInitialPropertyValue(defaultSetDesign, string.Empty, PropertyInstance.InstanceDefaults.DPL);

            if (!defaultSetDesign.HasDifferences(defaultSet))
            {
                var defaultValue = collection.ApplyInitialPropertyValues(defaultDesign, null);

                snapshot.InstanceOverrides[Tuple.Create(propMetadata, node)] = Tuple.Create(defaultSetDesign, defaultDesign, defaultValue);
            }
        }

        /// <inheritdoc/>
        public object RestoreDefaults(object obj)
        {
            // Mirrors CaptureDefaults inside a PendingEvents scope. Each part of the snapshot is
            // applied, and its inverse is collected in helper2.
            using (var scope = PendingEvents.CreateScope())
            {
                var helper = obj as DefaultsSnapshot;
                if (helper != null)
                {
                    // The returned snapshot keeps the same Definition, so connector rows go to the
                    // same definition on the next call.
                    DefaultsSnapshot helper2 = new DefaultsSnapshot();
                    helper2.Definition = helper.Definition;
                    IDefaultsProvider facility;

                    var defaults = CollectionHelper.Wrap(helper.PropertyDefaults).GetEnumerator();
                    try
                    {
                        while (defaults.MoveNext())
                        {
                            Tuple<PropertyDefinition, object> def = defaults.Current;
                            var newDefault = def.Item1.RestoreDefaultValue(def.Item2);
                            // A property whose restored default is null is left out of the
                            // returned snapshot, so a later call cannot restore it again.
                            if (newDefault != null)
                            {
                                helper2.PropertyDefaults.Add(Tuple.Create(def.Item1, newDefault));
                            }
                        }
                    }
                    finally
                    {
                        defaults.Dispose();
                    }

                    foreach (KeyValuePair<Tuple<PropertyDefinition, ObjectInstance>, Tuple<PropertyRowCollection, PropertyRowCollection, object>> overridenItem in helper.InstanceOverrides)
                    {
                        var propertyMetadata = overridenItem.Key.Item1;
                        var item = overridenItem.Key.Item2.propertyGroup[propertyMetadata.PropertyIndex];
                        var overrideInitialDefault = overridenItem.Value.Item1;
                        var instanceDefaultSet = overridenItem.Value.Item2;
                        var instanceDefaultValue = overridenItem.Value.Item3;

                        //restore default & store it
                        instanceDefaultValue = item.ApplyInitialPropertyValues(overrideInitialDefault, instanceDefaultValue);

                        // Item1 and Item2 are stored swapped here, and NodeRouteDefaults below stores new and
                        // old swapped. Passing the returned snapshot back into RestoreDefaults
                        // therefore applies the opposite direction.
                        helper2.InstanceOverrides[overridenItem.Key] = Tuple.Create(instanceDefaultSet, overrideInitialDefault, instanceDefaultValue);
                    }

                    foreach (KeyValuePair<ExternalNodeElement, Tuple<PropertyRow[], PropertyRow[]>> overridenControllerSetItem in helper.NodeRouteDefaults)
                    {
                        var controller = overridenControllerSetItem.Key;
                        var instanceDefaultsList = overridenControllerSetItem.Value.Item1;
                        var instanceDefaultsListOld = overridenControllerSetItem.Value.Item2;

                        // When both row lists are empty, nothing is written, for example a
                        // transfer point that had no rows before or after the capture. The entry
                        // is still carried into the returned snapshot.
                        if (instanceDefaultsList.Length != 0 || instanceDefaultsListOld.Length != 0)
                        {
                            // Rows go to the definition captured in the snapshot (Definition), which need
                            // not be this model. A null list is skipped.
                            PropertyRowCollection cListNew = helper.Definition.GetInitialPropertyValues(controller, true);
                            if (cListNew != null)
                            {
                                cListNew.ClearRows();
                                cListNew.AddRange(instanceDefaultsList);
                            }
                        }

                        helper2.NodeRouteDefaults[controller] = Tuple.Create(instanceDefaultsListOld, instanceDefaultsList);
                    }

                    // Secondary defaults are restored only when a provider exists and the snapshot
                    // holds a value. Otherwise the returned snapshot has none.
                    facility = GetSecondaryContext() as IDefaultsProvider;
                    if (facility != null && helper.GetSecondaryDefaults() != null)
                    {
                        helper2.SetSecondaryDefaults(facility.UpdateDefaultsFromInstance(null, helper.GetSecondaryDefaults()));
                    }

                    return helper2;
                }

                // Any argument that is not a DefaultsSnapshot, including null, gives null.
                return null;
            }
        }

        #endregion

        #region Sub-models

        /// <summary>
        /// The model is added to the explicit set before ResolveDefinition runs, then the model is
        /// refreshed. The returned definition is whatever the query helper resolves, which may not
        /// be the argument.
        /// </summary>
        public ObjectDefinition AddSubModel(ObjectDefinition model)
        {
            explicitlySelectedObjects.Add(model);
            ObjectDefinition result = GetQueryHelper().ResolveDefinition(model);
            RefreshAndUpdate();
            return result;
        }

        /// <summary>
        /// Removes the model from the explicit set and releases it through the query helper.
        /// </summary>
        public void RemoveSubModel(ObjectDefinition model)
        {
            explicitlySelectedObjects.Remove(model);
            GetQueryHelper().ReleaseDefinition(model);
        }

        public bool ContainsSubModel(ObjectDefinition model)
        {
            return explicitlySelectedObjects.Contains(model);
        }

        /// <summary>
        /// Returns the set itself, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<ObjectDefinition> GetSubModels()
        {
            return explicitlySelectedObjects;
        }

        #endregion

        #region Elements

        /// <summary>
        /// Adds an element to the collection of elements in this model.
        /// </summary>
        /// <param name="element">The element to add.</param>
        /// <param name="scope">The scope of the element to add.</param>
        /// <returns>The element added to the model.</returns>
        public T AddElement<T>(T element, ElementScope scope) where T : ModelElement
        {
            // Runs the shared add path with isAutoCreated false and casts the result back to T.
            return (T)InitializeElement(element, scope, false);
        }

        /// <summary>
        /// Creates an element of the given type and adds it to the collection of elements in this model.
        /// </summary>
        /// <param name="instanceName">The name of the element to add.</param>
        /// <param name="scope">The scope of the element to add.</param>
        public T AddElementByName<T>(string instanceName, ElementScope scope) where T : ModelElement
        {
            // T's element definition type comes from its constructors. The cached definition for
            // that type in this Context then creates the instance under the given name.
            T element = (T)ElementDefinition.GetCachedDefinition(ResolveElementType<T>(Context), Context).CreateInstance(instanceName);
            return AddElement<T>(element, scope);
        }

        /// <summary>
        /// Results are cached per service container in Slot6, keyed by the requested type. For each
        /// public constructor in turn, the first parameter type that strictly derives from
        /// ElementDefinition wins. A type with no such parameter caches null, so it is not scanned
        /// again.
        /// </summary>
        private static Type ResolveElementType<T>(ServiceContainer services) where T : ModelElement
        {
            var constructorTypes = services.GetOrCreateSlot<Dictionary<Type, Type>>(ServiceContainer.ServiceSlot.Slot6, typeCacheFactory);

            var apiType = typeof(T);

            // The dictionary comes from the service container and is shared by every caller of
            // that container, so all lookups and writes happen under this lock.
            lock (constructorTypes)
            {
                Type constructorType;
                if (!constructorTypes.TryGetValue(apiType, out constructorType))
                {
                    constructorType = null;

                    foreach (var ctor in apiType.GetConstructors())
                    {
                        foreach (var para in ctor.GetParameters())
                        {
                            // IsSubclassOf is strict: a parameter typed as ElementDefinition
                            // itself does not match.
                            if (para.ParameterType.IsSubclassOf(typeof(ElementDefinition)))
                            {
                                constructorType = para.ParameterType;
                                break;
                            }
                        }

                        if (constructorType != null)
                        {
                            break;
                        }
                    }

                    constructorTypes[apiType] = constructorType;
                }

                return constructorType;
            }
        }

        public ModelElement AddElementFromType(ElementDefinition elementCreator, string instanceName, ElementScope scope, bool isAutoCreated = false)
        {
            // Process creators ignore the scope argument and always add a public process through
            // AddProcess.
            if (elementCreator is ProcessElement2)
            {
                return AddProcess(instanceName, ElementScope.Public, isAutoCreated);
            }

            var element = (ModelElement)elementCreator.CreateInstance(instanceName);
            return InitializeElement(element, scope, isAutoCreated);
        }

        private ModelElement InitializeElement(ModelElement element, ElementScope scope, bool isAutoCreated = false)
        {
            // Scope and the auto-created flag are set before the element is added, so both are
            // already in place when handlers run.
            element.SetScope(scope);
            element.AutoCreated = isAutoCreated;

            AddElement(element);

            if (elementAdded != null)
            {
                elementAdded(this, new ProcessAddedEventArgs(element));
            }

            // Elements.Count - 1 is the index of the new element only if AddElement appended it to
            // the end of Elements.
            OnElementInserted(element, Elements.Count - 1);
            return element;
        }

        /// <summary>
        /// Registers the name first so dependent models can resolve it when the insert is applied
        /// to them. The refresh and the full ApplyChanges follow.
        /// </summary>
        private void OnElementInserted(ModelElement element, int collectionIndex)
        {
            var insertAction = new ElementInsertAction();
            insertAction.Element = element;
            insertAction.Index = collectionIndex;
            RegisterName(insertAction.Element.InstanceName, insertAction.Element);
            ForEachDependentModel(insertAction.Apply);
            RefreshAndUpdate();
            ApplyChanges(ChangeFlags.All);
        }

        /// <summary>
        /// Only the name registry and the dependent models are updated by this method. It does not
        /// touch the Elements list here.
        /// </summary>
        private void RemoveElementInternal(ModelElement element)
        {
            var removeAction = new ElementRemoveAction();
            removeAction.Element = element;
            RemoveName(removeAction.Element.InstanceName, removeAction.Element);
            ForEachDependentModel(removeAction.Apply);
            ApplyChanges(ChangeFlags.All);
        }

        private void MoveElement(int currentIndex, int newIndex)
        {
            var swapAction = new IndexSwapAction();
            swapAction.FromIndex = currentIndex;
            swapAction.ToIndex = newIndex;
            // The target index is read after the removal. For example, moving 0 to 2 in [A,B,C,D]
            // gives [B,C,D] and then [B,C,A,D].
            ModelElement removed = Elements[swapAction.FromIndex];
            Elements.RemoveAt(swapAction.FromIndex);
            Elements.Insert(swapAction.ToIndex, removed);
            // Every RunSpaceIndex is rewritten to match its new position, because processes and
            // dependents look up slots by that index.
            for (int i = 0; i < Elements.Count; ++i)
            {
                Elements[i].RunSpaceIndex = i;
            }
            ForEachDependentModel(swapAction.Apply);
        }

        #endregion

        #region Processes

        /// <summary>
        /// The name is made unique from "Process", and the scope is private.
        /// </summary>
        public ProcessElement AddDefaultProcess() => AddProcess(GetUniqueName("Process"), ElementScope.Private, false);

        private ProcessElement CreateProcess(string name, ElementScope scope, Action<ProcessElement> postAdd, bool isAutoCreated = false)
        {
            var process = (ProcessElement)ProcessElement2.GetDefinition(Context).CreateInstance(name);
            process.SetScope(scope);
            process.AutoCreated = isAutoCreated;
            // The process is added before its property group is attached and before the Begin and
            // End steps exist. postAdd runs only after both steps are created.
            AddTransporter(process);

            process.propertyGroup.Attach();

            process.CreateStep<ProcessTokenHandler, BeginStep>("Begin");
            process.CreateStep<EndInstance, EndStep>("End");

            postAdd?.Invoke(process);

            if (elementAdded != null)
            {
                elementAdded(this, new ProcessAddedEventArgs(process));
            }

            // Processes.Count - 1 is the new process's index only if AddTransporter appended it to
            // Processes.
            OnElementInserted(process, Processes.Count - 1);
            return process;
        }

        /// <summary>
        /// Adds a process to this model.
        /// </summary>
        /// <param name="name">Name of process to add</param>
        /// <param name="scope">Scope of process to add</param>
        /// <param name="isAutoCreated">is the element auto created</param>
        /// <returns>The process created</returns>
        public ProcessElement AddProcess(string name, ElementScope scope, bool isAutoCreated = false)
        {
            return CreateProcess(name, scope, null, isAutoCreated);
        }

        /// <summary>
        /// Copies the content of one process into another.
        /// </summary>
        protected void CopyProcessContent(ProcessElement currentProcess, ProcessElement newProcess)
        {
            // Copies by XML round trip. The process is written to a string, and the writer is
            // disposed before reading so all output is flushed.
            StringBuilder sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, XmlSettings.WriterSettings))
            {
                currentProcess.WriteProcessXml(w, new ItemsDocumentWriter());
            }

            using (var r = new StringReader(sb.ToString()))
            {
                // The copy is read in Import mode using this model's Context.
                XmlReadContext context = new XmlReadContext(Context, XmlReadContext.ImportMode.Import);

                using (var xr = XmlReader.Create(r, XmlSettings.ReaderSettings))
                {
                    newProcess.ReadProcessXml(xr, context);
                }
            }
        }

        /// <summary>
        /// Replaces the process with an owned copy that includes its content and rebinds dependent
        /// models.
        /// </summary>
        public ProcessElement ReplaceProcess(ProcessElement process)
        {
            return ReplaceProcessWithOptions(process, true, true);
        }

        /// <summary>
        /// Puts in an owned override without copying content. Rebinding is optional.
        /// </summary>
        public ProcessElement DetachProcess(ProcessElement process, bool updateStorePreReqs = true)
        {
            return ReplaceProcessWithOptions(process, false, updateStorePreReqs);
        }

        /// <summary>
        /// Overrides a process with a copy of itself owned by this model.
        /// </summary>
        /// <param name="newProcess">Process to override</param>
        /// <param name="updateSchema">True if the content of the current process should be copied</param>
        /// <param name="updateStorePreReqs">True if the models bound to the process should be updated</param>
        public ProcessElement ReplaceProcessWithOptions(ProcessElement newProcess, bool updateSchema, bool updateStorePreReqs = true)
        {
            return SwapProcess(newProcess, null, updateSchema, updateStorePreReqs);
        }

        /// <summary>
        /// With inherited null, a new override is built from the process in the slot. Otherwise the
        /// given process is put in the slot as it is. The slot at newProcess.RunSpaceIndex always
        /// ends up holding the result.
        /// </summary>
        public ProcessElement SwapProcess(ProcessElement newProcess, ProcessElement inherited, bool updateSchema, bool updateStorePreReqs = true)
        {
            bool createInherited = inherited == null;

            //comparing against inherited process and it has been removed
            if (createInherited && Processes[newProcess.RunSpaceIndex] != newProcess)
            {
                return null;
            }

            RegisterModelNodes(newProcess);

            ProcessElement ownProcess = Processes[newProcess.RunSpaceIndex];

            if (createInherited)
            {
                // The copy has the same name, scope and slot as the original, is owned by this
                // model and is marked as an override. It takes the interface index, class and
                // executable flag from the process in the slot.
                inherited = new ProcessElement(newProcess.InstanceName, newProcess.GetScope(), Context);
                inherited.RunSpaceIndex = newProcess.RunSpaceIndex;
                inherited.Parent = this;
                inherited.isOverride = true;
                inherited.propertyGroup.Attach();

                inherited.interfaceProcessIndex = ownProcess.interfaceProcessIndex;

                inherited.objectClass = ownProcess.objectClass;
                inherited.SetIsUserExecutable(ownProcess.GetIsUserExecutable());
            }

            if (createInherited)
            {
                // Begin and End are added only to newly built copies, and before content is copied
                // in.
                inherited.CreateStep<ProcessTokenHandler, BeginStep>("Begin");
                inherited.CreateStep<EndInstance, EndStep>("End");
            }

            if (updateSchema)
            {
                CopyProcessContent(ownProcess, inherited);
            }

            Processes[newProcess.RunSpaceIndex] = inherited;
            if (updateStorePreReqs)
            {
                // Rebinding moves models bound to newProcess onto the process now in the slot.
                RebindModels(newProcess, inherited);
            }

            return inherited;
        }

        /// <summary>
        /// Restores the process inherited from the parent model.
        /// </summary>
        public ProcessElement RestoreProcess(ProcessElement newProcess)
        {
            RegisterModelNodes(newProcess);

            // Takes the parent's process from the same slot, so ParentFacility must be set. Models
            // are rebound to it, and ApplyModelNodes runs after the RegisterModelNodes call made
            // before the swap.
            ProcessElement inherited = ParentFacility.Processes[newProcess.RunSpaceIndex];

            Processes[newProcess.RunSpaceIndex] = inherited;
            RebindModels(newProcess, inherited);
            ApplyModelNodes(inherited);
            return inherited;
        }

        bool IsProcessReplaced(ProcessElement process)
        {
            return Processes[process.RunSpaceIndex] != process;
        }

        /// <summary>
        /// True only if some process is an override owned by this model and the parent facility
        /// exists and is not the root. Under the root, the result is always false.
        /// </summary>
        public bool HasExternalProcesses()
        {
            foreach (ProcessElement process in Processes)
            {
                if (process.isOverride && process.Parent == this)
                {
                    if (ParentFacility != null && !ParentFacility.IsRoot())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Puts the parent's process back in the slot right away. The returned handle remembers
        /// this model, the removed process and the process that replaced it.
        /// </summary>
        public IBatchCompletion CreateProcessHandle(ProcessElement process)
        {
            ProcessElement replacement = RestoreProcess(process);
            return new ProcessHandleImpl(this, process, replacement);
        }

        public ProcessElement ResolveProcessHandle(IBatchCompletion handle)
        {
            ProcessHandleImpl processHandle = handle as ProcessHandleImpl;
            // Only a handle whose model is this one is resolved; any other gives null.
            if (processHandle.GetModel() == this)
            {
                // The handle's process and replacement go to SwapProcess as newProcess and
                // inherited, with no content copy and with rebinding.
                return SwapProcess(processHandle.GetProcess(), processHandle.GetReplacement(), false, true);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// If the slot already holds a different process, a handle is created for that one. This
        /// puts the parent's process back, and the action then targets that process. The new handle
        /// is appended to the caller's list.
        /// </summary>
        void RecordProcessReplacement(ProcessElement process, List<IBatchCompletion> handles)
        {
            var action = new ConnectionListAction();
            action.Connection = process;
            action.Bindings = handles;

            ProcessElement current = Processes[action.Connection.RunSpaceIndex];
            if (current != action.Connection)
            {
                action.Bindings.Add(CreateProcessHandle(current));
                action.Connection = current;
            }

            ForEachDependentModel(action.Apply);
        }

        void AddAutoCompleteChoices(List<IBatchCompletion> handles)
        {
            // A null list is ignored. Each handle in the list is cast to ProcessHandleImpl.
            if (handles == null)
            {
                return;
            }

            foreach (ProcessHandleImpl handle in handles)
            {
                // Each handle is resolved on its own model, which may be another model.
                handle.GetModel().ResolveProcessHandle(handle);
            }
        }

        void ReplaceProcessIfCurrent(ProcessElement process, ProcessElement replacement)
        {
            // The replacement happens only if the slot still holds process. Otherwise nothing
            // changes and no rebinding happens.
            if (Processes[process.RunSpaceIndex] == process)
            {
                Processes[process.RunSpaceIndex] = replacement;
                RebindModels(process, replacement);
            }
        }

        #endregion

        /// <summary>
        /// The value is stored as Flag1 on the service container, so it applies to everything
        /// sharing that container.
        /// </summary>
        public static void SetSkipRebindNotification(ServiceContainer services, bool value)
        {
            services.SetFlag(ServiceContainer.ServiceFlag.Flag1, value);
        }

        /// <summary>
        /// Reads the same Flag1 that SetSkipRebindNotification writes on this container.
        /// </summary>
        public static bool GetSkipRebindNotification(ServiceContainer services)
        {
            return services.GetFlag(ServiceContainer.ServiceFlag.Flag1);
        }
    }
}
