namespace Storage
{
    /// <summary>
    /// The placed object's values of the resource properties its definition adds (capacity,
    /// work schedule, ranking, selection and resource costs), which the object's resource
    /// capacity reads when a run starts. Each is null when the definition has no such property.
    /// </summary>
    internal partial class IExportContext2
    {
        public EnumGridProperty GetCapacityTypeProperty()
        {
            return this.propertyGroup?.FindProperty("CapacityType", true) as EnumGridProperty;
        }

        public NumericExpression GetInitialCapacityProperty()
        {
            return this.propertyGroup?.FindProperty(ObjectDefinition.InitialCapacityName, true) as NumericExpression;
        }

        public Tables.TableElement GetInitialWorkScheduleProperty()
        {
            return this.propertyGroup?.FindProperty("InitialWorkSchedule", true) as Tables.TableElement;
        }

        /// <summary>The object's WorkDayExceptions rows (date and day pattern).</summary>
        public Tables.RepeatGroup GetWorkDayExceptionsProperty()
        {
            return this.propertyGroup?.FindProperty("WorkDayExceptions", true) as Tables.RepeatGroup;
        }

        /// <summary>The object's WorkPeriodExceptions rows (start, end, exception type, value...).</summary>
        public Tables.RepeatGroup GetWorkPeriodExceptionsProperty()
        {
            return this.propertyGroup?.FindProperty("WorkPeriodExceptions", true) as Tables.RepeatGroup;
        }

        public EnumGridProperty GetRankingRuleProperty()
        {
            return this.propertyGroup?.FindProperty("RankingRule", true) as EnumGridProperty;
        }

        public NumericExpression GetRankingExpressionProperty()
        {
            return this.propertyGroup?.FindProperty("RankingExpression", true) as NumericExpression;
        }

        public Properties.SequenceRule GetDynamicSelectionRuleProperty()
        {
            return this.propertyGroup?.FindProperty("DynamicSelectionRule", true) as Properties.SequenceRule;
        }

        public NumericExpression GetResourceIdleCostRateProperty()
        {
            return this.propertyGroup?.FindProperty("ResourceIdleCostRate", true) as NumericExpression;
        }

        public NumericExpression GetResourceCostPerUseProperty()
        {
            return this.propertyGroup?.FindProperty("ResourceCostPerUse", true) as NumericExpression;
        }

        public NumericExpression GetResourceUsageCostRateProperty()
        {
            return this.propertyGroup?.FindProperty("ResourceUsageCostRate", true) as NumericExpression;
        }
    }
}
