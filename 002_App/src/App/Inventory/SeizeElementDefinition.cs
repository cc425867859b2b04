/*
 * Defines the Operation element's properties and their editor layout, and maps legacy property
 * names when loading older files. It also provides the makespan functions that expressions can
 * call. The constructor builds four root properties: Quantity, MaximumMakespan, an Activities
 * repeat group of activity references, and an ActivityResources repeat group describing each
 * resource to seize. Many ActivityResources fields depend on switch properties such as ObjectType,
 * SelectionGoal, ActivityRange, RequestMove and RecordResourceCost. CreateInstance returns a
 * SeizeElement whose SeizeRunSpace supplies the estimator the makespan functions fall back to.
 */
#region Using directives
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;

using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using Resources2;
using Storage;
using Visuals;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using ListProperty = PropertyGrid.ListProperty;
using NodePropertyDefinition = Definitions.NodePropertyDefinition;
using ProcessElement = Definitions.ProcessElement;
#endregion

namespace App.Inventory
{
    [Dorvetec.Utils.Deprecated]
    class SeizeElementDefinition
        : ElementDefinition
    {
        #region Constructors
        /// <summary>
        /// Registered under the type name Operation. Display names, descriptions and category names
        /// all come from ResourceStrings.
        /// </summary>
        public SeizeElementDefinition( ServiceContainer services )
            :base( "Operation", services )
        {
            this.SetDescription( ResourceStrings.ElementDescriptionOperation );
            ExpressionProperty quantity = new ExpressionProperty("Quantity");
            quantity.DisplayName = ResourceStrings.OperationQuantityDisplayName();
            quantity.Description = ResourceStrings.OperationQuantityDescription();
            quantity.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // Defaults are given as expression text: Quantity defaults to 1, and MaximumMakespan
            // defaults to Infinity with a time unit type.
            quantity.DefaultString = "1";
            ExpressionProperty maximumMakespan = new ExpressionProperty("MaximumMakespan");
            maximumMakespan.Description = ResourceStrings.OperationMaximumMakespanDescription();
            maximumMakespan.DisplayName = ResourceStrings.OperationMaximumMakespanDisplayName();
            maximumMakespan.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            maximumMakespan.DefaultString = "Infinity";
            maximumMakespan.SetUnitType( NumericProperty.NumericPropertyUnitType.Time );
            // Each Activities row holds one optional reference to a BatchActivityElement.
            // SeizeRunSpace reads this reference from column 0 of each row and links the resolved
            // activity to itself.
            RepeatingPropertyDefinition activities = new RepeatingPropertyDefinition("Activities",this);
            activities.DisplayName = ResourceStrings.OperationActivitiesDisplayName();
            activities.Description = ResourceStrings.OperationActivitiesDescription();
            activities.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            activities.RequiredValue = false;
            ElementReferenceProperty activityName = new ElementReferenceProperty("ActivityName", typeof(BatchActivityElement));
            activityName.Description = ResourceStrings.OperationActivityNameDescription();
            activityName.DisplayName = ResourceStrings.OperationActivityNameDisplayName();
            activityName.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // The reference starts empty and is not required, so a row may name no activity;
            // SeizeRunSpace skips such rows.
            activityName.DefaultString = string.Empty;
            activityName.RequiredValue = false;
            activities.Definitions.Add(activityName);
            RepeatingPropertyDefinition activityResources = new RepeatingPropertyDefinition("ActivityResources",this);
            activityResources.Description = ResourceStrings.OperationActivityResourcesDescription();
            activityResources.DisplayName = ResourceStrings.OperationActivityResourcesDisplayName();
            activityResources.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            activityResources.RequiredValue = false;
            // ActivityResources rows get their own basic and advanced groups, and only the basic
            // one starts expanded. Each field below joins a group through its CategoryName.
            PropertyGroup basicCategory = new PropertyGroup();
            basicCategory.Name = ResourceStrings.CategoryName_BasicLogic;
            basicCategory.InitiallyExpanded = true;
            PropertyGroup advancedCategory = new PropertyGroup();
            advancedCategory.Name = ResourceStrings.CategoryName_AdvancedOptions;
            advancedCategory.InitiallyExpanded = false;
            activityResources.Definitions.AddGroup(basicCategory);
            activityResources.Definitions.AddGroup(advancedCategory);
            EnumProperty objectType = new EnumProperty("ObjectType", typeof(ObjectSeizeType));
            // ObjectType drives several switches below. ObjectName uses switch value 0,
            // ObjectListName uses 1, and NumberOfObjects and SelectionGoal use 2 with the NotZero
            // condition.
            objectType.DefaultString = ObjectSeizeType.Object.ToString();
            objectType.Description = ResourceStrings.OperationObjectTypeDescription();
            objectType.DisplayName = ResourceStrings.OperationObjectTypeDisplayName();
            objectType.CategoryName = basicCategory.Name;
            ObjectReferenceProperty objectName = new ObjectReferenceProperty("ObjectName");
            objectName.Description = ResourceStrings.OperationObjectNameDescription();
            objectName.DisplayName = ResourceStrings.OperationObjectNameDisplayName();
            // ObjectName and ObjectListName both start empty and are optional; each is tied to
            // ObjectType through its own switch value.
            objectName.DefaultString = string.Empty;
            ((PropertyDefinition)objectName).SwitchProperty = objectType;
            objectName.SetSwitchValue(0.0);
            objectName.RequiredValue = false;
            objectName.CategoryName = basicCategory.Name;
            ListProperty objectListName = new ListProperty("ObjectListName", ListType.Object);
            objectListName.Description = ResourceStrings.OperationObjectListNameDescription();
            objectListName.DisplayName = ResourceStrings.OperationObjectListNameDisplayName();
            objectListName.DefaultString = string.Empty;
            objectListName.CategoryName = basicCategory.Name;
            ((PropertyDefinition)objectListName).SwitchProperty = objectType;
            objectListName.SetSwitchValue(1.0);
            objectListName.RequiredValue = false;
            ExpressionProperty numberOfObjects = new ExpressionProperty("NumberOfObjects");
            numberOfObjects.DisplayName = ResourceStrings.OperationNumberOfObjectsDisplayName();
            numberOfObjects.Description = ResourceStrings.OperationNumberOfObjectsDescription();
            numberOfObjects.DefaultString = "1";
            numberOfObjects.CategoryName = advancedCategory.Name;
            ((PropertyDefinition)numberOfObjects).SwitchProperty = objectType;
            ((PropertyDefinition)numberOfObjects).SetSwitchValue(2.0);
            numberOfObjects.SwitchNumericCondition = SwitchNumericConditions.NotZero;
            // UnitsPerObject defaults to 1 and, unlike NumberOfObjects, has no switch, so it
            // applies whatever ObjectType holds.
            ExpressionProperty unitsPerObject = new ExpressionProperty("UnitsPerObject");
            unitsPerObject.DisplayName = ResourceStrings.OperationUnitsPerObjectDisplayName();
            unitsPerObject.Description = ResourceStrings.OperationUnitsPerObjectDescription();
            unitsPerObject.DefaultString = "1";
            unitsPerObject.CategoryName = advancedCategory.Name;
            EnumProperty selectionGoal = new EnumProperty("SelectionGoal", typeof(SeizeSelectionGoal));
            selectionGoal.DisplayName = ResourceStrings.OperationSelectionGoalDisplayName();
            selectionGoal.Description = ResourceStrings.OperationSelectionGoalDescription();
            // SelectionGoal defaults to Order and is the parent of SelectionExpression.
            selectionGoal.DefaultString = SeizeSelectionGoal.Order.ToString();
            selectionGoal.CategoryName = basicCategory.Name;
            ((PropertyDefinition)selectionGoal).SwitchProperty = objectType;
            ((PropertyDefinition)selectionGoal).SetSwitchValue(2.0);
            selectionGoal.SwitchNumericCondition = SwitchNumericConditions.NotZero;
            ExpressionProperty selectionExpression = new ExpressionProperty("SelectionExpression");
            selectionExpression.Description = ResourceStrings.OperationSelectionExpressionDescription();
            selectionExpression.DisplayName = ResourceStrings.OperationSelectionExpressionDisplayName();
            // The default expression reads the candidate object's remaining capacity.
            selectionExpression.DefaultString = "Candidate.Object.Capacity.Remaining";
            selectionExpression.ParentProperty = selectionGoal;
            selectionExpression.SupportForeignStates = true;
            selectionExpression.RequiredValue = false;
            // SelectionExpression and SelectionCondition both refuse infinity and both accept
            // foreign states.
            selectionExpression.SetInfinityAllowed(false);
            ((PropertyDefinition)selectionExpression).SwitchProperty = selectionGoal;
            // The switch value is the two enum names joined by a comma, giving the text
            // Largest,Smallest, together with the False condition.
            selectionExpression.SwitchValue = SeizeSelectionGoal.Largest + "," + SeizeSelectionGoal.Smallest;
            selectionExpression.SwitchNumericCondition = SwitchNumericConditions.False;
            ExpressionProperty selectionCondition = new ExpressionProperty("SelectionCondition");
            selectionCondition.Description = ResourceStrings.OperationSelectionConditionDescription();
            selectionCondition.DisplayName = ResourceStrings.OperationSelectionConditionDisplayName();
            // SelectionCondition is empty by default and optional, and it has no switch.
            selectionCondition.DefaultString = string.Empty;
            selectionCondition.CategoryName = advancedCategory.Name;
            selectionCondition.SupportForeignStates = true;
            selectionCondition.RequiredValue = false;
            selectionCondition.SetInfinityAllowed(false);
            ElementReferenceProperty onSeizedProcess = new ElementReferenceProperty("OnSeizedProcess", typeof(ProcessElement));
            onSeizedProcess.DisplayName = ResourceStrings.OperationOnSeizedProcessDisplayName();
            onSeizedProcess.Description = ResourceStrings.OperationOnSeizedProcessDescription();
            onSeizedProcess.DefaultString = string.Empty;
            onSeizedProcess.CategoryName = advancedCategory.Name;
            onSeizedProcess.RequiredValue = false;
            // Neither the OnSeized process nor the OnReleased process takes input arguments or
            // returns values.
            onSeizedProcess.allowProcessInputArguments = false;
            onSeizedProcess.allowProcessReturnValues = false;
            ElementReferenceProperty onReleasedProcess = new ElementReferenceProperty("OnReleasedProcess", typeof(ProcessElement));
            onReleasedProcess.DisplayName = ResourceStrings.OperationOnReleasedProcessDisplayName();
            onReleasedProcess.Description = ResourceStrings.OperationOnReleasedProcessDescription();
            onReleasedProcess.DefaultString = string.Empty;
            onReleasedProcess.CategoryName = advancedCategory.Name;
            onReleasedProcess.RequiredValue = false;
            onReleasedProcess.allowProcessInputArguments = false;
            onReleasedProcess.allowProcessReturnValues = false;
            EnumProperty activityRange = new EnumProperty("ActivityRange", typeof(ActivityRange));
            activityRange.DisplayName = ResourceStrings.OperationActivityRangeDisplayName();
            activityRange.Description = ResourceStrings.OperationActivityRangeDescription();
            // ActivityRange defaults to Current. ActivityIndex defaults to 1 and is its child,
            // switched at value 0 with NotZero.
            activityRange.DefaultString = ActivityRange.Current.ToString();
            activityRange.CategoryName = basicCategory.Name;
            NumericProperty activityIndex = new NumericProperty("ActivityIndex", NumericDataType.Integer );
            activityIndex.DisplayName = ResourceStrings.OperationActivityIndexDisplayName();
            activityIndex.Description = ResourceStrings.OperationActivityIndexDescription();
            activityIndex.DefaultString = "1";
            activityIndex.ParentProperty = activityRange;
            ((PropertyDefinition)activityIndex).SwitchProperty = activityRange;
            ((PropertyDefinition)activityIndex).SetSwitchValue(0.0);
            activityIndex.SwitchNumericCondition = SwitchNumericConditions.NotZero;
            EnumProperty requestMove = new EnumProperty("RequestMove", typeof(SeizeRequestVisitType));
            requestMove.DisplayName = ResourceStrings.OperationRequestMoveDisplayName();
            requestMove.Description = ResourceStrings.OperationRequestMoveDescription();
            // RequestMove defaults to Yes. It is the parent of DestinationNode, switched at value
            // 1, and of MovePriority, switched at value 0 with NotZero.
            requestMove.DefaultString = SeizeRequestVisitType.Yes.ToString();
            requestMove.CategoryName = basicCategory.Name;
            NodePropertyDefinition destinationNode = new NodePropertyDefinition("DestinationNode");
            destinationNode.DisplayName = ResourceStrings.OperationDestinationNodeDisplayName();
            destinationNode.Description = ResourceStrings.OperationDestinationNodeDescription();
            destinationNode.DefaultString = string.Empty;
            destinationNode.ParentProperty = requestMove;
            ((PropertyDefinition)destinationNode).SwitchProperty = requestMove;
            destinationNode.SetSwitchValue(1.0);
            destinationNode.RequiredValue = false;
            ExpressionProperty movePriority = new ExpressionProperty("MovePriority");
            movePriority.DisplayName = ResourceStrings.OperationMovePriorityDisplayName();
            movePriority.Description = ResourceStrings.OperationMovePriorityDescription();
            movePriority.DefaultString = string.Empty;
            movePriority.ParentProperty = requestMove;
            ((PropertyDefinition)movePriority).SwitchProperty = requestMove;
            ((PropertyDefinition)movePriority).SetSwitchValue(0.0);
            movePriority.SwitchNumericCondition = SwitchNumericConditions.NotZero;
            movePriority.RequiredValue = false;
            EnumProperty recordResourceCost = new EnumProperty("RecordResourceCost", typeof(BooleanType));
            recordResourceCost.DisplayName = ResourceStrings.OperationRecordResourceCostDisplayName();
            recordResourceCost.Description = ResourceStrings.OperationRecordResourceCostDescription();
            // RecordResourceCost defaults to True. PerUseCostAccrualMethod, which defaults to
            // StartWaiting, is its child, switched at value 1 with the False condition.
            recordResourceCost.DefaultString = BooleanType.True.ToString();
            recordResourceCost.CategoryName = advancedCategory.Name;
            EnumProperty perUseCostAccrualMethod = new EnumProperty("PerUseCostAccrualMethod", typeof(SeizePerUseCostAccrualMethod));
            perUseCostAccrualMethod.DisplayName = ResourceStrings.OperationPerUseCostAccrualMethodDisplayName();
            perUseCostAccrualMethod.Description = ResourceStrings.OperationPerUseCostAccrualMethodDescription();
            perUseCostAccrualMethod.DefaultString = SeizePerUseCostAccrualMethod.StartWaiting.ToString();
            perUseCostAccrualMethod.ParentProperty = recordResourceCost;
            ((PropertyDefinition)perUseCostAccrualMethod).SwitchProperty = recordResourceCost;
            ((PropertyDefinition)perUseCostAccrualMethod).SetSwitchValue(1.0);
            perUseCostAccrualMethod.SwitchNumericCondition = SwitchNumericConditions.False;
            // The seventeen row fields are added only after all of their switches and parents are
            // set.
            activityResources.Definitions.Add(objectType);
            activityResources.Definitions.Add(objectName);
            activityResources.Definitions.Add(objectListName);
            activityResources.Definitions.Add(numberOfObjects);
            activityResources.Definitions.Add(unitsPerObject);
            activityResources.Definitions.Add(selectionGoal);
            activityResources.Definitions.Add(selectionExpression);
            activityResources.Definitions.Add(selectionCondition);
            activityResources.Definitions.Add(onSeizedProcess);
            activityResources.Definitions.Add(onReleasedProcess);
            activityResources.Definitions.Add(activityRange);
            activityResources.Definitions.Add(activityIndex);
            activityResources.Definitions.Add(requestMove);
            activityResources.Definitions.Add(destinationNode);
            activityResources.Definitions.Add(movePriority);
            activityResources.Definitions.Add(recordResourceCost);
            activityResources.Definitions.Add(perUseCostAccrualMethod);
            // The root order Quantity, MaximumMakespan, Activities, ActivityResources is the order
            // in which SeizeElement.BindPropertyInstanceReferences reads them. Reordering these
            // calls breaks those casts.
            this.GetRootPropertyGroup().Add(quantity);
            this.GetRootPropertyGroup().Add(maximumMakespan);
            this.GetRootPropertyGroup().Add(activities);
            this.GetRootPropertyGroup().Add(activityResources);
        }
        #endregion

        #region Dorvetec Interface Methods

        /// <summary>
        /// New instances are SeizeElements with private scope.
        /// </summary>
        public override ObjectInstance CreateInstance(string name )
        {
            return new SeizeElement(this, name, ElementScope.Private );
        }

        /// <summary>
        /// Takes the cached definition for this type and creates a fresh instance with the given
        /// name. The cast holds because CreateInstance returns a SeizeElement.
        /// </summary>
        public static SeizeElement FindDefinition( string name, ServiceContainer services )
        {
            return (SeizeElement)ElementDefinition.GetCachedDefinition( typeof(SeizeElementDefinition), services).CreateInstance( name );
        }

        /// <summary>
        /// These types match the instance CreateInstance builds and the run space that
        /// SeizeElement.CreateElementRunSpace creates.
        /// </summary>
        public override Type ElementType
        {
            get{ return typeof(SeizeElement); }
        }

        public override Type RunSpaceType
        {
            get{ return typeof(SeizeRunSpace); }
        }

        /// <summary>
        /// Maps property names saved by older file versions onto current fields inside
        /// ActivityResources, comparing names with IsSameIgnoreCaseAlt. Any name that is not
        /// remapped goes to the base lookup. For example, RequestVisit in a version 16 file loads
        /// into RequestMove, while the same name in a version 17 file goes to the base.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad( string name, XmlReadContext context )
        {

            if (context.GetFileVersion() < 17)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "RequestVisit"))
                {
                    // Each remap looks the current field up inside the ActivityResources repeat
                    // group, not at the root.
                    return (this.GetRootPropertyGroup().FindProperty("ActivityResources", FactoryFlag.Flag0) as RepeatingPropertyDefinition).Definitions.FindProperty("RequestMove", FactoryFlag.Flag0);
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "VisitPriority"))
                {
                    return (this.GetRootPropertyGroup().FindProperty("ActivityResources", FactoryFlag.Flag0) as RepeatingPropertyDefinition).Definitions.FindProperty("MovePriority", FactoryFlag.Flag0);
                }
            }
            // NodeName maps to DestinationNode for versions below 20, so version 19 is remapped
            // and version 20 is not.
            if (context.GetFileVersion() < 20 && StringExtensions.IsSameIgnoreCaseAlt(name, "NodeName"))
            {
                return (this.GetRootPropertyGroup().FindProperty("ActivityResources", FactoryFlag.Flag0) as RepeatingPropertyDefinition).Definitions.FindProperty("DestinationNode", FactoryFlag.Flag0);
            }
            // AccrueUsageCosts maps to RecordResourceCost for versions below 138.
            if (context.GetFileVersion() < 138 && StringExtensions.IsSameIgnoreCaseAlt(name, "AccrueUsageCosts"))
            {
                return (this.GetRootPropertyGroup().FindProperty("ActivityResources", FactoryFlag.Flag0) as RepeatingPropertyDefinition).Definitions.FindProperty("RecordResourceCost", FactoryFlag.Flag0);
            }
            return base.GetPropertyForLoad( name, context );

        }

        [Dorvetec.Containers.ElementFunction("EstimatedMakespanFor", new string[] { "entity" }, UnitType = UnitType.Time)]
        public static double EstimatedMakespanFor( ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] arguments )
        {
            // The run space is cast directly, so this function must be called on a SeizeRunSpace.
            SeizeRunSpace seizeRunSpace = (SeizeRunSpace) runSpace;
            TravelingEntity entity = arguments[0].GetElement() as TravelingEntity;
            if( entity != null )
            {
                // If the entity's traveler state has this operation as its run context, that state
                // computes the duration. Otherwise the operation's shared estimator computes it
                // for the entity.
                if( null != entity.GetTravelerState() && object.ReferenceEquals( entity.GetTravelerState().GetRunContext(), seizeRunSpace) )
                {
                    return entity.GetTravelerState().ComputeDurationAll( entity, true );
                }
                else
                {
                    return seizeRunSpace.GetMakespanEstimator().ComputeDurationAll(entity, true);
                }
            }
            return double.NaN;
        }

        [Dorvetec.Containers.DeprecatedElementFunction("EstimatedMakespan", new string[] { "considerSchedule" }, UnitType = UnitType.Time)]
        public static double EstimatedMakespan( ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] arguments )
        {
            SeizeRunSpace seizeRunSpace = runSpace as SeizeRunSpace;
            TravelingEntity entity = null;
            if( null != context )
            {
                entity = context.AssociatedObjectRunSpace as TravelingEntity;
            }
            if( null == entity )
            {
                return 0.0;
            }
            // considerSchedule is true only for an argument above zero: 1 gives true, while 0 or
            // -1 give false.
            bool considerSchedule = arguments[0] > (ExpressionValue)0.0;
            if( null != entity.GetTravelerState() && object.ReferenceEquals( entity.GetTravelerState().GetRunContext(), seizeRunSpace) )
            {
                return entity.GetTravelerState().ComputeDurationAll( entity, considerSchedule );
            }
            else
            {
                return seizeRunSpace.GetMakespanEstimator().ComputeDurationAll(entity, considerSchedule);
            }
        }

        [Dorvetec.Containers.DeprecatedElementFunction("EstimatedMakespanOfActivity", new string[] { "activityIndex", "considerSchedule" }, UnitType = UnitType.Time)]
        public static double EstimatedMakespanOfActivity( ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] arguments )
        {
            SeizeRunSpace seizeRunSpace = runSpace as SeizeRunSpace;
            TravelingEntity entity = null;
            if( null != context )
            {
                entity = context.AssociatedObjectRunSpace as TravelingEntity;
            }
            if( null == entity )
            {
                return 0.0;
            }
            bool considerSchedule = arguments[1] > (ExpressionValue)0.0;
            if( null != entity.GetTravelerState() && object.ReferenceEquals( entity.GetTravelerState().GetRunContext(), seizeRunSpace) )
            {
                return entity.GetTravelerState().ComputeDurationRange( entity, considerSchedule, (int)(double) arguments[0], (int)(double) arguments[0] );
            }
            else
            {
                return seizeRunSpace.GetMakespanEstimator().ComputeDurationRange(entity, considerSchedule, (int)(double) arguments[0], (int)(double) arguments[0]);
            }
        }

        #endregion
    }
}
