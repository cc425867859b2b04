/*
 * Gathers small single-purpose members shaped as callbacks for ObjectDefinition. DelegateCache
 * maps a definition, a ResourceLogManager or a ReportModel to one expression collection, log or
 * report block, and gives each list kind its own count, indexed get, compare and completion
 * members, along with predicates, projections, update handles and a trace writer. Several compare
 * members return -1 for any pair of differing type, so they pair items up rather than sort them.
 * ChangeClosure, the filters and the writers each hold public fields that must be assigned before
 * their methods run, and those methods read the fields instead of taking them as arguments.
 * ElementLoadState reads parts of a model's XML into its Model field, creating each callback
 * delegate on first use and keeping it in a field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Allocation;
using AllocationModel;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using ReplicationRunner;
using Resources2;
using Routing;
using Schedules;
using Tables;
using Textures;
using Xml;
using StateCollection = Bindings.StateCollection;
using ElementDefinition = Hosting.ElementDefinition;
using ResourceInfoLogExpression = DataTable2.ResourceInfoLogExpression;
using EventDefinition = Recording.EventDefinition;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
using ProcessElement = Definitions.ProcessElement;
using TokenInstance = Definitions.TokenInstance;
namespace Storage;

internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery {
    private sealed partial class DelegateCache {
        /// <summary>
        /// Count, Get...At, Compare and completion members come in groups, one group per list
        /// kind, and each group reads its list by index.
        /// </summary>
        internal LogExpressionCollectionBase<PeriodicStateStatisticLogExpression> SelectPeriodicStateStatisticLogExpressions(ObjectDefinition definition) {
            // Passes through whatever GetRouteCollection returns, with no null check, typed as a
            // collection of PeriodicStateStatisticLogExpression;
            // SelectPeriodicStateStatisticLogExpressionsB makes the same call.
            return definition.GetRouteCollection();
        }
        internal LogExpressionCollectionBase<PeriodicTallyLogExpression> SelectPeriodicTallyStatisticLogExpressions(ObjectDefinition definition) {
            // Same shape as the method above: the path collection comes back as the
            // PeriodicTallyLogExpression collection, and
            // SelectPeriodicTallyStatisticLogExpressionsB makes the identical call.
            return definition.GetPathCollection();
        }
        /// <summary>
        /// Each Select...Log method reads a log from the manager, and the SelectReport...Log method
        /// of the same log reads the report's copy of it.
        /// </summary>
        internal object SelectResourceUsageLog(ResourceLogManager manager) {
            // Like every log selector here, the result is typed object, so the caller gets no
            // compile-time type and must know which log kind it asked for.
            return manager.GetResourceUsageLog();
        }
        internal object SelectReportResourceUsageLog(ReportModel report) {
            // A report block is not named after its log: resource usage pairs with SummaryBlock. A
            // change to which block holds a log must be made here and in the matching B twin.
            return report.SummaryBlock;
        }
        internal object SelectResourceStateLog(ResourceLogManager manager) {
            return manager.GetResourceStateLog();
        }
        internal object SelectReportResourceStateLog(ReportModel report) {
            // Resource state pairs with ChartBlock; as with every SelectReport member, a null
            // report throws NullReferenceException on the property read.
            return report.ChartBlock;
        }
        internal object SelectResourceCapacityLog(ResourceLogManager manager) {
            return manager.GetResourceCapacityLog();
        }
        internal object SelectReportResourceCapacityLog(ReportModel report) {
            // Resource capacity pairs with LegendBlock.
            return report.LegendBlock;
        }
        internal object SelectTaskLog(ResourceLogManager manager) {
            return manager.GetTaskLog();
        }
        internal object SelectReportTaskLog(ReportModel report) {
            // Task pairs with GridRowBlock and task state, next, with GridColumnBlock; swapping
            // them would send each log's report copy to the other's block.
            return report.GridRowBlock;
        }
        internal object SelectTaskStateLog(ResourceLogManager manager) {
            return manager.GetTaskStateLog();
        }
        internal object SelectReportTaskStateLog(ReportModel report) {
            return report.GridColumnBlock;
        }
        internal object SelectResourceInfoLog(ResourceLogManager manager) {
            return manager.GetResourceInfoLog();
        }
        internal object SelectReportResourceInfoLog(ReportModel report) {
            // Resource info pairs with IndexBlock, and constraint, next, with DetailBlock.
            return report.IndexBlock;
        }
        internal object SelectConstraintLog(ResourceLogManager manager) {
            return manager.GetConstraintLog();
        }
        internal object SelectReportConstraintLog(ReportModel report) {
            return report.DetailBlock;
        }
        internal object SelectTransporterUsageLog(ResourceLogManager manager) {
            return manager.GetTransporterUsageLog();
        }
        internal object SelectReportTransporterUsageLog(ReportModel report) {
            // Transporter usage pairs with ValueBlock, and material usage, next, with
            // GridCellBlock.
            return report.ValueBlock;
        }
        internal object SelectMaterialUsageLog(ResourceLogManager manager) {
            return manager.GetMaterialUsageLog();
        }
        internal object SelectReportMaterialUsageLog(ReportModel report) {
            return report.GridCellBlock;
        }
        internal object SelectInventoryReviewLog(ResourceLogManager manager) {
            return manager.GetInventoryReviewLog();
        }
        internal object SelectReportInventoryReviewLog(ReportModel report) {
            // Inventory review pairs with FooterBlock; state and tally observation follow with
            // GridLayoutBlock and GridPanelBlock.
            return report.FooterBlock;
        }
        internal object SelectStateObservationLog(ResourceLogManager manager) {
            return manager.GetStateObservationLog();
        }
        internal object SelectReportStateObservationLog(ReportModel report) {
            return report.GridLayoutBlock;
        }
        internal object SelectTallyObservationLog(ResourceLogManager manager) {
            return manager.GetTallyObservationLog();
        }
        internal object SelectReportTallyObservationLog(ReportModel report) {
            return report.GridPanelBlock;
        }
        internal object SelectPeriodicOutputStatisticLog(ResourceLogManager manager) {
            return manager.GetPeriodicOutputStatisticLog();
        }
        internal object SelectReportPeriodicOutputStatisticLog(ReportModel report) {
            // The three periodic statistic logs pair with GroupBoxBlock, GroupLayoutBlock and
            // GroupHeaderBlock, in that order.
            return report.GroupBoxBlock;
        }
        internal object SelectPeriodicStateStatisticLog(ResourceLogManager manager) {
            return manager.GetPeriodicStateStatisticLog();
        }
        internal object SelectReportPeriodicStateStatisticLog(ReportModel report) {
            return report.GroupLayoutBlock;
        }
        internal object SelectPeriodicTallyStatisticLog(ResourceLogManager manager) {
            return manager.GetPeriodicTallyStatisticLog();
        }
        internal object SelectReportPeriodicTallyStatisticLog(ReportModel report) {
            return report.GroupHeaderBlock;
        }
        internal LogExpressionCollectionBase<ResourceLogExpression> SelectResourceUsageLogExpressionsB(ObjectDefinition definition) {
            // The collection getters are not named after their log kind: resource usage
            // expressions come from getAnimationSettings, and each B selector below fixes one such
            // pairing.
            return definition.getAnimationSettings();
        }
        internal LogExpressionCollectionBase<ResourceStateLogExpression> SelectResourceStateLogExpressionsB(ObjectDefinition definition) {
            return definition.getTagCollection();
        }
        internal LogExpressionCollectionBase<ResourceCapacityLogExpression> SelectResourceCapacityLogExpressionsB(ObjectDefinition definition) {
            return definition.getDataCollection();
        }
        internal LogExpressionCollectionBase<TaskLogExpression> SelectTaskLogExpressionsB(ObjectDefinition definition) {
            return definition.getStateCollection();
        }
        internal LogExpressionCollectionBase<IExpressionColumn> SelectTaskStateLogExpressionsB(ObjectDefinition definition) {
            // Unlike its neighbours, the task state collection is typed by the interface
            // IExpressionColumn rather than a task-specific expression class.
            return definition.getStatisticsSettings();
        }
        internal LogExpressionCollectionBase<ResourceInfoLogExpression> SelectResourceInfoLogExpressionsB(ObjectDefinition definition) {
            return definition.getSourceCollection();
        }
        internal LogExpressionCollectionBase<ConstraintExpression> SelectConstraintLogExpressionsB(ObjectDefinition definition) {
            // Constraint expressions come from getExpressionStore and are typed
            // ConstraintExpression, without the LogExpression suffix most other element types
            // carry.
            return definition.getExpressionStore();
        }
        internal LogExpressionCollectionBase<TransporterLogExpression> SelectTransporterUsageLogExpressionsB(ObjectDefinition definition) {
            return definition.getResourceSettings();
        }
        internal LogExpressionCollectionBase<MaterialUsageLogExpression> SelectMaterialUsageLogExpressionsB(ObjectDefinition definition) {
            return definition.getViewSettings();
        }
        internal LogExpressionCollectionBase<InventoryReviewLogExpression> SelectInventoryReviewLogExpressionsB(ObjectDefinition definition) {
            return definition.getTaskSettings();
        }
        internal LogExpressionCollectionBase<StateObservationExpression> SelectStateObservationLogExpressionsB(ObjectDefinition definition) {
            // From here the getters switch to Get...Collection names: the resource, node, link,
            // route and path collections back state observation, tally observation and the three
            // periodic statistic lists.
            return definition.GetResourceCollection();
        }
        internal LogExpressionCollectionBase<TallyLogExpression> SelectTallyObservationLogExpressionsB(ObjectDefinition definition) {
            return definition.GetNodeCollection();
        }
        internal LogExpressionCollectionBase<PeriodicOutputStatisticLogExpression> SelectPeriodicOutputStatisticLogExpressionsB(ObjectDefinition definition) {
            return definition.GetLinkCollection();
        }
        internal LogExpressionCollectionBase<PeriodicStateStatisticLogExpression> SelectPeriodicStateStatisticLogExpressionsB(ObjectDefinition definition) {
            return definition.GetRouteCollection();
        }
        internal LogExpressionCollectionBase<PeriodicTallyLogExpression> SelectPeriodicTallyStatisticLogExpressionsB(ObjectDefinition definition) {
            return definition.GetPathCollection();
        }
        /// <summary>
        /// The ...B methods return the same calls, in the same order, as the methods without the
        /// suffix.
        /// </summary>
        internal object SelectResourceUsageLogB(ResourceLogManager manager) {
            // Body matches SelectResourceUsageLog; a change to either must be mirrored in the
            // other to keep the existing summary true.
            return manager.GetResourceUsageLog();
        }
        internal object SelectReportResourceUsageLogB(ReportModel report) {
            return report.SummaryBlock;
        }
        internal object SelectResourceStateLogB(ResourceLogManager manager) {
            return manager.GetResourceStateLog();
        }
        internal object SelectReportResourceStateLogB(ReportModel report) {
            return report.ChartBlock;
        }
        internal object SelectResourceCapacityLogB(ResourceLogManager manager) {
            return manager.GetResourceCapacityLog();
        }
        internal object SelectReportResourceCapacityLogB(ReportModel report) {
            return report.LegendBlock;
        }
        internal object SelectTaskLogB(ResourceLogManager manager) {
            return manager.GetTaskLog();
        }
        internal object SelectReportTaskLogB(ReportModel report) {
            return report.GridRowBlock;
        }
        internal object SelectTaskStateLogB(ResourceLogManager manager) {
            return manager.GetTaskStateLog();
        }
        internal object SelectReportTaskStateLogB(ReportModel report) {
            return report.GridColumnBlock;
        }
        internal object SelectResourceInfoLogB(ResourceLogManager manager) {
            return manager.GetResourceInfoLog();
        }
        internal object SelectReportResourceInfoLogB(ReportModel report) {
            return report.IndexBlock;
        }
        internal object SelectConstraintLogB(ResourceLogManager manager) {
            return manager.GetConstraintLog();
        }
        internal object SelectReportConstraintLogB(ReportModel report) {
            return report.DetailBlock;
        }
        internal object SelectTransporterUsageLogB(ResourceLogManager manager) {
            return manager.GetTransporterUsageLog();
        }
        internal object SelectReportTransporterUsageLogB(ReportModel report) {
            return report.ValueBlock;
        }
        internal object SelectMaterialUsageLogB(ResourceLogManager manager) {
            return manager.GetMaterialUsageLog();
        }
        internal object SelectReportMaterialUsageLogB(ReportModel report) {
            return report.GridCellBlock;
        }
        internal object SelectInventoryReviewLogB(ResourceLogManager manager) {
            return manager.GetInventoryReviewLog();
        }
        internal object SelectReportInventoryReviewLogB(ReportModel report) {
            return report.FooterBlock;
        }
        internal object SelectStateObservationLogB(ResourceLogManager manager) {
            return manager.GetStateObservationLog();
        }
        internal object SelectReportStateObservationLogB(ReportModel report) {
            return report.GridLayoutBlock;
        }
        internal object SelectTallyObservationLogB(ResourceLogManager manager) {
            return manager.GetTallyObservationLog();
        }
        internal object SelectReportTallyObservationLogB(ReportModel report) {
            return report.GridPanelBlock;
        }
        internal object SelectPeriodicOutputStatisticLogB(ResourceLogManager manager) {
            return manager.GetPeriodicOutputStatisticLog();
        }
        internal object SelectReportPeriodicOutputStatisticLogB(ReportModel report) {
            return report.GroupBoxBlock;
        }
        internal object SelectPeriodicStateStatisticLogB(ResourceLogManager manager) {
            return manager.GetPeriodicStateStatisticLog();
        }
        internal object SelectReportPeriodicStateStatisticLogB(ReportModel report) {
            return report.GroupLayoutBlock;
        }
        internal object SelectPeriodicTallyStatisticLogB(ResourceLogManager manager) {
            return manager.GetPeriodicTallyStatisticLog();
        }
        internal object SelectReportPeriodicTallyStatisticLogB(ReportModel report) {
            return report.GroupHeaderBlock;
        }
        internal ObjectDefinition CreateObjectDefinition(ServiceContainer services) {
            // The new definition gets ReservedName, BaseTypeId and the given services but a null
            // ModelSession; the cast on null only picks the constructor overload.
            return new ObjectDefinition(ReservedName, (ModelSession)null, BaseTypeId, services);
        }
        internal Dictionary<Type, Type> CreateSymbolMap(ServiceContainer services) {
            // The services argument is ignored and each call returns a fresh empty map, so no two
            // callers share one.
            return new Dictionary<Type, Type>();
        }
        internal void ValidateActiveElement(ModelSession session) {
            // A null session throws here; the cast requires ActiveElement to implement
            // IGridObject, otherwise it throws InvalidCastException.
            if (session.GetObjectDefinition().ActiveElement != null) {
                session.ObjectErrors().ValidateObject((IGridObject)session.GetObjectDefinition().ActiveElement, true, true);
            }
        }
        internal void ClearFacilityState(ObjectDefinition definition) {
            // Passes ChangeFlags.None and false to ApplyChangesInternal; whatever clearing happens
            // is done there.
            definition.ApplyChangesInternal(ChangeFlags.None, false);
        }
        internal int CountCategories(List<PropertyGroup> list) {
            return list.Count;
        }
        internal PropertyGroup GetCategoryAt(List<PropertyGroup> list, int index) {
            // Indexes the list directly, so index must lie in 0 to Count - 1 or List throws
            // ArgumentOutOfRangeException; the other Get...At members need the same range.
            return list[index];
        }
        internal int CompareCategoriesByName(PropertyGroup left, PropertyGroup right) {
            // string.CompareTo is culture-sensitive, so alpha sorts before Beta; a null right name
            // gives 1, while a null left name throws.
            return left.Name.CompareTo(right.Name);
        }
        /// <summary>
        /// Empty body: finishing the category group leaves the list as it is, whereas states and
        /// tables are renumbered, properties and events cleared, and parameters reindexed.
        /// </summary>
        internal void OnCategoriesAligned(List<PropertyGroup> list) {
        }
        internal IDisposable BeginPropertyGroupUpdate(ObjectDefinition definition) {
            // Returns BeginUpdate's handle as is; the caller holds it and ends the update by
            // disposing it.
            return definition.GetRootPropertyGroup().BeginUpdate();
        }
        internal int CountProperties(ContextFlags list) {
            // ContextFlags is the list type holding PropertyDefinition items here; it is counted
            // and indexed like the others.
            return list.Count;
        }
        internal PropertyDefinition GetPropertyAt(ContextFlags list, int index) {
            return list[index];
        }
        internal int ComparePropertiesByName(PropertyDefinition left, PropertyDefinition right) {
            // GetType compares exact runtime classes, so a subclass never matches its base, and
            // two properties both named Rate but of different classes give -1 whichever comes
            // first.
            if (left.GetType() == right.GetType()) {
                return left.Name.CompareTo(right.Name);
            }
            return -1;
        }
        internal void ClearProperties(ContextFlags list) {
            // Finishing the property group empties the whole list.
            list.Clear();
        }
        internal int CountObjectLists(NamedListCollection list) {
            return list.Count;
        }
        internal ObjectList GetObjectListAt(NamedListCollection list, int index) {
            return list[index];
        }
        internal int CompareInstanceNames(ObjectList left, ObjectList right) {
            // Object lists compare by InstanceName rather than Name, with the same exact-type test
            // first.
            if (left.GetType() == right.GetType()) {
                return left.InstanceName.CompareTo(right.InstanceName);
            }
            return -1;
        }
        internal void OnObjectListsAligned(NamedListCollection list) {
        }
        internal IDisposable BeginStateUpdate(ObjectDefinition definition) {
            // Bulk-update handle for the definition's state collection, from BeginBulkUpdate
            // rather than BeginUpdate.
            return definition.GetStates().BeginBulkUpdate();
        }
        internal int CountStates(StateCollection list) {
            return list.Count;
        }
        internal StateVariableDefinition GetStateAt(StateCollection list, int index) {
            // Reads through StateCollection.GetStateAt instead of an indexer.
            return list.GetStateAt(index);
        }
        internal int CompareStatesByName(StateVariableDefinition left, StateVariableDefinition right) {
            if (left.GetType() == right.GetType()) {
                return left.Name.CompareTo(right.Name);
            }
            return -1;
        }
        internal void RenumberStates(StateCollection list) {
            // Finishing the state group renumbers the states in place.
            list.RenumberStates();
        }
        internal IDisposable BeginEventUpdate(ObjectDefinition definition) {
            return definition.GetEvents().BeginBulkUpdate();
        }
        internal int CountEvents(EventCollection list) {
            return list.Count;
        }
        internal EventDefinition GetEventAt(EventCollection list, int index) {
            return list.GetEventAt(index);
        }
        internal int CompareEventsByName(EventDefinition left, EventDefinition right) {
            // Events compare by name with no type test, so differently typed events with equal
            // names compare as 0.
            return left.Name.CompareTo(right.Name);
        }
        internal void ClearEvents(EventCollection list) {
            // Finishing the event group empties the event collection.
            list.Clear();
        }
        internal int CountFunctions(ExpressionFunctionList list) {
            return list.Count;
        }
        internal ExpressionFunction GetFunctionAt(ExpressionFunctionList list, int index) {
            return list[index];
        }
        internal int CompareFunctionsByName(ExpressionFunction left, ExpressionFunction right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnFunctionsAligned(ExpressionFunctionList list) {
        }
        internal int CountParameters(InputParameterList list) {
            return list.Count;
        }
        internal InputParameter GetParameterAt(InputParameterList list, int index) {
            return list[index];
        }
        internal int CompareParametersByName(InputParameter left, InputParameter right) {
            if (left.GetType() == right.GetType()) {
                return left.Name.CompareTo(right.Name);
            }
            return -1;
        }
        internal void UpdateParameterIndices(InputParameterList list) {
            // Finishing the parameter group calls UpdateIndices on the list.
            list.UpdateIndices();
        }
        internal int CountRateTables(RateTableCollection list) {
            return list.Count;
        }
        internal RateTable GetRateTableAt(RateTableCollection list, int index) {
            return list[index];
        }
        internal int CompareRateTablesByName(RateTable left, RateTable right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnRateTablesAligned(RateTableCollection list) {
        }
        internal int CountNeuralNetworks(NeuralNetworkModelCollection list) {
            return list.Count;
        }
        internal NeuralNetworkModel GetNeuralNetworkAt(NeuralNetworkModelCollection list, int index) {
            return list[index];
        }
        internal int CompareNeuralNetworksByName(NeuralNetworkModel left, NeuralNetworkModel right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnNeuralNetworksAligned(NeuralNetworkModelCollection list) {
        }
        internal int CountTokenDefinitions(global::App.Collections.TokenDefinitionCollection list) {
            return list.Count;
        }
        internal Definitions.TokenDefinition GetTokenDefinitionAt(global::App.Collections.TokenDefinitionCollection list, int index) {
            return list[index];
        }
        internal int CompareTokenDefinitionsByName(Definitions.TokenDefinition left, Definitions.TokenDefinition right) {
            // Token definitions use the fully qualified App.Collections and Definitions types, and
            // compare by name only.
            return left.Name.CompareTo(right.Name);
        }
        internal void OnTokenDefinitionsAligned(global::App.Collections.TokenDefinitionCollection list) {
        }
        internal int CountElements(BindingList<ModelElement> list) {
            return list.Count;
        }
        internal ModelElement GetElementAt(BindingList<ModelElement> list, int index) {
            return list[index];
        }
        internal int CompareElementsByName(ModelElement left, ModelElement right) {
            // Same exact-type rule as properties: GetType equality, not assignability, so a
            // derived element and a base element with equal names give -1.
            if (left.GetType() == right.GetType()) {
                return left.Name.CompareTo(right.Name);
            }
            return -1;
        }
        internal int CountNodes(IList<FacilityNode> list) {
            return list.Count;
        }
        internal FacilityNode GetNodeAt(IList<FacilityNode> list, int index) {
            return list[index];
        }
        internal int CompareNodesByName(FacilityNode left, FacilityNode right) {
            // IsSameTypeAs is tested before the names, so two nodes with equal names still give -1
            // when it is false.
            if (!left.IsSameTypeAs(right)) {
                return -1;
            }
            return left.Name.CompareTo(right.Name);
        }
        internal int CountModelObjects(IList<IExportContext2> list) {
            return list.Count;
        }
        internal IExportContext2 GetModelObjectAt(IList<IExportContext2> list, int index) {
            return list[index];
        }
        /// <summary>
        /// Yields only 0 or -1, so it can pair items that match but cannot order them. Name
        /// equality is decided first, but for links a mismatch of either endpoint's name or of IsSameTypeAs
        /// returns -1 even when the link names agree.
        /// </summary>
        internal int CompareModelObjectsByNameAndEnds(IExportContext2 left, IExportContext2 right) {
            if (!left.IsSameTypeAs(right)) {
                return -1;
            }
            // sameName is worked out before the link checks but only read at the end, after both
            // endpoints have passed.
            bool sameName = left.Name.CompareTo(right.Name) == 0;
            // Only RouteLink pairs get endpoint checks; for any other object the result rests on
            // IsSameTypeAs and the name.
            if (left is RouteLink) {
                RouteLink leftLink = left as RouteLink;
                // right is converted with as and dereferenced unchecked, so when left is a
                // RouteLink right must be one too, and both links need non-null startNode and
                // endNode.
                RouteLink rightLink = right as RouteLink;
                if (leftLink.startNode.Name.CompareTo(rightLink.startNode.Name) != 0 || !leftLink.startNode.IsSameTypeAs(rightLink.startNode)) {
                    return -1;
                }
                // Example: two links both named Conveyor1, each from Source1, one to Server1 and
                // one to Server2; the start test passes, this end test fails on the name and -1 is
                // returned.
                if (leftLink.endNode.Name.CompareTo(rightLink.endNode.Name) != 0 || !leftLink.endNode.IsSameTypeAs(rightLink.endNode)) {
                    return -1;
                }
            }
            if (sameName) {
                return 0;
            }
            return -1;
        }
        internal int CountTransferPoints(IList<ExternalNodeElement> list) {
            return list.Count;
        }
        internal ExternalNodeElement GetTransferPointAt(IList<ExternalNodeElement> list, int index) {
            return list[index];
        }
        internal int CompareTransferPointsById(ExternalNodeElement left, ExternalNodeElement right) {
            // Transfer points are matched by the value of GetId rather than by name, using that
            // value's own CompareTo.
            return left.GetId().CompareTo(right.GetId());
        }
        internal int CountProcesses(List<Definitions.ProcessElement> list) {
            return list.Count;
        }
        internal Definitions.ProcessElement GetProcessAt(List<Definitions.ProcessElement> list, int index) {
            return list[index];
        }
        internal int CompareProcessesAndSyncName(Definitions.ProcessElement left, Definitions.ProcessElement right) {
            // Before comparing Names, this writes right's InstanceName into left when both have
            // the same interfaceProcessIndex other than -1 and the same objectClass: with index 2
            // on both and names P_A and P_B, left becomes P_B. An index of -1 never triggers the
            // copy.
            if (left.interfaceProcessIndex != -1 && left.interfaceProcessIndex == right.interfaceProcessIndex && left.objectClass == right.objectClass && left.InstanceName != right.InstanceName) {
                left.InstanceName = right.InstanceName;
            }
            return left.Name.CompareTo(right.Name);
        }
        internal int CountLookupTables(FunctionTableCollection list) {
            return list.Count;
        }
        internal LookupTable GetLookupTableAt(FunctionTableCollection list, int index) {
            return list[index];
        }
        internal int CompareLookupTablesByName(LookupTable left, LookupTable right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnLookupTablesAligned(FunctionTableCollection list) {
        }
        internal int CountTables(TableCollection list) {
            return list.Count;
        }
        internal BoundTable GetTableAt(TableCollection list, int index) {
            return list[index];
        }
        internal int CompareTablesByName(BoundTable left, BoundTable right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void RenumberTables(TableCollection list) {
            // Finishing the table group renumbers the tables, as the state group renumbers states.
            list.RenumberTables();
        }
        internal int CountChangeoverMatrices(ChangeoverMatrixCollection list) {
            return list.Count;
        }
        internal ChangeoverMatrix GetChangeoverMatrixAt(ChangeoverMatrixCollection list, int index) {
            return list[index];
        }
        internal int CompareChangeoverMatricesByName(ChangeoverMatrix left, ChangeoverMatrix right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnChangeoverMatricesAligned(ChangeoverMatrixCollection list) {
        }
        internal int CountDayPatterns(DayPatternList list) {
            return list.Count;
        }
        internal DayPattern2 GetDayPatternAt(DayPatternList list, int index) {
            return list[index];
        }
        internal int CompareDayPatternsByName(DayPattern2 left, DayPattern2 right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnDayPatternsAligned(DayPatternList list) {
        }
        internal int CountWorkSchedules(ScheduleCollection list) {
            return list.Count;
        }
        internal WorkSchedule GetWorkScheduleAt(ScheduleCollection list, int index) {
            return list[index];
        }
        internal int CompareWorkSchedulesByName(WorkSchedule left, WorkSchedule right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnWorkSchedulesAligned(ScheduleCollection list) {
        }
        internal int CountScheduleExceptions(TableScheduleList list) {
            return list.Count;
        }
        internal TableSchedule GetScheduleExceptionAt(TableScheduleList list, int index) {
            return list[index];
        }
        internal int CompareScheduleExceptionsByName(TableSchedule left, TableSchedule right) {
            return left.Name.CompareTo(right.Name);
        }
        internal void OnScheduleExceptionsAligned(TableScheduleList list) {
        }
        internal ObjectDefinition GetOwnerModel(ObjectInstance instance) {
            // Returns Parent directly; a null instance throws.
            return instance.Parent;
        }
        internal IDisposable BeginDeferredUpdates(ObjectDefinition definition) {
            // A null definition yields null through ?. and the cast keeps it null, which a using
            // statement accepts; a non-null result that is not IDisposable makes the cast throw
            // InvalidCastException.
            return (IDisposable)definition?.GetQueryResult();
        }
        internal bool HasTime(LocationData? location) {
            // Checks only that the nullable holds a value; nothing inside it is read.
            return location.HasValue;
        }
        internal bool IsNotNullRows(PropertyRowCollection rows) {
            return rows != null;
        }
        internal void ConnectLinkEnd(RouteLink link, FacilityNode node) {
            // endNode is set before the link joins the node's InboundLinkList and before
            // RefreshLinks, so the refresh sees the new end. Nothing here takes the link out of an
            // earlier end node's inbound list.
            link.endNode = node;
            node.InboundLinkList.Add(link);
            link.RefreshLinks();
        }
        /// <summary>
        /// Mirror of ConnectLinkEnd for the start node and the outbound list.
        /// </summary>
        internal void ConnectLinkStart(RouteLink link, FacilityNode node) {
            link.startNode = node;
            node.OutboundLinkList.Add(link);
            link.RefreshLinks();
        }
        internal bool HasLinks(FacilityNode node) {
            // True for any positive CountAllLinks; zero gives false.
            return node.CountAllLinks() > 0;
        }
        internal bool HasNonDefaultInputLogic(ExternalNodeElement element) {
            // default(NodeInputLogicType) is the enum's zero value; this and HasDefaultInputLogic
            // are exact complements, so exactly one is true for any element.
            return element.GetInputLogicType() != default(NodeInputLogicType);
        }
        internal bool HasDefaultInputLogic(ExternalNodeElement element) {
            return element.GetInputLogicType() == default(NodeInputLogicType);
        }
        internal ExternalNodeElement GetReferencedTransferPoint(FacilityNode node) {
            return node.ReferencedObject;
        }
        internal ExternalNodeElement GetReferencedTransferPointB(FacilityNode node) {
            // Same body as GetReferencedTransferPoint.
            return node.ReferencedObject;
        }
        internal bool IsNotNode(IExportContext2 context) {
            // A null context counts as not a node, since is yields false for null.
            return !(context is FacilityNode);
        }
        internal int GetLinkOrderKey(IExportContext2 context) {
            // Ascending order by this key puts every RouteLink ahead of other objects: node, link,
            // node becomes link, node, node; among equal keys it adds no order.
            return context is RouteLink ? 0 : 1;
        }
        internal void RefreshPartially(IParentChangeListener listener) {
            // Partial refresh; RefreshFully is the Full counterpart.
            listener.Refresh(RefreshReason.Partial);
        }
        internal string GetChangeText(ChangeDescription change) {
            return change.GetDescription();
        }
        internal bool HasResourceState(ElementRunSpace runSpace) {
            // The static-parent agent test runs before the cast, so such an agent returns false
            // without being cast; any other run space must be an ObjectRunSpace or the cast
            // throws.
            PopulationAgent agent = runSpace as PopulationAgent;
            if (agent != null && agent.IsAgentPopulationStaticParent) {
                return false;
            }
            return ((ObjectRunSpace)runSpace).ResourceState() != null;
        }
        /// <summary>
        /// ResourceState() is dereferenced without a null check. HasResourceState is the test that
        /// makes this call non-null.
        /// </summary>
        internal IReadOnlyList<TimedHold> GetReservations(ElementRunSpace runSpace) {
            return ((ObjectRunSpace)runSpace).ResourceState().Reservations();
        }
        internal ExpressionValue GetHoldNodeValue(TimedHold hold) {
            // The hold node goes through ElementRunSpace and then ExpressionValue; each step is an
            // explicit conversion, as in the other two ...Value projections below.
            return (ExpressionValue)(ElementRunSpace)hold.GetHoldNode();
        }
        internal bool HasResourceStateB(ElementRunSpace runSpace) {
            // Identical body to HasResourceState; it is the guard paired with GetAllocatedItems.
            PopulationAgent agent = runSpace as PopulationAgent;
            if (agent != null && agent.IsAgentPopulationStaticParent) {
                return false;
            }
            return ((ObjectRunSpace)runSpace).ResourceState() != null;
        }
        /// <summary>
        /// Same precondition as GetReservations. HasResourceStateB checks ResourceState() for null.
        /// </summary>
        internal IReadOnlyList<SeizeRecord> GetAllocatedItems(ElementRunSpace runSpace) {
            return ((ObjectRunSpace)runSpace).ResourceState().AllocatedItems();
        }
        /// <summary>
        /// Projects the seizing entity; GetSeizeOriginValue projects the record's origin instead.
        /// </summary>
        internal ExpressionValue GetSeizingEntityValue(SeizeRecord record) {
            return (ExpressionValue)(ElementRunSpace)record.GetEntity();
        }
        /// <summary>
        /// Unlike HasResourceState, this does not require ResourceState(), because GetActiveSeizures
        /// reads ActiveSeizures instead.
        /// </summary>
        internal bool IsNotStaticParent(ElementRunSpace runSpace) {
            PopulationAgent agent = runSpace as PopulationAgent;
            if (agent != null && agent.IsAgentPopulationStaticParent) {
                return false;
            }
            return true;
        }
        internal IReadOnlyList<SeizeRecord> GetActiveSeizures(ElementRunSpace runSpace) {
            // Needs an ObjectRunSpace but no ResourceState; a run space of any other class makes
            // the cast throw.
            return ((ObjectRunSpace)runSpace).ActiveSeizures;
        }
        internal ExpressionValue GetSeizeOriginValue(SeizeRecord record) {
            return (ExpressionValue)(ElementRunSpace)record.GetOrigin();
        }
        internal bool IsIncludedAndNotInUse(Definitions.ProcessElement process) {
            // True only when the process is neither excluded from limits nor in use.
            return !process.IsExcludedFromLimits() && !process.IsInUse();
        }
        internal string GetModelName(ObjectDefinition definition) {
            return definition.Name;
        }
        internal bool IsNotDeprecated(ExpressionFunction function) {
            return !function.IsDeprecated();
        }
        internal string GetFunctionName(ExpressionFunction function) {
            return function.Name;
        }
        internal bool IsNotDotted(string text) {
            // IsNotDotted and IsDotted are exact complements over any non-null text; null throws
            // in both.
            return !text.Contains(".");
        }
        internal bool IsDotted(string text) {
            return text.Contains(".");
        }
        internal string TrimAfterDot(string text) {
            // Keeps the text before the first dot: Server1.Capacity gives Server1 and a.b.c gives
            // a. With no dot IndexOf returns -1 and Remove throws ArgumentOutOfRangeException, so
            // call only when IsDotted is true.
            return text.Remove(text.IndexOf('.'));
        }
        internal bool HasBeginStep(Definitions.ProcessElement process) {
            // int.MaxValue from GetBeginStepIndex counts as no begin step; GetBeginStepIndex below
            // passes that value through unfiltered.
            return process.GetBeginStepIndex() != int.MaxValue;
        }
        internal int GetBeginStepIndex(Definitions.ProcessElement process) {
            return process.GetBeginStepIndex();
        }
        internal string GetProcessName(Definitions.ProcessElement process) {
            return process.Name;
        }
        internal bool HasColorFormat(ResourceLogExpression expression) {
            return expression.DataFormat == ExpressionDataFormat.Color;
        }
        internal bool IsNotNullContext(ITransactionContext context) {
            return context != null;
        }
        internal IDisposable BeginLoadTransaction(ITransactionContext context) {
            // The context is dereferenced, so a null one throws; IsNotNullContext is the test for
            // that case.
            return context.LoadTransaction();
        }
        internal void ApplyPendingChanges(ObjectDefinition definition) {
            definition.RefreshAndUpdate();
        }
        internal void RefreshFully(IParentChangeListener listener) {
            listener.Refresh(RefreshReason.Full);
        }
        internal IDisposable BeginCombinedTransaction(ObjectDefinition definition) {
            // Array elements are evaluated left to right, so SuspendChanges runs before
            // SuspendResets. A null Coordinator or ObjectErrors() result makes the matching
            // element null, and DisposableGroup receives it as is.
            return new DisposableGroup(new IDisposable[] {
                definition.Coordinator?.ObjectErrors()?.SuspendChanges(),
                definition.Coordinator?.ObjectErrors()?.SuspendResets()
            });
        }
        internal void UpdateNameErrorState(ObjectInstance instance) {
            instance.UpdateNameErrorState();
        }
        internal bool IsNotDailyRunFrequency(ImportScript script) {
            // True for every run frequency except PriorToAllTables.
            return script.GetRunFrequency() != RunFrequency.PriorToAllTables;
        }
        internal bool ShouldAutoImport(BoundTable table) {
            return table.ShouldAutoImport();
        }
        internal bool IsNotBoundTable(ITableBindingManager manager) {
            // True for a null manager too, since is yields false for null.
            return !(manager is BoundTable);
        }
        internal void ResetEventReferenceValues(PropertyDefinition property) {
            // Only an ObjectReferenceProperty whose reference mode is Event1 is reset; any other
            // property, null included, passes through untouched.
            ObjectReferenceProperty reference = property as ObjectReferenceProperty;
            if (reference != null && reference.GetReferenceMode() == TableEventKind.Event1) {
                reference.Group.ResetValues(reference);
            }
        }
        internal IDisposable BeginTableUpdate(BoundTable table) {
            // Uses BeginFullUpdate on the table info, not the BeginBulkUpdate used for states and
            // events.
            return table.GetTableInfo().BeginFullUpdate();
        }
        internal bool IsPlainElement(ModelElement element) {
            // ProcessElement and TokenInstance are the Definitions types through the aliases at
            // the top; an element of any of the three kinds is not plain.
            return !(element is ProcessElement) && !(element is TokenInstance) && !(element is IExportContext2);
        }
        internal IIntelligentObject ResolveIntelligentObject(IExportContext2 context) {
            // context.definition must be an ObjectDefinition, since a failed as gives null and
            // reading MyObjectClass then throws; for Fixed the context must be a
            // FixedObjectInstance for the same reason. Otherwise the context itself is returned.
            if ((context.definition as ObjectDefinition).MyObjectClass == ObjectClass.Fixed) {
                return (context as FixedObjectInstance).GetFixedObject();
            }
            return context;
        }
        internal bool IsNodeListType(ObjectList list) {
            return list.ListType == ListType.Node;
        }
        internal string GetListInstanceName(ObjectList list) {
            return list.InstanceName;
        }
        internal string IdentityString(string text) {
            // Returns its argument unchanged, null included.
            return text;
        }
        internal ObjectDefinition CastToModel(IExportContext2 context) {
            // Gives null when the definition is not an ObjectDefinition.
            return context.definition as ObjectDefinition;
        }
        internal bool HasRoutingGroups(ObjectDefinition definition) {
            // Any stops at the first RoutingGroupElement found.
            return definition.Elements.OfType<RoutingGroupElement>().Any();
        }
        internal string GetObjectInstanceName(IExportContext2 context) {
            return context.InstanceName;
        }
        internal IEnumerable<string> GetSortedRoutingGroupNames(IExportContext2 context) {
            InstanceNameFormatter formatter = new InstanceNameFormatter();
            formatter.Owner = context;
            // Elements is read now, but OfType, OrderBy and Select are deferred, so sorting and
            // formatting happen only when the caller enumerates, against the collection's contents
            // at that time.
            IEnumerable<RoutingGroupElement> groups = (formatter.Owner.definition as ObjectDefinition).Elements.OfType<RoutingGroupElement>();
            // SortKeySelector is built from Instance.GetRoutingGroupNameA on first use and stored,
            // so later calls reuse one delegate; names are compared with the default string
            // comparer, and equal InstanceNames keep their order because OrderBy is stable.
            return groups
                .OrderBy(SortKeySelector ?? (SortKeySelector = new Func<RoutingGroupElement, string>(Instance.GetRoutingGroupNameA)))
                .Select(new Func<RoutingGroupElement, string>(formatter.FormatName));
        }
        internal string GetRoutingGroupNameA(RoutingGroupElement group) {
            // GetRoutingGroupNameA, B and C share one body, returning InstanceName.
            return group.InstanceName;
        }
        internal string GetRoutingGroupNameB(RoutingGroupElement group) {
            return group.InstanceName;
        }
        internal string GetRoutingGroupNameC(RoutingGroupElement group) {
            return group.InstanceName;
        }
        internal IScenarioResult ToScenarioResultA(StatisticsReturnValue value) {
            // Relies on StatisticsReturnValue converting implicitly to IScenarioResult;
            // ToScenarioResultB has the same body.
            return value;
        }
        internal IScenarioResult ToScenarioResultB(StatisticsReturnValue value) {
            return value;
        }
        internal void WriteTraceLine(double time, Definitions.TokenRunSpace2 tokenRunSpace, ScopeKind scope, string message) {
            // G17 keeps enough digits to round-trip a double, so 0.1 prints as 0.10000000000000001
            // while 12.5 prints as 12.5.
            string timeText = time.ToString("G17");
            string line;
            if (tokenRunSpace != null) {
                // Each piece of the traced context may be null: owner and process fall back to
                // bracketed text and the entity to No Entity, but a null step name is formatted as
                // an empty string between the quotes.
                ModelStep step = tokenRunSpace.traceInfo;
                ProcessElement process = tokenRunSpace.GetOwner()?.ElementDefinition as ProcessElement;
                TravelingEntity entity = tokenRunSpace.ParentOverride as TravelingEntity;
                IExportContext2 owner = tokenRunSpace.GetOwner()?.ParentRunSpace?.ElementDefinition as IExportContext2;
                string entityNumber = null;
                if (entity != null) {
                    // The entity number is the ordinal of the TravelingEntity after a cast to
                    // ObjectRunSpace.
                    entityNumber = ((ObjectRunSpace)entity).GetOrdinal().ToString();
                }
                string entityText = entityNumber == null ? "No Entity" : string.Format("Entity {0}", entityNumber);
                string ownerName = owner?.InstanceName;
                string processName = process?.InstanceName;
                string stepName = step != null ? step.InstanceName : null;
                // Example: time 12.5, entity ordinal 7, owner Server1, process OnEntered, token 3,
                // step Delay and message done give 12.5 : Entity 7 @ 'Server1' running 'OnEntered'
                // with token 3 at step 'Delay' : done.
                line = string.Format("{0} : {1} @ '{2}' running '{3}' with token {4} at step '{5}' : {6}",
                    timeText,
                    entityText,
                    ownerName ?? "[No object]",
                    processName ?? "[No process]",
                    tokenRunSpace.TokenNumber().ToString(),
                    stepName,
                    message);
            } else {
                // Without a token run space only time and message appear, followed by a trailing
                // space: 12.5 : done with one space after it.
                line = string.Format("{0} : {1} ", timeText, message);
            }
            // Each line goes to the Trace listeners and to standard output.
            Trace.WriteLine(line);
            Console.WriteLine(line);
        }
        internal DirectoryResolver GetPythonScriptsResolver(ServiceContainer services) {
            // The services argument is ignored; the resolver is built from the fixed name
            // PythonScripts and a null second argument.
            return DirectoryResolver.Create("PythonScripts", null);
        }
    }
    /// <summary>
    /// Static fields belong to each closed generic type, so every T and TOther pair has its own
    /// Instance, CountSelector and ItemSelector.
    /// </summary>
    [Serializable]
    private sealed class ListAccessorCache<T, TOther> {
        /// <summary>
        /// Starts null; no member of this class assigns it or ItemSelector.
        /// </summary>
        public static ItemRanker<IList<T>> CountSelector;
        public static ItemLocator<T, IList<T>> ItemSelector;
        public static readonly ListAccessorCache<T, TOther> Instance = new ListAccessorCache<T, TOther>();
        public ListAccessorCache() {
        }
        internal int CountItems(IList<T> list) {
            return list.Count;
        }
        /// <summary>
        /// Same indexed access as the typed Get...At members, for any IList&lt;T&gt;.
        /// </summary>
        internal T GetItemAt(IList<T> list, int index) {
            return list[index];
        }
    }
    private sealed class ChangeClosure {
        /// <summary>
        /// Node must be assigned before InvokeNodeCallback, which passes it to RaiseStateChanged on
        /// the definition it is given.
        /// </summary>
        public BoundTable Node;
        public ChangeClosure() {
        }
        internal void InvokeNodeCallback(ObjectDefinition definition) {
            definition.RaiseStateChanged(Node);
        }
    }
    private sealed class OtherModelFilter {
        public ObjectDefinition Model;
        public OtherModelFilter() {
        }
        internal bool IsOtherModelInState(ObjectDefinition definition) {
            // True only when the relation to Model is Gamma and the definition is not Model
            // itself, so Model is left out even if it relates to itself as Gamma.
            return definition.GetInheritanceRelation(Model) == DefinitionRelation.Gamma && definition != Model;
        }
    }
    private sealed class ExpressionNameFilter {
        public string Prefix;
        public ExpressionNameFilter() {
        }
        internal bool StartsWithPrefix(string text) {
            // Case-insensitive, culture-invariant prefix test; a null Prefix makes StartsWith
            // throw ArgumentNullException.
            return text.StartsWith(Prefix, StringComparison.InvariantCultureIgnoreCase);
        }
        internal string RemovePrefix(string text) {
            // Removes Prefix.Length characters whatever they are, so call it after
            // StartsWithPrefix: with Prefix Model. the text model.Speed becomes Speed, keeping the
            // case of the rest.
            return text.Remove(0, Prefix.Length);
        }
    }
    private sealed class NameMatchFilter {
        public string Pattern;
        public NameMatchFilter() {
        }
        internal bool MatchesPattern(AutoCompleteChoice choice) {
            // Compares each choice's label with Pattern through
            // StringExtensions.IsSameIgnoreCaseAlt.
            return StringExtensions.IsSameIgnoreCaseAlt(choice.GetLabel(), Pattern);
        }
    }
    private sealed class ReferenceCollector {
        public ReferencedObjectCollector Collector;
        public ReferenceCollector() {
        }
        internal void CollectReferences(IParentChangeListener listener) {
            // Collector must be set first; each listener adds its references into that one shared
            // collector.
            listener.CollectReferencedObjects(Collector);
        }
    }
    private sealed class ModelXmlWriter {
        /// <summary>
        /// Writer must be assigned before either Write...Xml method, and Model before
        /// WriteModelStream; WriteModelStream does not use Writer and sends the model's pathManager
        /// to the stream.
        /// </summary>
        public XmlWriter Writer;
        public ObjectDefinition Model;
        public ModelXmlWriter() {
        }
        internal void WriteChangeDescription(ChangeDescription change) {
            change.WriteXml(Writer);
        }
        internal void WriteStringReplacement(StringReplacementChange change) {
            change.WriteXml(Writer);
        }
        internal void WriteModelStream(Stream stream) {
            Model.pathManager.WriteTo(stream);
        }
    }
    private sealed class ProcessXmlWriter {
        public Definitions.ProcessElement Owner;
        public ProcessXmlWriter() {
        }
        internal void WriteOwnerElement(XmlWriter writer, ItemsDocumentWriter documentWriter) {
            // Owner must be set; writer and documentWriter are forwarded unchanged.
            Owner.WriteProcessXml(writer, documentWriter);
        }
    }
    private sealed partial class ElementLoadState {
        /// <summary>
        /// Reader, Model and Parser are set before any Read method runs; several methods read from
        /// the Reader field rather than the reader argument.
        /// </summary>
        public XmlReader Reader;
        public ObjectDefinition Model;
        public XmlReadContext Parser;
        public string ProcessOrder;
        /// <summary>
        /// Each callback field starts null and is filled by its Read method on first use, so one
        /// ElementLoadState builds each delegate once and reuses it.
        /// </summary>
        public Action<Image> ImageCallback;
        public Action<bool> ParseElementFunctionsLastCallback;
        public Action<bool> ParseNonEntityAssociatedObjectCallback;
        public Action<bool> AllowNonStandardNamesCallback;
        public Action<bool> ParseAutoCreatedPropertiesFirstCallback;
        public Action<bool> ParseParentWithFallbackCallback;
        public XmlFormatter.ReadAttributesHandler SelectionElementCallback;
        public Action<bool> BoolCallbackF;
        public Action<string> StringCallback;
        public Func<XmlReader, XmlReadContext, bool> ReaderParseCallback;
        public XmlFormatter.ReadBodyHandler ParserCallback;
        public XmlFormatter.ReadBodyHandler ParseCallbackA;
        public XmlFormatter.ReadAttributesHandler ReaderCallbackB;
        public XmlFormatter.ReadBodyHandler ParseCallbackB;
        public XmlFormatter.ReadBodyHandler ParseCallbackC;
        public Action<string, Stream> StreamCallback;
        public ElementLoadState() {
        }
        internal void ReadChallenge(XmlReader reader) {
            // A missing or empty Challenge attribute leaves protectionChallenge as it was; only a
            // non-empty value replaces it.
            string challenge = Reader.GetAttribute("Challenge");
            if (!string.IsNullOrEmpty(challenge)) {
                Model.protectionChallenge = challenge;
            }
        }
        internal bool ReadContentString(XmlReader reader) {
            // Sets authorName from the current content and always reports success.
            Model.authorName = reader.ReadContentAsString();
            return true;
        }
        internal bool ReadImageData(XmlReader reader) {
            byte[] imageBytes;
            // IconData is set only when bytes come back, while Icon is set through SetImage if
            // ReadImageBytes calls it; the returned flag is ReadImageBytes's own result.
            bool result = XmlFormatter.ReadImageBytes(reader, Parser, out imageBytes, ImageCallback ?? (ImageCallback = new Action<Image>(this.SetImage)));
            if (imageBytes != null) {
                Model.IconData = imageBytes;
            }
            return result;
        }
        internal void SetImage(Image image) {
            Model.Icon = image;
        }
        internal void ReadFlags(XmlReader reader) {
            // Each attribute feeds its own setter, and the names differ:
            // ParseElementFunctionsInExpressionsLast calls SetImported, the next SetValidated,
            // then SetLocked, SetMigrated and SetArchived, in attribute order.
            XmlFormatter.ReadBoolAttribute(reader, "ParseElementFunctionsInExpressionsLast", ParseElementFunctionsLastCallback ?? (ParseElementFunctionsLastCallback = new Action<bool>(this.SetParseElementFunctionsLast)));
            XmlFormatter.ReadBoolAttribute(reader, "ParseNonEntityAssociatedObjectForPropertyReference", ParseNonEntityAssociatedObjectCallback ?? (ParseNonEntityAssociatedObjectCallback = new Action<bool>(this.SetParseNonEntityAssociatedObject)));
            XmlFormatter.ReadBoolAttribute(reader, "AllowInteractiveEntryOfNonStandardElementNames", AllowNonStandardNamesCallback ?? (AllowNonStandardNamesCallback = new Action<bool>(this.SetAllowNonStandardNames)));
            XmlFormatter.ReadBoolAttribute(reader, "ParsePropertiesForObjectTypeForAutoCreatedObjectsFirst", ParseAutoCreatedPropertiesFirstCallback ?? (ParseAutoCreatedPropertiesFirstCallback = new Action<bool>(this.SetParseAutoCreatedPropertiesFirst)));
            XmlFormatter.ReadBoolAttribute(reader, "ParseParentObjectWithFallbackToExpressionParent", ParseParentWithFallbackCallback ?? (ParseParentWithFallbackCallback = new Action<bool>(this.SetParseParentWithFallback)));
        }
        internal void SetParseElementFunctionsLast(bool value) {
            Model.SetImported(value);
        }
        internal void SetParseNonEntityAssociatedObject(bool value) {
            Model.SetValidated(value);
        }
        internal void SetAllowNonStandardNames(bool value) {
            Model.SetLocked(value);
        }
        internal void SetParseAutoCreatedPropertiesFirst(bool value) {
            Model.SetMigrated(value);
        }
        internal void SetParseParentWithFallback(bool value) {
            Model.SetArchived(value);
        }
        internal bool ReadChangeDescription(XmlReader reader) {
            // Reads from the Reader field; a non-null change is appended to changeDescriptions and
            // true returned, while null adds nothing and returns false.
            ChangeDescription change = ChangeDescription.ReadChange(Reader);
            if (change != null) {
                Model.changeDescriptions.Add(change);
                return true;
            }
            return false;
        }
        internal bool ReadStringReplacement(XmlReader reader) {
            // Same pattern as ReadChangeDescription, but the change goes to deferredAssignments.
            StringReplacementChange change = StringReplacementChange.ReadChange(Reader);
            if (change != null) {
                Model.deferredAssignments.Add(change);
                return true;
            }
            return false;
        }
        internal bool ReadUsedObject(XmlReader reader) {
            // Reads a UsedObjectTag element, handing its attributes to ReadSelectionElement; no
            // body handler is given.
            return XmlFormatter.ReadSimpleElement(reader, UsedObjectTag, SelectionElementCallback ?? (SelectionElementCallback = new XmlFormatter.ReadAttributesHandler(this.ReadSelectionElement)), (XmlFormatter.ReadBodyHandler)null);
        }
        internal void ReadSelectionElement(XmlReader reader) {
            FlagHolder holder = new FlagHolder();
            string name = reader.GetAttribute("Name");
            // holder.value stays false unless ReadBoolAttribute calls SetValue with true.
            holder.value = false;
            XmlFormatter.ReadBoolAttribute(reader, "ExplicitSelection", new Action<bool>(holder.SetValue));
            // The definition is looked up by the Name attribute; one the model already holds,
            // judged by GetModelId, is skipped entirely, so a duplicate entry is neither added
            // again nor resolved again.
            ObjectDefinition definition = Parser.FindDefinition(name, Parser, (ProjectInfo)null, false, true);
            if (definition != null && Model.FindById(definition.GetModelId()) == null) {
                // Example: Name Truck with ExplicitSelection true and not yet in the model is
                // added to explicitlySelectedObjects and resolved; without the flag it is only
                // resolved.
                if (holder.value) {
                    Model.explicitlySelectedObjects.Add(definition);
                }
                Model.GetQueryHelper().ResolveDefinition(definition);
            }
        }
    }
}
