/*
 * Defines the Transporter element type. Its schema adds a ride capacity and two cost properties,
 * and its private constructor adds a public ride station whose defaults refer to those properties.
 * One definition per service container is obtained through GetOrAddDefinition. When older model
 * files are loaded, the load overrides rename a property, interface process names, event handlers
 * and expression text to their current forms. Static element functions compute rider counts and
 * loads from a TransporterRunSpace, and the deprecated names forward to the same calculations.
 */
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using PropertyGrid;
using Properties2;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Nodes
{
    /// <summary>Defines the Transporter element type.</summary>
    internal class TransporterDefinition : EntityDefinition
    {
        /// <summary>Assigns the Transporter object class to this element definition.</summary>
        public override ObjectClass MyObjectClass
        {
            get { return ObjectClass.Transporter; }
        }

        /// <summary>
        /// Defines all the necessary schema for the Transporter.
        /// </summary>
        protected override void DefineSchema()
        {
            // The base schema is added first, then the three properties, then the class elements.
            base.DefineSchema();

            // Defaults to a capacity of one rider.
            var initialRideCapacity = new ExpressionProperty("InitialRideCapacity")
            {
                Description = ResourceStrings.TransporterInitialRideCapacityDescription(),
                DisplayName = ResourceStrings.TransporterInitialRideCapacityDisplayName(),
                CategoryName = ResourceStrings.CategoryName_TransportLogic,
                DefaultString = "1",
            };

            var transportCostPerRider = new ExpressionProperty("TransportCostPerRider")
            {
                DisplayName = ResourceStrings.TransporterTransportCostPerRiderDisplayName(),
                Description = ResourceStrings.TransporterTransportCostPerRiderDescription(),
                DefaultString = "0.0",
                CategoryName = ResourceStrings.CategoryName_Financials,
            };
            // Marks the value as an amount of currency; the rate below is set to currency per time
            // unit.
            transportCostPerRider.SetUnitType(NumericProperty.NumericPropertyUnitType.Currency);

            var transportCostRate = new ExpressionProperty("TransportCostRate")
            {
                DisplayName = ResourceStrings.TransporterTransportCostRateDisplayName(),
                Description = ResourceStrings.TransporterTransportCostRateDescription(),
                DefaultString = "0.0",
                CategoryName = ResourceStrings.CategoryName_Financials,
            };
            transportCostRate.SetUnitType(NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);

            GetRootPropertyGroup().Add(initialRideCapacity);
            GetRootPropertyGroup().Add(transportCostPerRider);
            GetRootPropertyGroup().Add(transportCostRate);

            // Runs after the properties have been added.
            DefineObjectClassElements(ObjectClass.Transporter);
        }

        /// <summary>
        /// Creates the Transporter definition with its ride station.
        /// </summary>
        private TransporterDefinition(ModelSession session, ServiceContainer appContext = null) : base(TransporterClassName, session, TransporterClassId, appContext)
        {
            SetDescription(ResourceStrings.TransporterDescription());
            // The station definition is looked up by the name "RideStation" in this definition's
            // context.
            var rideStationDef = AddElement<StationElement>(StationDefinition.FindDefinition("RideStation", Context), ElementScope.Public);
            rideStationDef.Description = ResourceStrings.TransporterRideStationDescription();
            rideStationDef.SetBooleanValue(true);
            // These defaults are expressions that name the properties added in DefineSchema.
            rideStationDef.InitialCapacity().DefaultValue = "InitialRideCapacity";
            rideStationDef.RenegeWaitDuration().DefaultValue = "TransportCostPerRider";
            rideStationDef.RenegeConditionOrProbability().DefaultValue = "TransportCostRate";
        }

        /// <summary>Creates an instance of a model element custom definition object.</summary>
        public override Storage.ObjectDefinition CreateNewBaseClassDefinition()
        {
            return CreateWithContext(Context);
        }

        internal static TransporterDefinition CreateWithContext(ServiceContainer appContext)
        {
            return new TransporterDefinition(null, appContext);
        }

        /// <summary>Gets the Transporter definition of the specified context, creating it when needed.</summary>
        public static TransporterDefinition GetOrAddDefinition(ServiceContainer appContext)
        {
            // Uses the static factory; each container keeps its Transporter definition in Slot23.
            return appContext.GetOrCreateSlot<TransporterDefinition>(ServiceContainer.ServiceSlot.Slot23, factory);
        }

        /// <summary>Transporter constructor used to make copies of the Transporter.</summary>
        public TransporterDefinition(String name, ModelSession session, Storage.ObjectDefinition parentClass, ServiceContainer appContext = null)
            : base(name, session, parentClass, appContext)
        {
        }

        /// <summary>Gets a value that specifies whether or not this object should be implicitly subclassed from its parent.</summary>
        protected override Boolean IsImplicitlySubclassedFrom(Storage.ObjectDefinition def)
        {
            if (base.IsImplicitlySubclassedFrom(def)) { return true; }
            // Besides what the base class accepts, the Entity definition is also treated as an
            // implicit base.
            return def.GetModelId() == EntityDefinition.DefinitionId;
        }

        /// <summary>Gets the base class definition that is implicitly assigned to derived class definitions when created.</summary>
        protected override Storage.ObjectDefinition ImplicitBaseClassCore
        {
            get
            {
                return EntityDefinition.GetOrAddDefinition(Context);
            }
        }

        /// <summary>
        /// Ride Station
        /// </summary>
        public StationElement GetRideStation()
        {
            // Relies on the ride station sitting at index 1 of Elements.
            return (StationElement)Elements[1];
        }

        /// <summary>Creates a transporter instance.</summary>
        /// <param name="name">Name to give the instance.</param>
        public override ObjectInstance CreateInstance(String name)
        {
            return new TransporterElement(this, name, ElementScope.Private);
        }

        /// <summary>Adds the Transporter interface processes.</summary>
        /// <param name="processList">The system supplied list.</param>
        public override void GetInterfaceProcessInformation(ICollection<INamedIndexed> processList)
        {
            base.GetInterfaceProcessInformation(processList);
            // Base processes are added first, then the Transporter interface processes.
            AddProcessInfos(processList, typeof(TransporterInterfaceProcess), ObjectClass.Transporter);
        }

        /// <summary>
        /// Indicates if the specified object type is valid for this object.
        /// </summary>
        public override Boolean IsValidObjectType(ValidObjectType type)
        {
            return (type == ValidObjectType.Transporter) || (base.IsValidObjectType(type));
        }

        /// <summary>
        /// Finds the auto complete choice type for this element.
        /// </summary>
        public override AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get { return AutoCompleteChoiceType.TransporterReference; }
        }

        /// <summary>
        /// Finds the auto complete icon index for this element.
        /// </summary>
        public override ValueKind AutoCompleteChoiceIconIndex
        {
            get { return ValueKind.Value10; }
        }

        /// <summary>
        /// Gets the property to use when re-loading properties from files
        /// </summary>
        /// <param name="propertyName">Name of the property stored in the file.</param>
        /// <param name="loadVersion">Version of the saved file.</param>
        /// <returns>Property definition to use in the new model.</returns>
        public override PropertyDefinition GetPropertyForLoad(String propertyName, XmlReadContext loadVersion)
        {
            // Files of version 49 or lower that store "RideCapacity", in any letter case, load
            // into InitialRideCapacity. A version 40 file with "ridecapacity" is mapped, while a
            // version 50 file falls through to the base.
            if ((loadVersion.GetFileVersion() <= 49) && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RideCapacity"))
            {
                return GetRootPropertyGroup().FindProperty("InitialRideCapacity", FactoryFlag.Flag0);
            }
            return base.GetPropertyForLoad(propertyName, loadVersion);
        }

        /// <summary>
        /// Performs file upgrade of interface process name and property if needed.
        /// </summary>
        /// <param name="loadVersion">Version of the saved file.</param>
        /// <param name="processName">Process name to do fixup on.</param>
        /// <param name="eventHandler">Event handler property string value to do fixup on.</param>
        internal override void DoInterfaceProcessNameFixup(XmlReadContext loadVersion, ref String processName, ref String eventHandler)
        {
            // Each upgrade returns early, so an entry that is fixed up here skips the base class's
            // fixups. Before version 22, the handler "Transporter.OnRiderReservation" is renamed
            // together with its process.
            if (loadVersion.GetFileVersion() < 22 && !String.IsNullOrEmpty(eventHandler) && StringExtensions.IsSameIgnoreCaseAlt(eventHandler, "Transporter.OnRiderReservation"))
            {
                processName = "OnRiderReservationAccepted";
                eventHandler = "Transporter.OnRiderReservationAccepted";
                return;
            }

            // Before version 116, an OnRiderLoaded process with no handler gets the
            // Transporter.OnRiderLoaded handler.
            if (loadVersion.GetFileVersion() < 116 && StringExtensions.IsSameIgnoreCaseAlt(processName, "OnRiderLoaded") && String.IsNullOrEmpty(eventHandler))
            {
                eventHandler = "Transporter.OnRiderLoaded";
                return;
            }

            base.DoInterfaceProcessNameFixup(loadVersion, ref processName, ref eventHandler);
        }

        /// <summary>
        /// Performs file upgrade of property value if needed.
        /// </summary>
        /// <param name="loadVersion">Version of the saved file.</param>
        /// <param name="value">Value to clean on.</param>
        /// <returns>Fixed up value.</returns>
        internal override String GetPropertyValueFixup(XmlReadContext loadVersion, String value)
        {
            if (loadVersion.GetFileVersion() < 22)
            {
                // Replaces OnRiderReservation as a whole word in any letter case, keeping the
                // characters on each side through $1 and $2. "Transporter.OnRiderReservation"
                // becomes "Transporter.OnRiderReservationAccepted", while
                // "OnRiderReservationAccepted" is left alone because a word character follows the
                // match. A match that takes longer than five seconds throws
                // RegexMatchTimeoutException.
                value = Regex.Replace(value, @"(^|[^\w_])(?i:OnRiderReservation)([^\w_]|$)", "$1OnRiderReservationAccepted$2", RegexOptions.None, TimeSpan.FromSeconds(5));
            }
            return base.GetPropertyValueFixup(loadVersion, value);
        }

        [ElementFunction("RideStationLoad")]
        public static double GetRideStationLoad(ElementRunSpace runSpace, ExecutionContext context)
        {
            var transporter = runSpace as TransporterRunSpace;
            // Adds the riders waiting in the queue to the riders on board: 3 waiting and 2 riding
            // give 5.
            return transporter.ShouldReportStatistics().WaitingQueue().NumberInQueue + transporter.totalRiders;
        }

        [ElementFunction("RideStationOverload")]
        public static double GetRideStationOverload(ElementRunSpace runSpace, ExecutionContext context)
        {
            var transporter = runSpace as TransporterRunSpace;
            // Subtracts the capacity resource's Operations value from the load. With 3 waiting, 2
            // riding and 4 operations the result is 1, and it goes negative when capacity is left
            // over.
            return transporter.ShouldReportStatistics().WaitingQueue().NumberInQueue + transporter.totalRiders - transporter.ShouldReportStatistics().CapacityResource().Operations();
        }

        [ElementFunction("NumberRiders")]
        public static double GetNumberRiders(ElementRunSpace runSpace, ExecutionContext context)
        {
            return (runSpace as TransporterRunSpace).ShouldReportStatistics().WaitingQueue().NumberInQueue;
        }

        [ElementFunction("NumberRiders.Loading")]
        public static double GetNumberRidersLoading(ElementRunSpace runSpace, ExecutionContext context)
        {
            return (runSpace as TransporterRunSpace).GetRunContext();
        }

        [ElementFunction("NumberRiders.Unloading")]
        public static double GetNumberRidersUnloading(ElementRunSpace runSpace, ExecutionContext context)
        {
            return (runSpace as TransporterRunSpace).GetNameWithDisplay();
        }

        [DeprecatedElementFunction("RideCapacityRemaining")]
        public static double GetRideCapacityRemaining(ElementRunSpace runSpace, ExecutionContext context)
        {
            return (runSpace as TransporterRunSpace).ShouldReportStatistics().AvailableCapacity();
        }

        [DeprecatedElementFunction("NumberRiders.CanDropoff")]
        public static double GetNumberRidersCanDropoff(ElementRunSpace runSpace, ExecutionContext context)
        {
            var transporter = runSpace as TransporterRunSpace;
            // Returns zero when there is no current node or the entry queue is empty.
            if ((transporter.CurrentNode == null) || (transporter.ShouldReportStatistics().EntryQueue().NumberInQueue == 0)) { return 0; }

            double count = 0;
            using (var riders = transporter.ShouldReportStatistics().EntryQueue().GetItemQueue().CreateEnumerator())
            {
                while (riders.MoveNext())
                {
                    TravelingEntity rider = riders.Current.GetItem();
                    // Reversed riders are skipped. Other riders count when they are bound for the
                    // current node or have no destination.
                    if (!rider.IsReversed())
                    {
                        if ((rider.DestinationNode == transporter.CurrentNode) || (rider.DestinationNode == null))
                        {
                            count++;
                        }
                    }
                }
            }

            return count;
        }

        [DeprecatedElementFunction("NumberRiders.CanPickup")]
        public static double GetNumberRidersCanPickup(ElementRunSpace runSpace, ExecutionContext context)
        {
            var transporter = runSpace as TransporterRunSpace;
            // Returns zero when there is no current node or less than one unit of capacity is
            // free.
            if ((transporter.CurrentNode == null) || (transporter.ShouldReportStatistics().AvailableCapacity() < 1)) { return 0; }

            var list = transporter.CurrentNode.GetRidePickupQueue();
            double count = 0;
            using (var requests = list.GetItemQueue().CreateEnumerator())
            {
                while (requests.MoveNext())
                {
                    // The context is passed on only if it is a TokenRunSpace2; otherwise null is
                    // passed.
                    if (requests.Current.GetItem().CanAcceptPickup(transporter, context as TokenRunSpace2, false))
                    {
                        count++;
                        // Stops once the count reaches the free capacity: with capacity 2 and five
                        // acceptable requests the result is 2.
                        if (count == transporter.ShouldReportStatistics().AvailableCapacity()) { break; }
                    }
                }
            }

            return count;
        }

        [DeprecatedElementFunction("RemainingRideCapacity")]
        public static double GetRemainingRideCapacity(ElementRunSpace runSpace, ExecutionContext context)
        {
            // This and the deprecated names below forward to the current calculations.
            return GetRideCapacityRemaining(runSpace, context);
        }

        [DeprecatedElementFunction("NumberRidersCanDropoff")]
        public static double DeprecatedNumberRidersCanDropoff(ElementRunSpace runSpace, ExecutionContext context)
        {
            return GetNumberRidersCanDropoff(runSpace, context);
        }

        [DeprecatedElementFunction("NumberRidersCanPickup")]
        public static double DeprecatedNumberRidersCanPickup(ElementRunSpace runSpace, ExecutionContext context)
        {
            return GetNumberRidersCanPickup(runSpace, context);
        }

        public static readonly Guid TransporterClassId = new Guid("{34DBE61D-0AD3-4041-A98C-BFE214625925}");
        public static readonly String TransporterClassName = "Transporter";
        /// <summary>
        /// Builds the definition the same way as CreateWithContext and is kept in a static field
        /// for GetOrAddDefinition.
        /// </summary>
        private static readonly Func<ServiceContainer, TransporterDefinition> factory = appContext => new TransporterDefinition(null, appContext);
    }
}
