#pragma warning disable 1591

namespace Localization {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ResourceStrings {

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeNumberTravelersDescription() {
            return Manager.GetString("Node_NumberTravelers_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeNumberTravelersRoutingInDescription() {
            return Manager.GetString("Node_NumberTravelers_RoutingIn_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeNumberTravelersRoutingInToEnterAssociatedObjectDescription() {
            return Manager.GetString("Node_NumberTravelers_RoutingInToEnterAssociatedObject_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkNameDescription() {
            return Manager.GetString("Node_OutboundLinkName_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkNameDisplayName() {
            return Manager.GetString("Node_OutboundLinkName_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkPreferenceDescription() {
            return Manager.GetString("Node_OutboundLinkPreference_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkPreferenceDisplayName() {
            return Manager.GetString("Node_OutboundLinkPreference_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkRandomNumberStreamDescription() {
            return Manager.GetString("Node_OutboundLinkRandomNumberStream_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkRandomNumberStreamDisplayName() {
            return Manager.GetString("Node_OutboundLinkRandomNumberStream_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkRuleDescription() {
            return Manager.GetString("Node_OutboundLinkRule_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinkRuleDisplayName() {
            return Manager.GetString("Node_OutboundLinkRule_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksContainsDescription() {
            return Manager.GetString("Node_OutboundLinks_Contains_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksDescription() {
            return Manager.GetString("Node_OutboundLinks_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksFirstItemDescription() {
            return Manager.GetString("Node_OutboundLinks_FirstItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksIndexOfItemDescription() {
            return Manager.GetString("Node_OutboundLinks_IndexOfItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksItemAtIndexDescription() {
            return Manager.GetString("Node_OutboundLinks_ItemAtIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksLastItemDescription() {
            return Manager.GetString("Node_OutboundLinks_LastItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksNumberItemsDescription() {
            return Manager.GetString("Node_OutboundLinks_NumberItems_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundLinksSelectItemForDescription() {
            return Manager.GetString("Node_OutboundLinks_SelectItemFor_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundTravelModeDescription() {
            return Manager.GetString("Node_OutboundTravelMode_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutboundTravelModeDisplayName() {
            return Manager.GetString("Node_OutboundTravelMode_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutputFlowControlModeDescription() {
            return Manager.GetString("Node_OutputFlowControlMode_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeOutputFlowControlModeDisplayName() {
            return Manager.GetString("Node_OutputFlowControlMode_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeParkingStationDescription() {
            return Manager.GetString("Node_ParkingStation_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeRidePickupQueueDescription() {
            return Manager.GetString("Node_RidePickupQueue_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeSequenceExpectedOperationTimeDescription() {
            return Manager.GetString("Node_SequenceExpectedOperationTime_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeSequenceExpectedOperationTimeDisplayName() {
            return Manager.GetString("Node_SequenceExpectedOperationTime_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeClassPropertyClassDescription() {
            return Manager.GetString("NodeClassProperty_ClassDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeClassPropertyClassName() {
            return Manager.GetString("NodeClassProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeListPropertyClassDescription() {
            return Manager.GetString("NodeListProperty_ClassDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodeListPropertyClassName() {
            return Manager.GetString("NodeListProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static global::System.Drawing.Bitmap NodeModelLargeImage() {
            object obj = Manager.GetObject("NodeModelLarge", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodePropertyClassDescription() {
            return Manager.GetString("NodeProperty_ClassDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NodePropertyClassName() {
            return Manager.GetString("NodeProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NoScenariosSubmittedMessage() {
            return Manager.GetString("NoScenariosSubmittedMessage", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyMessageContentDescription() {
            return Manager.GetString("Notify_MessageContent_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyMessageContentDisplayName() {
            return Manager.GetString("Notify_MessageContent_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyMessageHeadingDescription() {
            return Manager.GetString("Notify_MessageHeading_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyMessageHeadingDisplayName() {
            return Manager.GetString("Notify_MessageHeading_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyNotificationTypeDescription() {
            return Manager.GetString("Notify_NotificationType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyNotificationTypeDisplayName() {
            return Manager.GetString("Notify_NotificationType_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyNotifyConditionDescription() {
            return Manager.GetString("Notify_NotifyCondition_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyNotifyConditionDisplayName() {
            return Manager.GetString("Notify_NotifyCondition_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintConstrainingObjectOrElementDescription() {
            return Manager.GetString("NotifyConstraint_ConstrainingObjectOrElement_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintConstrainingObjectOrElementDisplayName() {
            return Manager.GetString("NotifyConstraint_ConstrainingObjectOrElement_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintConstraintTypeDescription() {
            return Manager.GetString("NotifyConstraint_ConstraintType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintConstraintTypeDisplayName() {
            return Manager.GetString("NotifyConstraint_ConstraintType_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintEntityObjectDescription() {
            return Manager.GetString("NotifyConstraint_EntityObject_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintEntityObjectDisplayName() {
            return Manager.GetString("NotifyConstraint_EntityObject_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintEntityTypeDescription() {
            return Manager.GetString("NotifyConstraint_EntityType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintEntityTypeDisplayName() {
            return Manager.GetString("NotifyConstraint_EntityType_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintNotificationTypeDescription() {
            return Manager.GetString("NotifyConstraint_NotificationType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NotifyConstraintNotificationTypeDisplayName() {
            return Manager.GetString("NotifyConstraint_NotificationType_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NumericDataFormatDescription() {
            return Manager.GetString("NumericDataFormatDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NumericDataFormatName() {
            return Manager.GetString("NumericDataFormatName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NumericPropertyClassName() {
            return Manager.GetString("NumericProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string NumericPropertyLongDescription() {
            return Manager.GetString("NumericProperty_LongDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedAverageDescription() {
            return Manager.GetString("Object_Capacity_Allocated_Average_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedDescription() {
            return Manager.GetString("Object_Capacity_Allocated_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedMaximumDescription() {
            return Manager.GetString("Object_Capacity_Allocated_Maximum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedMinimumDescription() {
            return Manager.GetString("Object_Capacity_Allocated_Minimum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedTotalDescription() {
            return Manager.GetString("Object_Capacity_Allocated_Total_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAllocatedToDescription() {
            return Manager.GetString("Object_Capacity_AllocatedTo_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityAverageDescription() {
            return Manager.GetString("Object_Capacity_Average_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityDescription() {
            return Manager.GetString("Object_Capacity_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityIdleCostDescription() {
            return Manager.GetString("Object_Capacity_IdleCost_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityInitialDescription() {
            return Manager.GetString("Object_Capacity_Initial_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityMaximumDescription() {
            return Manager.GetString("Object_Capacity_Maximum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityMinimumDescription() {
            return Manager.GetString("Object_Capacity_Minimum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityNextDescription() {
            return Manager.GetString("Object_Capacity_Next_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityPreviousDescription() {
            return Manager.GetString("Object_Capacity_Previous_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityRemainingDescription() {
            return Manager.GetString("Object_Capacity_Remaining_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityReservedDescription() {
            return Manager.GetString("Object_Capacity_Reserved_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityReservedToDescription() {
            return Manager.GetString("Object_Capacity_ReservedTo_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityScheduledUtilizationDescription() {
            return Manager.GetString("Object_Capacity_ScheduledUtilization_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityTimeOfLastChangeDescription() {
            return Manager.GetString("Object_Capacity_TimeOfLastChange_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityTimeOfNextChangeDescription() {
            return Manager.GetString("Object_Capacity_TimeOfNextChange_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityTimeSinceLastChangeDescription() {
            return Manager.GetString("Object_Capacity_TimeSinceLastChange_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityTimeUntilNextChangeDescription() {
            return Manager.GetString("Object_Capacity_TimeUntilNextChange_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityUsageCostChargedDescription() {
            return Manager.GetString("Object_Capacity_UsageCostCharged_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityUtilizedAverageDescription() {
            return Manager.GetString("Object_Capacity_Utilized_Average_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityUtilizedDescription() {
            return Manager.GetString("Object_Capacity_Utilized_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityUtilizedMaximumDescription() {
            return Manager.GetString("Object_Capacity_Utilized_Maximum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCapacityUtilizedMinimumDescription() {
            return Manager.GetString("Object_Capacity_Utilized_Minimum_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCurrentWorkScheduleDescription() {
            return Manager.GetString("Object_CurrentWorkSchedule_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectCurrentWorkScheduleNameDescription() {
            return Manager.GetString("Object_CurrentWorkSchedule_Name_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectDirectDistanceToDescription() {
            return Manager.GetString("Object_DirectDistanceTo_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectDirectDistanceToLocationDescription() {
            return Manager.GetString("Object_DirectDistanceTo_Location_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectDirectDistanceToObjectDescription() {
            return Manager.GetString("Object_DirectDistanceTo_Object_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsContainsDescription() {
            return Manager.GetString("Object_Elements_Contains_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsDescription() {
            return Manager.GetString("Object_Elements_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsFirstItemDescription() {
            return Manager.GetString("Object_Elements_FirstItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsIndexOfItemDescription() {
            return Manager.GetString("Object_Elements_IndexOfItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsItemAtIndexDescription() {
            return Manager.GetString("Object_Elements_ItemAtIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsLastItemDescription() {
            return Manager.GetString("Object_Elements_LastItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectElementsNumberItemsDescription() {
            return Manager.GetString("Object_Elements_NumberItems_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectHasActiveChangeoverDescription() {
            return Manager.GetString("Object_HasActiveChangeover_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectIdDescription() {
            return Manager.GetString("Object_ID_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationDescription() {
            return Manager.GetString("Object_Location_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationLatitudeDescription() {
            return Manager.GetString("Object_Location_Latitude_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationLongitudeDescription() {
            return Manager.GetString("Object_Location_Longitude_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationParentDescription() {
            return Manager.GetString("Object_Location_Parent_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationXDescription() {
            return Manager.GetString("Object_Location_X_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationYDescription() {
            return Manager.GetString("Object_Location_Y_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectLocationZDescription() {
            return Manager.GetString("Object_Location_Z_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectOrientationDirectionXDescription() {
            return Manager.GetString("Object_Orientation_Direction_X_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectOrientationDirectionYDescription() {
            return Manager.GetString("Object_Orientation_Direction_Y_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectOrientationDirectionZDescription() {
            return Manager.GetString("Object_Orientation_Direction_Z_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectOrientationRollDescription() {
            return Manager.GetString("Object_Orientation_Roll_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectOrientationYawDescription() {
            return Manager.GetString("Object_Orientation_Yaw_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersContainsDescription() {
            return Manager.GetString("Object_ReservationOwners_Contains_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersDescription() {
            return Manager.GetString("Object_ReservationOwners_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersFirstItemDescription() {
            return Manager.GetString("Object_ReservationOwners_FirstItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersIndexOfItemDescription() {
            return Manager.GetString("Object_ReservationOwners_IndexOfItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersItemAtIndexDescription() {
            return Manager.GetString("Object_ReservationOwners_ItemAtIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersLastItemDescription() {
            return Manager.GetString("Object_ReservationOwners_LastItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectReservationOwnersNumberItemsDescription() {
            return Manager.GetString("Object_ReservationOwners_NumberItems_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersAllProcessingSuspendedDescription() {
            return Manager.GetString("Object_ResourceOwners_AllProcessingSuspended_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersContainsDescription() {
            return Manager.GetString("Object_ResourceOwners_Contains_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersDescription() {
            return Manager.GetString("Object_ResourceOwners_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersFirstItemDescription() {
            return Manager.GetString("Object_ResourceOwners_FirstItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersIndexOfItemDescription() {
            return Manager.GetString("Object_ResourceOwners_IndexOfItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersItemAtIndexDescription() {
            return Manager.GetString("Object_ResourceOwners_ItemAtIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersLastItemDescription() {
            return Manager.GetString("Object_ResourceOwners_LastItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectResourceOwnersNumberItemsDescription() {
            return Manager.GetString("Object_ResourceOwners_NumberItems_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesAggregateEfficiencyDescription() {
            return Manager.GetString("Object_SeizedResources_AggregateEfficiency_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesCapacitySeizedOfDescription() {
            return Manager.GetString("Object_SeizedResources_CapacitySeizedOf_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesContainsDescription() {
            return Manager.GetString("Object_SeizedResources_Contains_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesDescription() {
            return Manager.GetString("Object_SeizedResources_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesDestinationNodeForDescription() {
            return Manager.GetString("Object_SeizedResources_DestinationNodeFor_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesFirstItemDescription() {
            return Manager.GetString("Object_SeizedResources_FirstItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesIndexOfItemDescription() {
            return Manager.GetString("Object_SeizedResources_IndexOfItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesItemAtIndexDescription() {
            return Manager.GetString("Object_SeizedResources_ItemAtIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesLastItemDescription() {
            return Manager.GetString("Object_SeizedResources_LastItem_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesNumberItemsDescription() {
            return Manager.GetString("Object_SeizedResources_NumberItems_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectSeizedResourcesTokenForDescription() {
            return Manager.GetString("Object_SeizedResources_TokenFor_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectAddOnProcessesCategory() {
            return Manager.GetString("ObjectAddOnProcessesCategory", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyClassDescription() {
            return Manager.GetString("ObjectInstanceProperty_ClassDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyClassName() {
            return Manager.GetString("ObjectInstanceProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyDefaultValueInstantiationBindableDescription() {
            return Manager.GetString("ObjectInstanceProperty_DefaultValueInstantiation_Bindable_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyDefaultValueInstantiationDescription() {
            return Manager.GetString("ObjectInstanceProperty_DefaultValueInstantiation_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyDefaultValueInstantiationName() {
            return Manager.GetString("ObjectInstanceProperty_DefaultValueInstantiation_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyFilterToResourcesDescription() {
            return Manager.GetString("ObjectInstanceProperty_FilterToResources_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyFilterToResourcesName() {
            return Manager.GetString("ObjectInstanceProperty_FilterToResources_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyInitialObjectPhysicalCharacteristicsBindableDescription() {
            return Manager.GetString("ObjectInstanceProperty_InitialObjectPhysicalCharacteristics_Bindable_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyInitialObjectPhysicalCharacteristicsDescription() {
            return Manager.GetString("ObjectInstanceProperty_InitialObjectPhysicalCharacteristics_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyInitialObjectPhysicalCharacteristicsName() {
            return Manager.GetString("ObjectInstanceProperty_InitialObjectPhysicalCharacteristics_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyInitialObjectSizeDescription() {
            return Manager.GetString("ObjectInstanceProperty_InitialObjectSize_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyInitialObjectSizeName() {
            return Manager.GetString("ObjectInstanceProperty_InitialObjectSize_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyObjectTypeDescription() {
            return Manager.GetString("ObjectInstanceProperty_ObjectType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertyObjectTypeName() {
            return Manager.GetString("ObjectInstanceProperty_ObjectType_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertySymbolIndexDescription() {
            return Manager.GetString("ObjectInstanceProperty_SymbolIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectInstancePropertySymbolIndexName() {
            return Manager.GetString("ObjectInstanceProperty_SymbolIndex_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectTypeProp() {
            return Manager.GetString("ObjectTypeProp", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectTypePropDescription() {
            return Manager.GetString("ObjectTypePropDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectTypePropertyClassDescription() {
            return Manager.GetString("ObjectTypeProperty_ClassDescription", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string ObjectTypePropertyClassName() {
            return Manager.GetString("ObjectTypeProperty_ClassName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OnnxNeuralNetworkModelDescription() {
            return Manager.GetString("OnnxNeuralNetworkModel_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OnnxNeuralNetworkModelName() {
            return Manager.GetString("OnnxNeuralNetworkModel_Name", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OpenCommercialFileInAcademicWarning() {
            return Manager.GetString("OpenCommercialFileInAcademicWarning", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OpenTeamOrEnterpriseFileInEvalWarning() {
            return Manager.GetString("OpenTeamOrEnterpriseFileInEvalWarning", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivitiesDescription() {
            return Manager.GetString("Operation_Activities_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivitiesDisplayName() {
            return Manager.GetString("Operation_Activities_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityIndexDescription() {
            return Manager.GetString("Operation_ActivityIndex_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityIndexDisplayName() {
            return Manager.GetString("Operation_ActivityIndex_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityNameDescription() {
            return Manager.GetString("Operation_ActivityName_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityNameDisplayName() {
            return Manager.GetString("Operation_ActivityName_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityRangeDescription() {
            return Manager.GetString("Operation_ActivityRange_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityRangeDisplayName() {
            return Manager.GetString("Operation_ActivityRange_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityResourcesDescription() {
            return Manager.GetString("Operation_ActivityResources_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationActivityResourcesDisplayName() {
            return Manager.GetString("Operation_ActivityResources_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationDestinationNodeDescription() {
            return Manager.GetString("Operation_DestinationNode_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationDestinationNodeDisplayName() {
            return Manager.GetString("Operation_DestinationNode_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationEstimatedMakespanForDescription() {
            return Manager.GetString("Operation_EstimatedMakespanFor_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationMaximumMakespanDescription() {
            return Manager.GetString("Operation_MaximumMakespan_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationMaximumMakespanDisplayName() {
            return Manager.GetString("Operation_MaximumMakespan_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationMovePriorityDescription() {
            return Manager.GetString("Operation_MovePriority_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationMovePriorityDisplayName() {
            return Manager.GetString("Operation_MovePriority_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationNumberOfObjectsDescription() {
            return Manager.GetString("Operation_NumberOfObjects_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationNumberOfObjectsDisplayName() {
            return Manager.GetString("Operation_NumberOfObjects_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectListNameDescription() {
            return Manager.GetString("Operation_ObjectListName_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectListNameDisplayName() {
            return Manager.GetString("Operation_ObjectListName_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectNameDescription() {
            return Manager.GetString("Operation_ObjectName_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectNameDisplayName() {
            return Manager.GetString("Operation_ObjectName_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectTypeDescription() {
            return Manager.GetString("Operation_ObjectType_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationObjectTypeDisplayName() {
            return Manager.GetString("Operation_ObjectType_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationOnReleasedProcessDescription() {
            return Manager.GetString("Operation_OnReleasedProcess_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationOnReleasedProcessDisplayName() {
            return Manager.GetString("Operation_OnReleasedProcess_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationOnSeizedProcessDescription() {
            return Manager.GetString("Operation_OnSeizedProcess_Description", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationOnSeizedProcessDisplayName() {
            return Manager.GetString("Operation_OnSeizedProcess_DisplayName", resourceCulture);
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        public static string OperationPerUseCostAccrualMethodDescription() {
            return Manager.GetString("Operation_PerUseCostAccrualMethod_Description", resourceCulture);
        }
    }
}

#pragma warning restore 1591
