namespace Localization
{
    /// <summary>
    /// Labels, descriptions and messages of the status displays (labels, gauges, stacked bars,
    /// status charts and plots) and of their expression and data-source properties.
    /// </summary>
    internal partial class ResourceStrings
    {
        public static string AggregationDescription()
        {
            return Manager.GetString("AggregationDescription", ResourceStrings.resourceCulture);
        }

        public static string AggregationDisplayName()
        {
            return Manager.GetString("AggregationDisplayName", ResourceStrings.resourceCulture);
        }

        public static string AssociatedObjectDescription()
        {
            return Manager.GetString("AssociatedObjectDescription", ResourceStrings.resourceCulture);
        }

        public static string AssociatedObjectDisplayName()
        {
            return Manager.GetString("AssociatedObjectDisplayName", ResourceStrings.resourceCulture);
        }

        public static string AttachedObjectDescription()
        {
            return Manager.GetString("AttachedObjectDescription", ResourceStrings.resourceCulture);
        }

        public static string AttachedObjectDisplayName()
        {
            return Manager.GetString("AttachedObjectDisplayName", ResourceStrings.resourceCulture);
        }

        public static string AttachedToDescription()
        {
            return Manager.GetString("AttachedToDescription", ResourceStrings.resourceCulture);
        }

        public static string AttachedToDisplayName()
        {
            return Manager.GetString("AttachedToDisplayName", ResourceStrings.resourceCulture);
        }

        public static string BooleanKindLabel()
        {
            return Manager.GetString("BooleanKindLabel", ResourceStrings.resourceCulture);
        }

        public static string CircleGaugeDescription()
        {
            return Manager.GetString("CircleGaugeDescription", ResourceStrings.resourceCulture);
        }

        public static string CircleGaugeName()
        {
            return Manager.GetString("CircleGaugeName", ResourceStrings.resourceCulture);
        }

        public static string ColumnNotFoundError()
        {
            return Manager.GetString("ColumnNotFoundError", ResourceStrings.resourceCulture);
        }

        public static string ColumnNotNumericError()
        {
            return Manager.GetString("ColumnNotNumericError", ResourceStrings.resourceCulture);
        }

        public static string ColumnNotTimeError()
        {
            return Manager.GetString("ColumnNotTimeError", ResourceStrings.resourceCulture);
        }

        public static string ContainerDescription()
        {
            return Manager.GetString("ContainerDescription", ResourceStrings.resourceCulture);
        }

