/*
 * Holds a model definition's element lists and presents them through several collection
 * interfaces. The intelligent-object view puts the model objects first, each resolved to its fixed
 * object when its definition is of the Fixed class, and the facility nodes after them; lookup by
 * name walks that same sequence. Two dictionaries map purpose strings to resource log expressions
 * and to task log expressions. Each dictionary has set/find/enumerate members, a change callback
 * registered through a retrying compare-and-swap loop, a detach/restore pair that returns and
 * accepts an opaque token, and XML write/read methods that share one tag name. Most other members
 * are plain getters and setters over fields, except getExperimentSetup, which builds its value on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalteZa;
using GalteZa.Extensions;


namespace Storage
{
    internal partial class ObjectDefinition : global::Hosting.ElementDefinition, global::GalteZa.IModel, global::GalteZa.IElementObjects, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IElementObject>, global::GalteZa.IDorvetecCollection<global::GalteZa.IElementObject>, global::System.Collections.Generic.IEnumerable<global::GalteZa.IElementObject>, global::System.Collections.IEnumerable, global::GalteZa.IMutableDorvetecCollection<global::GalteZa.IElementObject>, global::GalteZa.IFacility, global::GalteZa.IIntelligentObjects, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IIntelligentObject>, global::GalteZa.IDorvetecCollection<global::GalteZa.IIntelligentObject>, global::System.Collections.Generic.IEnumerable<global::GalteZa.IIntelligentObject>, global::GalteZa.IExperiments, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IDorvetecCollection<global::GalteZa.IExperiment>, global::System.Collections.Generic.IEnumerable<global::GalteZa.IExperiment>, global::GalteZa.INamedMutableDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IMutableDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IRunSetup, global::GalteZa.Extensions.IGenericQuery
    {
        public global::App.Collections.ModelElementList Elements;
        /// <summary>
        /// First part of the combined intelligent-object sequence: indexes 0 to ModelObjects.Count
        /// - 1 address this list, and facility nodes follow after it.
        /// </summary>
        public global::System.Collections.Generic.List<global::Storage.IExportContext2> ModelObjects;
        public global::System.Collections.Generic.List<global::Definitions.ProcessElement> Processes;
        public global::System.Collections.Generic.List<global::Definitions.TokenInstance> transferPointList;
        /// <summary>
        /// Second part of the combined intelligent-object sequence; its entries are reached at
        /// indexes offset by ModelObjects.Count.
        /// </summary>
        public global::System.Collections.Generic.List<global::Nodes.FacilityNode> FacilityNodes;
        public global::System.Collections.Generic.List<global::Nodes.RouteLink> RouteLinks;
        public global::System.Collections.Generic.List<global::Storage.ObjectDefinition> Children;
        public global::Storage.ObjectDefinition ParentFacility;
        public global::Storage.IExportContext2 ActiveElement;
        public global::System.Collections.Generic.List<global::App.Inventory.NetworkElement> Connectors;
        public bool isInitialized;
        /// <summary>
        /// Returned as is by transferPointsList, so changes made through that list act on this
        /// collection.
        /// </summary>
        public readonly global::App.Collections.ExternalNodeCollection Nodes;
        private global::Dorvetec.DorvetecEnums.ViewNetworksMode viewNetworksMode;
        private double modelTime;
        private bool isRunning;
        /// <summary>
        /// Null until the first getExperimentSetup call, which creates it with this definition as
        /// its owner and keeps it for later calls.
        /// </summary>
        private global::Schedules.ScheduleDataSet experimentSetup;
        private global::Constraints.ChangeoverMatrixCollection runSetup;
        private global::Schedules.FunctionTableCollection objectCollection;
        private global::System.Nullable<global::System.DateTime> startTime;
        private global::Properties.ExpressionPickupLog animationSettings;
        /// <summary>
        /// Exposed only through getRandomStreams, which in turn supplies IModel.Plan.
        /// </summary>
        private readonly global::AllocationModel.PlanAdapter randomStreams;
        /// <summary>
        /// Callbacks registered through the AddAllocationChanged overload that takes a string and a
        /// ResourceLogExpression. setTag invokes them with the purpose and the new expression,
        /// which is null when the purpose was removed.
        /// </summary>
        private global::System.Action<string, global::Tables.ResourceLogExpression> nameChanged;
        /// <summary>
        /// Cleared through setSelectedElement by detachElement when the detached expression is the
        /// selected one, and set again by restoreElement.
        /// </summary>
        private global::Tables.ResourceLogExpression selectedElement;
        private global::Properties.ResourceStateLogExpressionList tagCollection;
        private global::AllocationModel.ResourceCapacityLogExpressionList dataCollection;
        private global::PeriodicStatistics.TaskLogExpressionCollection stateCollection;
        /// <summary>
        /// Callbacks registered through the AddAllocationChanged overload that takes a string and a
        /// TaskLogExpression. setState invokes them after each change, passing null for a removal.
        /// </summary>
        private global::System.Action<string, global::LogExpressions.TaskLogExpression> tagChanged;
        /// <summary>
        /// Callbacks registered through the single-argument AddAllocationChanged overload;
        /// setSelectedElement invokes them on every assignment.
        /// </summary>
        private global::System.Action<global::Tables.ResourceLogExpression> selectedElementChanged;
        private global::PeriodicStatistics.MapHeaderBlock statisticsSettings;
        private global::AllocationModel.ResourceInfoLogExpressionList sourceCollection;
        private global::Allocation.ConstraintExpressionList expressionStore;
        private global::ModelHelpers.TransporterLogExpressions resourceSettings;
        private global::PeriodicStatistics.MaterialUsageLogExpressions viewSettings;
        private global::Allocation.InventoryReviewLogExpressions taskSettings;
        private global::PeriodicStatistics.StateObservationExpressions displaySettings;
        private global::PeriodicStatistics.TallyLogExpressionCollection dataTableSettings;
        private global::PeriodicStatistics.PeriodicOutputStatisticLogExpressions chartSettings;
        private global::PeriodicStatistics.PeriodicStateStatisticLogExpressions eventSettings;
        private global::PeriodicStatistics.PeriodicTallyLogExpressions pathCollection;
        private readonly global::ModelElements.ExportLogBase statisticsTable;
        private readonly global::ModelElements.ExportLogBase eventTable;
        private readonly global::ModelElements.ExportLogBase stateTable;
        private readonly global::ModelElements.ExportLogBase counterTable;
        private readonly global::ModelElements.ExportLogBase timerTable;
        private readonly global::ModelElements.ExportLogBase queueTable;
        private readonly global::ModelElements.ExportLogBase resourceTable;
        private readonly global::ModelElements.ExportLogBase entityTable;
        private readonly global::ModelElements.ExportLogBase routeTable;
        private readonly global::ModelElements.ExportLogBase valueTable;
        private readonly global::ModelElements.ExportLogBase flagTable;
        private readonly global::ModelElements.ExportLogBase summaryTable;
        private readonly global::ModelElements.ExportLogBase logTable;
        private readonly global::ModelElements.ExportLogBase metricTable;
        private readonly global::ModelElements.ExportLogBase historyTable;
        private global::Schedules.RateTableCollection behaviorHelper;
        private global::Allocation.NeuralNetworkModelCollection facilityHelper;
        private global::Properties2.NamedListCollection pathSettings;
        private global::Descriptors.TableCollection linkSettings;
        private global::App.Collections.TokenDefinitionCollection bindingHelper;
        private global::App.Collections.ExpressionFunctionList entitySettings;
        private global::PropertyGrid.InputParameterList indexHelper;
        private global::PropertyGrid2.ImporterCollection connectorSettings;
        private global::PropertyGrid2.ExportDataConnectorCollection connectorHelper;
        /// <summary>
        /// Virtual, so a derived definition can report another class. ResolveIntelligentObject
        /// reads this from a model object's definition and treats Fixed differently.
        /// </summary>
        public virtual global::Dorvetec.ObjectClass MyObjectClass
        {
            get
            {
                return Dorvetec.ObjectClass.Object;
            }
        }
        private global::PeriodicStatistics.FileConnectionList collectionHelper;
        private bool isEnabledFlag;
        private int sequenceNumber;
        private global::Support.NestingCounter randomSeedSettings;
        private int createdCount;
        private int completedCount;
        private int startedCount;
        private int stoppedCount;
        private int nestingDepth;
        private global::PropertyGrid.ITransactionContext primaryContext;
        private global::PropertyGrid.ITransactionContext secondaryContext;
        private global::PropertyGrid.ITransactionContext stateC;
        public global::PropertyGrid.ITransactionContext defaultSettings;
        private global::Properties2.ReferenceResolver queryHelper;
        public global::App.Experiments.ModelSession Coordinator;
        public const string AllocationQueueName = "AllocationQueue";
        public const string InitialCapacityName = "InitialCapacity";
        private static readonly global::System.Guid BaseTypeId;
        private static readonly string ReservedName;
        private static readonly global::System.Func<global::Constraints.ServiceContainer, global::Storage.ObjectDefinition> definitionFactory;
        private global::System.Action<global::Properties2.PropertyDefinition, int, global::System.Collections.Generic.Dictionary<global::Bindings.TableRow, global::PropertyGrid.IStringValueSource>> PropertyInsertedHandler;
        private global::System.Action<global::Properties2.PropertyDefinition, int, global::System.Collections.Generic.Dictionary<global::Bindings.TableRow, global::PropertyGrid.IStringValueSource>> PropertyRemovedHandler;
        private global::System.Action<global::Bindings.ContextFlags, int, int> PropertyMovedHandler;
        private global::System.Action<global::ModelElements.ObjectReferenceProperty> ObjectTypeChangedHandler;
        private global::System.Action<global::System.Collections.Generic.List<global::System.IDisposable>> SessionCleanupHandler;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Tables.ResourceLogExpression> elementPublisherA;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Tables.ResourceStateLogExpression> elementPublisherB;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Tables.ResourceCapacityLogExpression> elementPublisherC;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.TaskLogExpression> elementPublisherD;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.IExpressionColumn> elementPublisherE;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::DataTable2.ResourceInfoLogExpression> elementPublisherF;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Experimentation.ConstraintExpression> elementPublisherG;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Tables.TransporterLogExpression> elementPublisherH;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Experimentation.MaterialUsageLogExpression> elementPublisherI;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::Experimentation.InventoryReviewLogExpression> elementPublisherJ;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.StateObservationExpression> elementPublisherK;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.TallyLogExpression> elementPublisherL;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.PeriodicOutputStatisticLogExpression> elementPublisherM;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.PeriodicStateStatisticLogExpression> elementPublisherN;
        public readonly global::PropertyGrid.LogExpressionEventSource<global::LogExpressions.PeriodicTallyLogExpression> elementPublisherO;
        public const string ObjectIdentifier = "Object";
        private global::System.EventHandler Emptied;
        private global::System.EventHandler<global::Storage.ObjectDefinition.NameChangedArgs> nameChangedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ModelChangedArgs> changeHandler;
        private static readonly global::System.Func<global::Constraints.ServiceContainer, global::System.Collections.Generic.Dictionary<global::System.Type, global::System.Type>> typeCacheFactory;
        private bool isDirty;
        private int changeCount;
        private readonly global::Support.NestingCounter BusyGuard;
        private bool refreshPending;
        private global::System.Action<global::System.Action<global::PropertyGrid.IParentChangeListener>> connectionAction;
        private readonly global::Support.NestingCounter listChangeGuard;
        private bool isLocked;
        private readonly global::Support.NestingCounter cacheGuard;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ProcessAddedEventArgs> elementAdded;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ProcessAddedEventArgs> elementRemoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInsertedEventArgs> ElementAdded;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> ElementRemoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> ElementMoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementAddedEventArgs> ObjectsQueried;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> ObjectAdded;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> ObjectRemoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> elementUpdatedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.IntelligentObjectAddedArgs> ObjectConnected;
        private global::System.EventHandler<global::Storage.ObjectDefinition.IntelligentObjectArgs> NodeChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.IntelligentObjectArgs> ModelChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ExperimentAddedArgs> ValueChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ExperimentRemovedArgs> objectRenamedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ExperimentChangedArgs> NodeAdded;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> NodeRemoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResetArgs> LinkAdded;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResetArgs> LinkInserted;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResetArgs> LinkRemoved;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResetArgs> LinkReplaced;
        private global::System.EventHandler<global::Storage.ObjectDefinition.TransferArgs> transferredHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.TransferArgs> departedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ArrivalArgs> arrivedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> enteringHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementInfoBase> exitingHandlers;
        private global::System.Action<global::Storage.IExportContext2> modelAction;
        private global::System.EventHandler<global::Storage.ObjectDefinition.CountArgs> countedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.NoticeArgs> notifiedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ProcessSwapEventArgs> routedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementRemovedEventArgs> itemAddedHandlers;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ElementRemovedEventArgs> itemRemovedHandlers;
        private global::System.Action<global::Tables.BoundTable> elementAction;
        private global::System.Action<global::Tables.BoundTable> elementActionAlt;
        private global::System.Action<global::Tables.BoundTable, string> labelledHandlers;
        private global::System.Action<global::Properties2.PropertyDefinition, global::Tables.BoundTable, int> priorityAction;
        private global::System.Action<global::Properties2.PropertyDefinition, global::Tables.BoundTable> elementMoveAction;
        private global::System.Action<global::Properties2.PropertyDefinition, global::Tables.BoundTable, string> elementRenameAction;
        private global::System.Action<global::Tables.BoundTable, string, string> elementPairAction;
        private global::System.Action<global::Tables.BoundTable, int, int> resizedAction;
        private global::System.Action<global::Descriptors.NamedDataBinding, global::Tables.BoundTable, string> allocationChanged;
        private global::System.Action<global::ModelElements.GridDataImporter, int, int> pointAction;
        private global::System.Action<global::Tables.BoundTable> elementRemoveAction;
        private global::System.Action<global::ValueProviders.TableTarget> connectorAction;
        private global::System.Action<global::ValueProviders.TableTarget> connectorRemoveAction;
        private global::System.Action<global::ModelElements.GridDataImporter> entryStarted;
        private global::System.Action<global::ModelElements.GridDataImporter, string> pointRenameAction;
        private global::System.Action<global::ModelElements.GridDataImporter> entryCompleted;
        private global::System.Action<global::App.Collections.ImporterConfiguration, global::Properties2.ImporterItem, string> eventAction;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResourceChangedArgs> capacityChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.QueueChangedArgs> eventHandlerB;
        private global::System.EventHandler elementsChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.SourceChangedArgs> countChanged;
        private global::System.EventHandler<global::Storage.ObjectDefinition.SourceChangedArgs> eventHandlerD;
        private global::System.EventHandler<global::Storage.ObjectDefinition.SourceChangedArgs> eventHandlerE;
        private global::System.EventHandler<global::Storage.ObjectDefinition.SourceChangedArgs> eventHandlerF;
        private static global::System.Guid[] FirstIdSet;
        private static global::System.Guid[] SecondIdSet;
        private static global::System.Guid[] ThirdIdSet;
        private static readonly int[] indexTable;
        private bool isInitializedFlag;
        private const string ElementsTag = "Elements";
        private const string ProcessesTag = "Processes";
        public const string ObjectsTag = "Objects";
        public const string ExternalTag = "External";
        private const string TransferPointsTag = "TransferPoints";
        private const string TransferPointOverridesTag = "TransferPointOverrides";
        private const string TransferPointOverrideTag = "TransferPointOverride";
        private const string InitialValuesOverridesTag = "TransferPointInitialValuesOverrides";
        private const string InitialValuesOverrideTag = "TransferPointInitialValuesOverride";
        public const string DefinitionTag = "Definition";
        public const string UsedObjectsTag = "UsedObjects";
        public const string UsedObjectTag = "UsedObject";
        private const string ChangeDescriptionsTag = "ChangeDescriptions";
        private const string ChangeStringReplacementsTag = "ChangeStringReplacements";
        /// <summary>
        /// The wrapper and item element names that writeTagsXml and readTagsXml use for the
        /// purpose-to-resource-expression map. The two methods must keep using the same names or
        /// saved entries will not be read back.
        /// </summary>
        private const string ActiveResourceUsageLogExpressionsTag = "ActiveResourceUsageLogExpressions";
        private const string ActiveResourceUsageLogExpressionTag = "ActiveResourceUsageLogExpression";
        /// <summary>
        /// The wrapper and item element names for the purpose-to-task-expression map, shared by
        /// writeStatesXml and readStatesXml.
        /// </summary>
        private const string ActiveTaskLogExpressionsTag = "ActiveTaskLogExpressions";
        private const string ActiveTaskLogExpressionTag = "ActiveTaskLogExpression";
        private const string TableStatesDbStoreTag = "TableStatesDbStore";
        private global::Properties2.IdentifierRegistry modelDocument;
        private global::Storage.ObjectDefinition.ContextScope deferredBinding;
        private global::System.Collections.Generic.List<global::Properties2.PropertyInstance> pendingRecords;
        private int suspendDepth;
        private bool deferredPending;
        private bool isCompiled;
        private global::Storage.ObjectDefinition.Direction compileResult;
        private global::System.EventHandler<global::Storage.ObjectDefinition.PayloadEventArgs> connectedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.PayloadEventArgs> payloadHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.NamedObjectEventArgs> movedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.NamedObjectEventArgs> relinkHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ResultEventArgs> disconnectedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ItemEventArgs> deleteHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.ItemEventArgs> resizedHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.GridObjectEventArgs> copyHandler;
        private global::System.EventHandler<global::Storage.ObjectDefinition.GridObjectEventArgs> linkHandler;
        private global::System.Action<global::Bindings.StateVariableDefinition> tableStateAddedHandler;
        private global::System.Action<global::Bindings.StateVariableDefinition> unlinkHandler;
        private string modelDescription;
        private string displayName;
        private readonly global::ModelHelpers.ModelHelperAddInManager animationLayout;
        private global::System.EventHandler openHandler;
        private global::System.EventHandler refreshHandler;
        private readonly global::Support.NestingCounter constraintSettings;
        private global::Properties.ModelLimitMonitor changeListener;
        private string protectionChallenge;
        private string authorName;
        private bool isUnlocked;
        private readonly global::Calendars.CallbackSource classRegistry;
        private global::System.EventHandler closeHandler;
        private bool isExported;
        private const int defaultPriority = -1;
        internal const global::Dorvetec.Containers.LibraryVisibility defaultVisibility = global::Dorvetec.Containers.LibraryVisibility.Always;
        private global::Dorvetec.Containers.LibraryVisibility libraryVisibility;
        internal const bool hideOnExport = true;
        public const bool showTitle = true;
        public const bool showAxes = true;
        public const bool showLabels = false;
        private bool isEnabled;
        public const bool showGrid = true;
        public const bool showLegend = false;
        private bool isSelected;
        private readonly global::PeriodicStatistics.ComparisonWarningTable graphicsSettings;
        private global::Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode comparisonMode;
        private global::Constraints.ITableStore pathManager;
        private bool isVisible;
        private global::System.Drawing.Image modelImage;
        private byte[] iconData;
        private global::System.EventHandler expressionChanged;
        private string customName;
        private readonly global::Xml.ScriptHostSettings portSettings;
        private readonly global::Xml.ScriptStepCollection conveyorSettings;
        private readonly global::Xml.ScriptContentBuilder libraryWriter;
        private global::Xml.PythonVenv archive;
        private bool isLoading;
        private bool isOpen;
        private global::Localization.ImportScriptCollection propertyBag;
        private global::Xml.ExportScriptCollection eventLog;
        internal global::System.EventHandler<global::Localization.ImportEventArgs> sessionStarted;
        internal global::System.EventHandler<global::Localization.ImportEventArgs> sessionStopped;
        /// <summary>
        /// Returns the ModelObjects list itself, not a copy. Adding or removing through it changes
        /// the intelligent-object count and indexing at once.
        /// </summary>
        public global::System.Collections.Generic.IList<global::Storage.IExportContext2> elementsList()
        {
            return ModelObjects;
        }
        /// <summary>
        /// Returns the FacilityNodes list itself. Changes through it shift which entries the
        /// combined intelligent-object indexes after ModelObjects.Count point to.
        /// </summary>
        public global::System.Collections.Generic.IList<global::Nodes.FacilityNode> objectsList()
        {
            return FacilityNodes;
        }
        public global::System.Collections.Generic.IList<global::ModelElements.ExternalNodeElement> transferPointsList()
        {
            return Nodes;
        }
        /// <summary>
        /// Plain accessor pair over viewNetworksMode. Setting it raises no notification.
        /// </summary>
        public global::Dorvetec.DorvetecEnums.ViewNetworksMode getViewNetworksMode()
        {
            return viewNetworksMode;
        }
        public void setViewNetworksMode(global::Dorvetec.DorvetecEnums.ViewNetworksMode ea)
        {
            viewNetworksMode = ea;
        }
        /// <summary>
        /// Creates the schedule data set on the first call and returns that same instance on every
        /// later call.
        /// </summary>
        public global::Schedules.ScheduleDataSet getExperimentSetup()
        {
            if (experimentSetup == null)
            {
                experimentSetup = new global::Schedules.ScheduleDataSet(this);
            }
            return experimentSetup;
        }
        /// <summary>
        /// Returns the field as held; unlike getExperimentSetup, nothing is created here.
        /// </summary>
        public global::Constraints.ChangeoverMatrixCollection getRunSetup()
        {
            return runSetup;
        }
        public global::Schedules.FunctionTableCollection getObjectCollection()
        {
            return objectCollection;
        }
        /// <summary>
        /// Private source of the object that IModel.Plan exposes.
        /// </summary>
        private global::AllocationModel.PlanAdapter getRandomStreams()
        {
            return randomStreams;
        }
        // The model is its own facility; its tables and plan are the collections it already holds.
        global::GalteZa.ITables global::GalteZa.IModel.Tables => GetScheduleHelper();
        global::GalteZa.IFacility global::GalteZa.IModel.Facility => this;
        global::GalteZa.IPlan global::GalteZa.IModel.Plan => getRandomStreams();
        /// <summary>
        /// Model and facility are the same object, so the intelligent objects reached from either
        /// are the ones this class enumerates.
        /// </summary>
        global::GalteZa.IIntelligentObjects global::GalteZa.IFacility.IntelligentObjects => this;

        // The intelligent objects are the model objects (fixed ones through their fixed object)
        // followed by the facility nodes, in the order IntelligentObjectEnumerator yields them.
        int global::GalteZa.IDorvetecCollection<global::GalteZa.IIntelligentObject>.Count => ModelObjects.Count + FacilityNodes.Count;

        /// <summary>
        /// Each call creates a fresh IntelligentObjectEnumerator over this instance, so separate
        /// foreach loops do not share position.
        /// </summary>
        global::System.Collections.Generic.IEnumerator<global::GalteZa.IIntelligentObject> global::System.Collections.Generic.IEnumerable<global::GalteZa.IIntelligentObject>.GetEnumerator() => new IntelligentObjectEnumerator(this);

        /// <summary>
        /// The intelligent object a model object stands for: itself, or for a model object whose
        /// definition has the Fixed object class, its fixed object (as IntelligentObjectEnumerator
        /// yields them).
        /// </summary>
        private global::GalteZa.IIntelligentObject ResolveIntelligentObject(global::Storage.IExportContext2 modelObject)
        {
            // Uses a direct cast of the model object's definition to ObjectDefinition before
            // reading its class, so the definition has to be an ObjectDefinition for this check to
            // run.
            if (((global::Storage.ObjectDefinition)modelObject.definition).MyObjectClass == global::Dorvetec.ObjectClass.Fixed)
            {
                // Both conversions use as. If the fixed object does not implement
                // IIntelligentObject, the result is null, and the name lookup skips such null
                // entries.
                return (modelObject as global::Textures.FixedObjectInstance).GetFixedObject() as global::GalteZa.IIntelligentObject;
            }
            // For every other class the model object itself is the intelligent object.
            return modelObject;
        }

        /// <summary>
        /// Splits one index range over the two lists. With 3 model objects and 2 facility nodes,
        /// index 2 resolves ModelObjects[2], and index 4 gives FacilityNodes[4 - 3] =
        /// FacilityNodes[1]. Indexes outside 0 to 4 fall through to a List indexer and throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        global::GalteZa.IIntelligentObject global::GalteZa.IDorvetecCollection<global::GalteZa.IIntelligentObject>.this[int index]
            => index < ModelObjects.Count ? ResolveIntelligentObject(ModelObjects[index]) : FacilityNodes[index - ModelObjects.Count];

        global::GalteZa.IIntelligentObject global::GalteZa.INamedDorvetecCollection<global::GalteZa.IIntelligentObject>.this[string name]
        {
            get
            {
                // A null name is rejected with ArgumentNullException and an empty one with
                // ArgumentException. Any other string, including whitespace, goes on to the
                // search.
                if (name == null)
                {
                    throw new global::System.ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new global::System.ArgumentException("name");
                }
                // Names match case-insensitively; the first match wins and a missing name gives null.
                foreach (global::GalteZa.IIntelligentObject intelligentObject in (global::System.Collections.Generic.IEnumerable<global::GalteZa.IIntelligentObject>)this)
                {
                    // string.Compare with ignoreCase true compares using the current culture's
                    // rules. Null entries, such as a fixed object that is not an
                    // IIntelligentObject, are skipped rather than dereferenced.
                    if (intelligentObject != null && string.Compare(intelligentObject.ObjectName, name, true) == 0)
                    {
                        return intelligentObject;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns whatever TryDefer last stored; it is a nullable value, and nothing here gives it
        /// a default.
        /// </summary>
        public global::System.Nullable<global::System.DateTime> getStartTime()
        {
            return startTime;
        }
        /// <summary>
        /// Only assigns the start time that getStartTime returns; a null argument is stored like
        /// any other value.
        /// </summary>
        private void TryDefer(global::System.Nullable<global::System.DateTime> ea)
        {
            startTime = ea;
        }
        public global::Properties.ExpressionPickupLog getAnimationSettings() {
            return animationSettings;
        }
        /// <summary>
        /// Adds a handler without a lock. It reads the current delegate, builds a combined one, and
        /// publishes it with CompareExchange only if the field still holds the value it read. If
        /// another thread changed the field first, CompareExchange returns that newer value, and
        /// the loop retries with it so neither registration is lost.
        /// </summary>
        public void AddAllocationChanged(global::System.Action<string, global::Tables.ResourceLogExpression> ea) {
            global::System.Action<string, global::Tables.ResourceLogExpression> eb = this.nameChanged;
            global::System.Action<string, global::Tables.ResourceLogExpression> ec;
            do {
                ec = eb;
                // Delegate.Combine with a null current value returns ea alone, so the first
                // registration needs no special case.
                global::System.Action<string, global::Tables.ResourceLogExpression> ed = (global::System.Action<string, global::Tables.ResourceLogExpression>)global::System.Delegate.Combine(ec, ea);
                // The loop ends when CompareExchange returns the same delegate the combination was
                // built from, which means this write is the one that landed.
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, global::Tables.ResourceLogExpression>>(ref this.nameChanged, ed, ec);
            } while (eb != ec);
        }
        /// <summary>
        /// Same retry pattern as the matching add. Delegate.Remove drops the last occurrence of ea
        /// from the invocation list, leaves the list unchanged if ea is absent, and yields null
        /// when the last handler goes.
        /// </summary>
        public void RemoveAllocationChanged(global::System.Action<string, global::Tables.ResourceLogExpression> ea) {
            global::System.Action<string, global::Tables.ResourceLogExpression> eb = this.nameChanged;
            global::System.Action<string, global::Tables.ResourceLogExpression> ec;
            do {
                ec = eb;
                global::System.Action<string, global::Tables.ResourceLogExpression> ed = (global::System.Action<string, global::Tables.ResourceLogExpression>)global::System.Delegate.Remove(ec, ea);
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, global::Tables.ResourceLogExpression>>(ref this.nameChanged, ed, ec);
            } while (eb != ec);
        }
        /// <summary>
        /// A null expression removes the purpose key, and any other value adds or replaces it. The
        /// callbacks run in both cases, even when nothing was stored under that purpose. Because
        /// null means removal, this method never stores a null value.
        /// </summary>
        public void setTag(string ea, global::Tables.ResourceLogExpression eb) {
            if (eb == null) {
                tagDictionary.Remove(ea);
            } else {
                tagDictionary[ea] = eb;
            }
            // The null-conditional call reads the delegate field once, so handlers registered or
            // removed during this call do not affect this invocation.
            this.nameChanged?.Invoke(ea, eb);
        }
        /// <summary>
        /// Returns null for a purpose that has no entry.
        /// </summary>
        public global::Tables.ResourceLogExpression findTag(string ea) {
            global::Tables.ResourceLogExpression eb;
            if (this.tagDictionary.TryGetValue(ea, out eb)) {
                return eb;
            }
            return null;
        }
        /// <summary>
        /// The Select is deferred, so the pairs come from the dictionary as it is when the result
        /// is enumerated, not when this method is called.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::System.Tuple<string, global::Tables.ResourceLogExpression>> getTagPairs() {
            return global::System.Linq.Enumerable.Select<global::System.Collections.Generic.KeyValuePair<string, global::Tables.ResourceLogExpression>, global::System.Tuple<string, global::Tables.ResourceLogExpression>>(this.tagDictionary, (ec) => System.Tuple.Create(ec.Key, ec.Value));
        }
        /// <summary>
        /// Writes nothing at all when the map is empty. Otherwise it writes one wrapper element
        /// with one child per entry, carrying Purpose and Name attributes; for example, purpose
        /// "P1" mapped to an expression named "E1" becomes a child with Purpose="P1" and Name="E1".
        /// Only the expression's name is saved, so reading has to find the expression again by that
        /// name.
        /// </summary>
        private void writeTagsXml(global::System.Xml.XmlWriter ea) {
            if (tagDictionary.Count > 0) {
                ea.WriteStartElement(ActiveResourceUsageLogExpressionsTag);
                foreach (var ec in tagDictionary) {
                    ea.WriteStartElement(ActiveResourceUsageLogExpressionTag);
                    global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(ea, "Purpose", ec.Key);
                    // GetExpressionName is called on every stored value, which setTag guarantees
                    // is non-null.
                    global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(ea, "Name", ec.Value.GetExpressionName());
                    ea.WriteEndElement();
                }
                ea.WriteEndElement();
            }
        }
        /// <summary>
        /// Builds a DefinitionXmlLoader bound to this reader and definition, then lets
        /// XmlFormatter.ReadSimpleElement read the wrapper written by writeTagsXml, handing its
        /// body to ReadTag. The returned flag is whatever ReadSimpleElement reports.
        /// </summary>
        private bool readTagsXml(global::System.Xml.XmlReader ea) {
            global::Storage.ObjectDefinition.DefinitionXmlLoader eb = new global::Storage.ObjectDefinition.DefinitionXmlLoader();
            eb.Reader = ea;
            eb.Owner = this;
            return global::Xml.XmlFormatter.ReadSimpleElement(eb.Reader, ActiveResourceUsageLogExpressionsTag, null, new global::Xml.XmlFormatter.ReadBodyHandler(eb.ReadTag));
        }
        public global::Tables.ResourceLogExpression getSelectedElement() {
            return selectedElement;
        }
        /// <summary>
        /// Notifies on every call, even when the same expression is assigned again.
        /// </summary>
        public void setSelectedElement(global::Tables.ResourceLogExpression ea) {
            selectedElement = ea;
            if (selectedElementChanged != null) {
                selectedElementChanged(ea);
            }
        }
        /// <summary>
        /// Same lock-free add as the other overloads, applied to selectedElementChanged. The
        /// overloads differ only in the delegate type they accept.
        /// </summary>
        public void AddAllocationChanged(global::System.Action<global::Tables.ResourceLogExpression> ea) {
            global::System.Action<global::Tables.ResourceLogExpression> eb = this.selectedElementChanged;
            global::System.Action<global::Tables.ResourceLogExpression> ec;
            do {
                ec = eb;
                global::System.Action<global::Tables.ResourceLogExpression> ed = (global::System.Action<global::Tables.ResourceLogExpression>)global::System.Delegate.Combine(ec, ea);
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<global::Tables.ResourceLogExpression>>(ref this.selectedElementChanged, ed, ec);
            } while (eb != ec);
        }
        public void RemoveAllocationChanged(global::System.Action<global::Tables.ResourceLogExpression> ea) {
            global::System.Action<global::Tables.ResourceLogExpression> eb = this.selectedElementChanged;
            global::System.Action<global::Tables.ResourceLogExpression> ec;
            do {
                ec = eb;
                global::System.Action<global::Tables.ResourceLogExpression> ed = (global::System.Action<global::Tables.ResourceLogExpression>)global::System.Delegate.Remove(ec, ea);
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<global::Tables.ResourceLogExpression>>(ref this.selectedElementChanged, ed, ec);
            } while (eb != ec);
        }
        /// <summary>
        /// Removes every trace of ea: it clears the selection if ea is selected and deletes every
        /// purpose key whose value is ea. It returns a Tuple&lt;bool, List&lt;string&gt;&gt; token
        /// that restoreElement uses to undo the change.
        /// </summary>
        internal object detachElement(global::Tables.ResourceLogExpression ea) {
            // Recorded before setSelectedElement runs, because that call replaces the selection
            // and the original state would be lost.
            bool eb = this.selectedElement == ea;
            if (this.selectedElement == ea) {
                setSelectedElement(default(global::Tables.ResourceLogExpression));
            }
            var ec = new System.Collections.Generic.List<string>();
            // ToArray takes a snapshot of the matching keys first, so entries can be removed from
            // the dictionary without changing it during its own enumeration.
            foreach (string ee in (from ef in this.tagDictionary where ef.Value == ea select ef.Key).ToArray()) {
                ec.Add(ee);
                // Removes the key directly rather than through setTag, so the purpose callbacks
                // are not invoked for these removals; only the selection change is announced.
                tagDictionary.Remove(ee);
            }
            // For example, a selected expression held under purposes "A" and "B" yields (true,
            // ["A", "B"]). An unselected, unused one yields (false, []).
            return System.Tuple.Create(eb, ec);
        }
        /// <summary>
        /// A null token does nothing. Otherwise it re-selects ea if it was selected and assigns ea
        /// back to each saved purpose, overwriting any expression placed there in the meantime.
        /// Purpose callbacks are not invoked here either.
        /// </summary>
        internal void restoreElement(global::Tables.ResourceLogExpression ea, object eb) {
            if (eb == null) {
                return;
            }
            // The token is expected to come from detachElement; its first item says whether to
            // restore the selection and its second lists the purposes.
            var ec = eb as Tuple<bool, System.Collections.Generic.List<string>>;
            if ((eb as Tuple<bool, System.Collections.Generic.List<string>>).Item1) {
                setSelectedElement(ea);
            }
            foreach (var ed in ec.Item2)
                tagDictionary[ed] = ea;
        }

        public global::Properties.ResourceStateLogExpressionList getTagCollection() {
            return tagCollection;
        }
        public global::AllocationModel.ResourceCapacityLogExpressionList getDataCollection() {
            return dataCollection;
        }
        public global::PeriodicStatistics.TaskLogExpressionCollection getStateCollection() {
            return stateCollection;
        }
        public void AddAllocationChanged(global::System.Action<string, global::LogExpressions.TaskLogExpression> ea) {
            global::System.Action<string, global::LogExpressions.TaskLogExpression> eb = this.tagChanged;
            global::System.Action<string, global::LogExpressions.TaskLogExpression> ec;
            do {
                ec = eb;
                global::System.Action<string, global::LogExpressions.TaskLogExpression> ed = (global::System.Action<string, global::LogExpressions.TaskLogExpression>)global::System.Delegate.Combine(ec, ea);
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, global::LogExpressions.TaskLogExpression>>(ref this.tagChanged, ed, ec);
            } while (eb != ec);
        }
        public void RemoveAllocationChanged(global::System.Action<string, global::LogExpressions.TaskLogExpression> ea) {
            global::System.Action<string, global::LogExpressions.TaskLogExpression> eb = this.tagChanged;
            global::System.Action<string, global::LogExpressions.TaskLogExpression> ec;
            do {
                ec = eb;
                global::System.Action<string, global::LogExpressions.TaskLogExpression> ed = (global::System.Action<string, global::LogExpressions.TaskLogExpression>)global::System.Delegate.Remove(ec, ea);
                eb = global::System.Threading.Interlocked.CompareExchange<global::System.Action<string, global::LogExpressions.TaskLogExpression>>(ref this.tagChanged, ed, ec);
            } while (eb != ec);
        }
        /// <summary>
        /// Same add, replace or remove rule as setTag, applied to the task expression map, with
        /// tagChanged as the notification.
        /// </summary>
        public void setState(string ea, global::LogExpressions.TaskLogExpression eb) {
            if (eb == null) {
                stateDictionary.Remove(ea);
            } else {
                stateDictionary[ea] = eb;
            }
            this.tagChanged?.Invoke(ea, eb);
        }
        /// <summary>
        /// Returns null when no task expression is stored under that purpose.
        /// </summary>
        public global::LogExpressions.TaskLogExpression findState(string ea) {
            global::LogExpressions.TaskLogExpression eb;
            if (this.stateDictionary.TryGetValue(ea, out eb)) {
                return eb;
            }
            return null;
        }
        /// <summary>
        /// Deferred like getTagPairs; it reflects the task map at the time of enumeration.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::System.Tuple<string, global::LogExpressions.TaskLogExpression>> getStatePairs() {
            return global::System.Linq.Enumerable.Select<global::System.Collections.Generic.KeyValuePair<string, global::LogExpressions.TaskLogExpression>, global::System.Tuple<string, global::LogExpressions.TaskLogExpression>>(this.stateDictionary, (ec) => System.Tuple.Create(ec.Key, ec.Value));
        }
        /// <summary>
        /// Task expressions have no selection, so the token is just the list of purposes that
        /// pointed to ea. It is empty when none did, and the keys go through a snapshot for the
        /// same reason as in detachElement.
        /// </summary>
        internal object detachState(global::LogExpressions.TaskLogExpression ea) {
            var ec = new System.Collections.Generic.List<string>();
            foreach (string eb in (from ef in this.stateDictionary where ef.Value == ea select ef.Key).ToArray()) {
                ec.Add(eb);
                stateDictionary.Remove(eb);
            }
            return ec;
        }
        /// <summary>
        /// Returns immediately for a null token. Otherwise it reassigns ea to every saved purpose
        /// without invoking tagChanged.
        /// </summary>
        internal void restoreState(global::LogExpressions.TaskLogExpression ea, object eb) {
            if (eb == null) {
                return;
            }
            var ec = eb as System.Collections.Generic.List<string>;
            foreach (var ed in ec)
                stateDictionary[ed] = ea;
        }
        /// <summary>
        /// Same layout as writeTagsXml, under the task tag names. An empty map writes nothing, and
        /// only each expression's name is saved.
        /// </summary>
        private void writeStatesXml(global::System.Xml.XmlWriter ea) {
            if (stateDictionary.Count > 0) {
                ea.WriteStartElement(ActiveTaskLogExpressionsTag);
                foreach (var ec in stateDictionary) {
                    ea.WriteStartElement(ActiveTaskLogExpressionTag);
                    global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(ea, "Purpose", ec.Key);
                    global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(ea, "Name", ec.Value.GetExpressionName());
                    ea.WriteEndElement();
                }
                ea.WriteEndElement();
            }
        }
        /// <summary>
        /// Counterpart of writeStatesXml; a SettingsReader bound to this definition handles the
        /// wrapper's body through ReadSettingsElement.
        /// </summary>
        private bool readStatesXml(global::System.Xml.XmlReader ea) {
            global::Storage.ObjectDefinition.SettingsReader eb = new global::Storage.ObjectDefinition.SettingsReader();
            eb.Reader = ea;
            eb.Owner = this;
            return global::Xml.XmlFormatter.ReadSimpleElement(eb.Reader, ActiveTaskLogExpressionsTag, null, new global::Xml.XmlFormatter.ReadBodyHandler(eb.ReadSettingsElement));
        }
        public global::PeriodicStatistics.MapHeaderBlock getStatisticsSettings() {
            return statisticsSettings;
        }
        public global::AllocationModel.ResourceInfoLogExpressionList getSourceCollection() {
            return sourceCollection;
        }
        public global::Allocation.ConstraintExpressionList getExpressionStore() {
            return expressionStore;
        }
        public global::ModelHelpers.TransporterLogExpressions getResourceSettings() {
            return resourceSettings;
        }
        public global::PeriodicStatistics.MaterialUsageLogExpressions getViewSettings() {
            return viewSettings;
        }
        /// <summary>
        /// Like the neighbouring getters, returns the held field without creating it;
        /// getExperimentSetup is the only lazily built accessor here.
        /// </summary>
        public global::Allocation.InventoryReviewLogExpressions getTaskSettings() {
            return taskSettings;
        }
    }
}