        public static string ContainerDisplayName()
        {
            return Manager.GetString("ContainerDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ExpressionDescription()
        {
            return Manager.GetString("ExpressionDescription", ResourceStrings.resourceCulture);
        }

        public static string ExpressionDisplayName()
        {
            return Manager.GetString("ExpressionDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ExpressionEvaluationWarning()
        {
            return Manager.GetString("ExpressionEvaluationWarning", ResourceStrings.resourceCulture);
        }

        public static string ExpressionValueRowName()
        {
            return Manager.GetString("ExpressionValueRowName", ResourceStrings.resourceCulture);
        }

        public static string ExpressionValuesDescription()
        {
            return Manager.GetString("ExpressionValuesDescription", ResourceStrings.resourceCulture);
        }

        public static string ExpressionValuesDisplayName()
        {
            return Manager.GetString("ExpressionValuesDisplayName", ResourceStrings.resourceCulture);
        }

        public static string LinearGaugeClassName()
        {
            return Manager.GetString("LinearGaugeClassName", ResourceStrings.resourceCulture);
        }

        public static string LinearGaugeDescription()
        {
            return Manager.GetString("LinearGaugeDescription", ResourceStrings.resourceCulture);
        }

        public static string NumericKindLabel()
        {
            return Manager.GetString("NumericKindLabel", ResourceStrings.resourceCulture);
        }

        public static string QueueNameDescription()
        {
            return Manager.GetString("QueueNameDescription", ResourceStrings.resourceCulture);
        }

        public static string QueueNameDisplayName()
        {
            return Manager.GetString("QueueNameDisplayName", ResourceStrings.resourceCulture);
        }

        public static string RectangleName()
        {
            return Manager.GetString("RectangleName", ResourceStrings.resourceCulture);
        }

        public static string StackedBarClassName()
        {
            return Manager.GetString("StackedBarClassName", ResourceStrings.resourceCulture);
        }

        public static string StackedBarDescription()
        {
            return Manager.GetString("StackedBarDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusChartPlotDescription()
        {
            return Manager.GetString("StatusChartPlotDescription", ResourceStrings.resourceCulture);
        }

        public static string StatusChartPlotName()
        {
            return Manager.GetString("StatusChartPlotName", ResourceStrings.resourceCulture);
        }

        public static string StatusPlotArgumentWarning()
        {
            return Manager.GetString("StatusPlotArgumentWarning", ResourceStrings.resourceCulture);
        }

        public static string StorageAreaDescription()
        {
            return Manager.GetString("StorageAreaDescription", ResourceStrings.resourceCulture);
        }

        public static string StorageAreaDisplayName()
        {
            return Manager.GetString("StorageAreaDisplayName", ResourceStrings.resourceCulture);
        }

        public static string StorageBinDescription()
        {
            return Manager.GetString("StorageBinDescription", ResourceStrings.resourceCulture);
        }

        public static string StorageBinDisplayName()
        {
            return Manager.GetString("StorageBinDisplayName", ResourceStrings.resourceCulture);
        }

        public static string StringArgumentNotSupported()
        {
            return Manager.GetString("StringArgumentNotSupported", ResourceStrings.resourceCulture);
        }

        public static string SummarizationDescription()
        {
            return Manager.GetString("SummarizationDescription", ResourceStrings.resourceCulture);
        }

        public static string SummarizationDisplayName()
        {
            return Manager.GetString("SummarizationDisplayName", ResourceStrings.resourceCulture);
        }

        public static string TableNotReferencedError()
        {
            return Manager.GetString("TableNotReferencedError", ResourceStrings.resourceCulture);
        }

        public static string TextKindLabel()
        {
            return Manager.GetString("TextKindLabel", ResourceStrings.resourceCulture);
        }

        public static string TimeKindLabel()
        {
            return Manager.GetString("TimeKindLabel", ResourceStrings.resourceCulture);
        }

        public static string TotalExpressionDescription()
        {
            return Manager.GetString("TotalExpressionDescription", ResourceStrings.resourceCulture);
        }

        public static string TotalExpressionDisplayName()
        {
            return Manager.GetString("TotalExpressionDisplayName", ResourceStrings.resourceCulture);
        }

        public static string TypeDescription()
        {
            return Manager.GetString("TypeDescription", ResourceStrings.resourceCulture);
        }

        public static string TypeDisplayName()
        {
            return Manager.GetString("TypeDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ValueColorDescription()
        {
            return Manager.GetString("ValueColorDescription", ResourceStrings.resourceCulture);
        }

        public static string ValueColorDisplayName()
        {
            return Manager.GetString("ValueColorDisplayName", ResourceStrings.resourceCulture);
        }

        public static string ValueExpressionDescription()
        {
            return Manager.GetString("ValueExpressionDescription", ResourceStrings.resourceCulture);
        }

        public static string ValueExpressionDisplayName()
        {
            return Manager.GetString("ValueExpressionDisplayName", ResourceStrings.resourceCulture);
        }

        public static string CategoryBehavior()
        {
            return Manager.GetString("CategoryBehavior", ResourceStrings.resourceCulture);
        }

        public static string CategoryDetailedCapacity()
        {
            return Manager.GetString("CategoryDetailedCapacity", ResourceStrings.resourceCulture);
        }

        public static string CategoryFlowControl()
        {
            return Manager.GetString("CategoryFlowControl", ResourceStrings.resourceCulture);
        }

        public static string CategoryFlowSettings()
        {
            return Manager.GetString("CategoryFlowSettings", ResourceStrings.resourceCulture);
        }

        public static string CategoryPolicy()
        {
            return Manager.GetString("CategoryPolicy", ResourceStrings.resourceCulture);
        }

        public static string DescriptiveCategoryName()
        {
            return Manager.GetString("DescriptiveCategoryName", ResourceStrings.resourceCulture);
        }

        public static string LogicCategoryName()
        {
            return Manager.GetString("LogicCategoryName", ResourceStrings.resourceCulture);
        }

        public static string MaterialConstraintSkippedTrace()
        {
            return Manager.GetString("MaterialConstraintSkippedTrace", ResourceStrings.resourceCulture);
        }

        public static string MustSimultaneouslySeizeViolationMessage()
        {
            return Manager.GetString("MustSimultaneouslySeizeViolationMessage", ResourceStrings.resourceCulture);
        }

        public static string MustSimultaneouslySeizeViolationTitle()
        {
            return Manager.GetString("MustSimultaneouslySeizeViolationTitle", ResourceStrings.resourceCulture);
        }

        public static string NamingCategoryName()
        {
            return Manager.GetString("NamingCategoryName", ResourceStrings.resourceCulture);
        }

        public static string OtherCategoryName()
        {
            return Manager.GetString("OtherCategoryName", ResourceStrings.resourceCulture);
        }

        public static string PlanPathRequestLinkAvailabilityCheckFailedNoCapacity()
        {
            return Manager.GetString("PlanPathRequestLinkAvailabilityCheckFailedNoCapacity", ResourceStrings.resourceCulture);
        }

        public static string PlanPathRequestPathAvailabilityCheckFailedNoLinks()
        {
            return Manager.GetString("PlanPathRequestPathAvailabilityCheckFailedNoLinks", ResourceStrings.resourceCulture);
        }

        public static string PlotPropertiesCategory()
        {
            return Manager.GetString("PlotPropertiesCategory", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityCapacityAvailableTrace()
        {
            return Manager.GetString("ResourceAvailabilityCapacityAvailableTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityCapacityInsufficientTrace()
        {
            return Manager.GetString("ResourceAvailabilityCapacityInsufficientTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityCheckTrace()
        {
            return Manager.GetString("ResourceAvailabilityCheckTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityCheckingEligibilityTrace()
        {
            return Manager.GetString("ResourceAvailabilityCheckingEligibilityTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityFoundTrace()
        {
            return Manager.GetString("ResourceAvailabilityFoundTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityInsufficientTrace()
        {
            return Manager.GetString("ResourceAvailabilityInsufficientTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityLocationRestrictedTrace()
        {
            return Manager.GetString("ResourceAvailabilityLocationRestrictedTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityNotEligibleTrace()
        {
            return Manager.GetString("ResourceAvailabilityNotEligibleTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilitySelectionConditionFailedTrace()
        {
            return Manager.GetString("ResourceAvailabilitySelectionConditionFailedTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityTransitionRestrictedTrace()
        {
            return Manager.GetString("ResourceAvailabilityTransitionRestrictedTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceAvailabilityUnitsRequiredTrace()
        {
            return Manager.GetString("ResourceAvailabilityUnitsRequiredTrace", ResourceStrings.resourceCulture);
        }

        public static string ResourceGroupName()
        {
            return Manager.GetString("ResourceGroupName", ResourceStrings.resourceCulture);
        }

        public static string ResourceRequirementEmptyResourceListForEntity()
        {
            return Manager.GetString("ResourceRequirementEmptyResourceListForEntity", ResourceStrings.resourceCulture);
        }

        public static string ResourceRequirementNonPositiveNumberOfResourcesForEntity()
        {
            return Manager.GetString("ResourceRequirementNonPositiveNumberOfResourcesForEntity", ResourceStrings.resourceCulture);
        }

        public static string ResourceRequirementNonPositiveUnitsPerResourceForEntity()
        {
            return Manager.GetString("ResourceRequirementNonPositiveUnitsPerResourceForEntity", ResourceStrings.resourceCulture);
        }

        public static string ResourceSeizeRequestMustSimultaneouslySeizeNotSatisfied()
        {
            return Manager.GetString("ResourceSeizeRequestMustSimultaneouslySeizeNotSatisfied", ResourceStrings.resourceCulture);
        }

        public static string RuntimeErrorInvalidMonth()
        {
            return Manager.GetString("RuntimeErrorInvalidMonth", ResourceStrings.resourceCulture);
        }

        public static string RuntimeErrorInvalidYear()
        {
            return Manager.GetString("RuntimeErrorInvalidYear", ResourceStrings.resourceCulture);
        }

        public static string TraceCheckExpressionConstraint()
        {
            return Manager.GetString("TraceCheckExpressionConstraint", ResourceStrings.resourceCulture);
        }

        public static string TraceCreateStepStockRequirementQuantityIsNotPositive()
        {
            return Manager.GetString("TraceCreateStepStockRequirementQuantityIsNotPositive", ResourceStrings.resourceCulture);
        }

        public static string TraceExpressionConstraintFailed()
        {
            return Manager.GetString("TraceExpressionConstraintFailed", ResourceStrings.resourceCulture);
        }

        public static string TraceExpressionConstraintResult()
        {
            return Manager.GetString("TraceExpressionConstraintResult", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepAssociatedObjectTransferInConstraintViolated()
        {
            return Manager.GetString("TraceTransferStepAssociatedObjectTransferInConstraintViolated", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepFlowRegulatorLinkHasNoCapacity()
        {
            return Manager.GetString("TraceTransferStepFlowRegulatorLinkHasNoCapacity", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepFreeSpaceOnlyTravelModeOutboundLinkTransferIgnored()
        {
            return Manager.GetString("TraceTransferStepFreeSpaceOnlyTravelModeOutboundLinkTransferIgnored", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepLinkHasNoCapacity()
        {
            return Manager.GetString("TraceTransferStepLinkHasNoCapacity", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNetworkOnlyTravelModeFreeSpaceTransferIgnored()
        {
            return Manager.GetString("TraceTransferStepNetworkOnlyTravelModeFreeSpaceTransferIgnored", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNoNetworkForOutboundLinkTransfer()
        {
            return Manager.GetString("TraceTransferStepNoNetworkForOutboundLinkTransfer", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNoOutboundLinkFound()
        {
            return Manager.GetString("TraceTransferStepNoOutboundLinkFound", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNoOutboundLinksForSplitFlow()
        {
            return Manager.GetString("TraceTransferStepNoOutboundLinksForSplitFlow", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNoParentExternalNode()
        {
            return Manager.GetString("TraceTransferStepNoParentExternalNode", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepNodeHasNoAssociatedObject()
        {
            return Manager.GetString("TraceTransferStepNodeHasNoAssociatedObject", ResourceStrings.resourceCulture);
        }

        public static string TraceTransferStepParentExternalNodeTransferOutConstraintViolated()
        {
            return Manager.GetString("TraceTransferStepParentExternalNodeTransferOutConstraintViolated", ResourceStrings.resourceCulture);
        }

        public static string TraceTaskSequenceNoLoopbackBranchSelected()
        {
            return Manager.GetString("TraceTaskSequenceNoLoopbackBranchSelected", ResourceStrings.resourceCulture);
        }

        public static string StepPropertiesCategoryName()
        {
            return Manager.GetString("StepPropertiesCategoryName", ResourceStrings.resourceCulture);
        }

        public static string BucketedPropertiesCategoryName()
        {
            return Manager.GetString("BucketedPropertiesCategoryName", ResourceStrings.resourceCulture);
        }

        public static string UserPropertiesCategoryName()
        {
            return Manager.GetString("UserPropertiesCategoryName", ResourceStrings.resourceCulture);
        }

        public static string PrimaryRootCategoryName()
        {
            return Manager.GetString("PrimaryRootCategoryName", ResourceStrings.resourceCulture);
        }

        public static string SecondaryRootCategoryName()
        {
            return Manager.GetString("SecondaryRootCategoryName", ResourceStrings.resourceCulture);
        }

        public static string FirstStepDisplayCategory()
        {
            return Manager.GetString("FirstStepDisplayCategory", ResourceStrings.resourceCulture);
        }

        public static string SecondStepDisplayCategory()
        {
            return Manager.GetString("SecondStepDisplayCategory", ResourceStrings.resourceCulture);
        }

        public static string StatusCategoryName()
        {
            return Manager.GetString("StatusCategoryName", ResourceStrings.resourceCulture);
        }

        public static string DataItemFormat()
        {
            return Manager.GetString("DataItemFormat", ResourceStrings.resourceCulture);
        }

        public static string ConstraintsCategory()
        {
            return Manager.GetString("ConstraintsCategory", ResourceStrings.resourceCulture);
        }
    }
}
