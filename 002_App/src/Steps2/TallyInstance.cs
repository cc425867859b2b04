/*
 * Runs the Tally step for a token. It records observations into the statistic named by the step's
 * own properties, then into the statistic named in each Tallies row, and one private Execute
 * handles both so main and row settings follow the same rules. BindToPropertyInstances must run
 * before Execute so the cached property fields are filled. Each statistic that reaches recording
 * is collected and, once all rows are done, stamped with the current model time, which later
 * time-between-arrivals values are measured from. The remaining methods choose static exit routing
 * and map or adjust properties when older model files are loaded.
 */
using System;
using System.Collections.Generic;

namespace Steps2
{
    /// <summary>
    /// Runtime instance of the Tally step. Records observations into the tally statistic
    /// named by the step and into those named in its repeating Tallies rows.
    /// </summary>
    class TallyInstance : Definitions.SeededDefinitionBase<TallyStep>
    {
        /// <summary>
        /// Property objects cached by BindToPropertyInstances; each is found by property name and
        /// stays null if the property found is not of the declared type, because the lookups use
        /// as-casts.
        /// </summary>
        private LogExpressions.ElementPropertyInstance tallyStatisticNamePropertyInstance;
        private Storage.EnumGridProperty valueTypePropertyInstance;
        private Storage.NumericExpression valueExpressionPropertyInstance;
        private Storage.NumericExpression numberOfObservationsPropertyInstance;
        /// <summary>
        /// Repeating group whose rows each carry their own statistic name, value type, value
        /// expression and observation count, in that column order.
        /// </summary>
        private Tables.RepeatGroup talliesPropertyInstance;

        //== Constructor ==
        public TallyInstance(string stepName, Constraints.ServiceContainer context)
        : base(stepName, context)
        {
        }

        public LogExpressions.ElementPropertyInstance GetTallyStatisticName() { return tallyStatisticNamePropertyInstance; }

        public Storage.EnumGridProperty GetValueType() { return valueTypePropertyInstance; }

        public Storage.NumericExpression GetValueExpression() { return valueExpressionPropertyInstance; }

        public Storage.NumericExpression GetNumberOfObservations() { return numberOfObservationsPropertyInstance; }

        public Tables.RepeatGroup GetTallies() { return talliesPropertyInstance; }

        //== Public methods ==
        protected override void BindToPropertyInstances()
        {
            // Each lookup matches the exact property name string used in TallyStep, so renaming a
            // property there without changing the string here leaves the field null.
            tallyStatisticNamePropertyInstance = propertyGroup.Find(property => property.Name == "TallyStatisticName", AllocationModel.FactoryFlag.Flag0) as LogExpressions.ElementPropertyInstance;
            valueTypePropertyInstance = propertyGroup.Find(property => property.Name == "ValueType", AllocationModel.FactoryFlag.Flag0) as Storage.EnumGridProperty;
            valueExpressionPropertyInstance = propertyGroup.Find(property => property.Name == "ValueExpression", AllocationModel.FactoryFlag.Flag0) as Storage.NumericExpression;
            numberOfObservationsPropertyInstance = propertyGroup.Find(property => property.Name == "NumberOfObservations", AllocationModel.FactoryFlag.Flag0) as Storage.NumericExpression;
            talliesPropertyInstance = propertyGroup.Find(property => property.Name == "Tallies", AllocationModel.FactoryFlag.Flag0) as Tables.RepeatGroup;

            base.BindToPropertyInstances();
        }

        public override void Execute(Definitions.TokenRunSpace2 executionContext)
        {
            // Collects each statistic that got as far as recording during this execution; the same
            // statistic is added again for every row that names it.
            List<Storage.StatisticRunSpace> statistics = new List<Storage.StatisticRunSpace>(1);

            // The main properties are resolved with array index -1, while each row below passes
            // its own row index to the same private Execute.
            Execute(executionContext, statistics,
                new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(tallyStatisticNamePropertyInstance),
                new AllocationModel.ElementHandle<Storage.EnumGridProperty>(valueTypePropertyInstance),
                new AllocationModel.ElementHandle<Storage.NumericExpression>(valueExpressionPropertyInstance),
                new AllocationModel.ElementHandle<Storage.NumericExpression>(numberOfObservationsPropertyInstance), -1);

            // Row count is read against the token's parent run space; with zero rows the loop is
            // skipped and only the main properties are tallied.
            int rowCount = talliesPropertyInstance.GetRowCount((Calendars.ExecutionContext)executionContext, executionContext.ParentRunSpace, (LogExpressions.ElementRunSpace)null);
            for (int i = 0; i < rowCount; i++)
            {
                // Each row gets its own resolution scope, disposed at the end of the iteration,
                // and handles 0 to 3 follow the order in which TallyStep adds the row's statistic
                // name, value type, value expression and observation count.
                using (AllocationModel.ResolutionScope instanceFromPool = talliesPropertyInstance.CreateRowScope(i, (Calendars.ExecutionContext)executionContext,
                    executionContext.ParentRunSpace, (LogExpressions.ElementRunSpace)null, Descriptors.StatisticsOption.Option0))
                {
                    Execute(executionContext, statistics,
                        instanceFromPool.CreateHandle<LogExpressions.ElementPropertyInstance>(0),
                        instanceFromPool.CreateHandle<Storage.EnumGridProperty>(1), instanceFromPool.CreateHandle<Storage.NumericExpression>(2),
                        instanceFromPool.CreateHandle<Storage.NumericExpression>(3), i);
                }
            }

            // Last values are stamped only after every row is processed, so time between arrivals
            // in every row of one execution is measured from the previous stamp: with LastValue
            // 2.0 and current time 5.5 hours, each row naming that statistic records 3.5, and
            // afterwards LastValue becomes 5.5.
            foreach (Storage.StatisticRunSpace item in statistics) item.SetLastValue(((LogExpressions.ElementRunSpace)executionContext).GetModelContext().CurrentHours());

            // Control leaves through the primary exit whether or not anything was recorded.
            PrimaryExit.Execute(executionContext, false);
        }

        /// <summary>
        /// Records the resolved number of observations of one value into one statistic and adds
        /// that statistic to the list; it returns early, without adding it, when the statistic does
        /// not resolve or the count is not positive.
        /// </summary>
        private void Execute(Definitions.TokenRunSpace2 executionContext, List<Storage.StatisticRunSpace> statistics, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> tallyStatisticNamePropertyInstance,
            AllocationModel.ElementHandle<Storage.EnumGridProperty> valueTypePropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> valueExpressionPropertyInstance,
            AllocationModel.ElementHandle<Storage.NumericExpression> numberOfObservationsPropertyInstance, int arrayIndex)
        {
            Storage.StatisticRunSpace statistic = Properties.ElementResolver.ResolveSpecificElementByProperty<Storage.StatisticRunSpace, LogExpressions.ElementPropertyInstance>(
                (Calendars.ExecutionContext)executionContext, tallyStatisticNamePropertyInstance, arrayIndex, false, false);
            // An unresolved statistic means nothing is tallied for this set of properties and no
            // last value is stamped for it.
            if (statistic == null) return;

            Dorvetec.DorvetecEnums.TallyValueType valueType = (Dorvetec.DorvetecEnums.TallyValueType)valueTypePropertyInstance.ResolveEnum(executionContext, executionContext.ParentRunSpace, arrayIndex);
            // A unit mismatch is reported as a property error, but the method then carries on and
            // still records values.
            if (valueType == Dorvetec.DorvetecEnums.TallyValueType.TimeBetweenArrivals && statistic.UnitType != Dorvetec.DorvetecEnums.UnitType.Time)
            {
                Properties.ErrorReporter.ReportPropertyError((Calendars.ExecutionContext)executionContext, tallyStatisticNamePropertyInstance.GetTarget(),
                    string.Format(Localization.ResourceStrings.ErrorTallyStepUnitTypeMismatchException(), statistic.HierarchicalName, Dorvetec.DorvetecEnums.UnitType.Time.ToString()));
            }

            // The count is floored, so 2.7 gives 2 observations and 0.9 gives 0, which is skipped
            // below just like NaN or a negative result.
            double numberOfObservations = Math.Floor((double)numberOfObservationsPropertyInstance.Resolve((Calendars.ExecutionContext)executionContext, executionContext.ParentRunSpace, arrayIndex));
            // A NaN or non-positive count only produces a trace line when tracing is on; because
            // the statistic is not added to the list, its last value is not updated.
            if (Double.IsNaN(numberOfObservations) || numberOfObservations <= 0)
            {
                if (executionContext.TraceFlag)
                {
                    string errorMessage = string.Format(Localization.ResourceStrings.TraceTallyStepNumberOfObservationsIsNotPositiveQuantity(), numberOfObservations.ToString(),
                        valueType.ToString(), statistic.HierarchicalName);
                    executionContext.traceMethod(executionContext, Localization.ScopeKind.Scope0, errorMessage);
                }
                return;
            }
            if (executionContext.TraceFlag)
            {
                string msg = string.Format(Localization.ResourceStrings.TraceTallyStepRecordingValues(), numberOfObservations.ToString(), valueType.ToString(), statistic.HierarchicalName);
                executionContext.traceMethod(executionContext, Localization.ScopeKind.Scope0, msg);
            }

            // An int is compared against the floored double, so a count of 3.0 runs exactly three
            // passes.
            for (int j = 0; j < numberOfObservations; j++)
            {
                // The expression is resolved again on every pass, so an expression that varies can
                // give a different value per observation; time between arrivals is current hours
                // minus the statistic's LastValue and is the same on every pass.
                double value = valueType == Dorvetec.DorvetecEnums.TallyValueType.Expression ?
                    (double)valueExpressionPropertyInstance.Resolve((Calendars.ExecutionContext)executionContext, executionContext.ParentRunSpace, arrayIndex) :
                    ((LogExpressions.ElementRunSpace)executionContext).GetModelContext().CurrentHours() - statistic.LastValue;

                // NaN values are dropped without being recorded; with several observations, each
                // NaN is skipped on its own pass.
                if (Double.IsNaN(value))
                {
                    if (executionContext.TraceFlag)
                    {
                        string message = string.Format(Localization.ResourceStrings.TraceTallyStepValueIsNotANumber(), value.ToString(), statistic.HierarchicalName);
                        executionContext.traceMethod(executionContext, Localization.ScopeKind.Scope0, message);
                    }
                }
                else
                {
                    if (executionContext.TraceFlag)
                    {
                        // Only the trace text is scaled to display units, and the separator before
                        // the unit name is a space unless the unit type is Unspecified.
                        string msg = string.Format(Localization.ResourceStrings.TraceTallyStepRecordingValue(),
                            ((LogExpressions.ElementRunSpace)executionContext).GetRunContext().ScaleToDisplayUnits(value, statistic.UnitType),
                            ((LogExpressions.ElementRunSpace)executionContext).GetRunContext().GetDisplayUnitName(statistic.UnitType),
                            statistic.UnitType == Dorvetec.DorvetecEnums.UnitType.Unspecified ? string.Empty : " ",
                            statistic.HierarchicalName);
                        executionContext.traceMethod(executionContext, Localization.ScopeKind.Scope0, msg);
                    }
                    // The value is recorded unscaled, in the units used by the time and expression
                    // calculations.
                    statistic.RecordObservation(executionContext, value);
                }
            }

            // Added even when every value was NaN, so the statistic's last value is still stamped
            // after the rows.
            statistics.Add(statistic);
        }

        /// <summary>
        /// Routes statically to Primary2 when the main statistic name is blank and there are no
        /// Tallies rows; otherwise it defers to the base routing.
        /// </summary>
        protected internal override Tables.ModelStep.StaticExitRouting GetStaticExitRoutingFor(Storage.ObjectRunSpace runSpace)
        {
            try
            {
                // Evaluated with no execution context; a runtime exception thrown during the check
                // is swallowed and the base routing is used instead.
                if (((Properties2.PropertyInstance)tallyStatisticNamePropertyInstance).IsBlank(runSpace) &&
                    talliesPropertyInstance.GetRowCount((Calendars.ExecutionContext)null, runSpace, (LogExpressions.ElementRunSpace)null) == 0)
                {
                    return Tables.ModelStep.StaticExitRouting.Primary2;
                }
            }
            catch (GalteZa.DorvetecRuntimeException) { }
            return base.GetStaticExitRoutingFor(runSpace);
        }

        #region Version Upgrade and Legacy Property Load Support

        /// <summary>
        /// Called from deserialization to translate a data item property name from an older
        /// version to the appropriate runtime property object for the current version.
        /// </summary>
        /// <param name="propertyName">
        /// String with name for this property instance, as stored in data file.
        /// </param>
        /// <param name="versionChangeRecord">
        /// Gives version upgrade change information.
        /// </param>
        /// <returns>
        /// The runtime property object corresponding to this instance from the serialized
        /// data file and the current version of the model element type.
        /// </returns>
        public override Properties2.PropertyInstance GetPropertyForLoad(string propertyName, Xml.XmlReadContext versionChangeRecord)
        {
            // Files older than version 221 stored values under other names: Value maps to the main
            // value expression, and TalliesValue maps to column 2, the value-expression cell, of
            // the last row currently in Tallies.
            if (versionChangeRecord.GetFileVersion() < 221)
            {
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "Value")) return valueExpressionPropertyInstance;

                if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, "TalliesValue"))
                {
                    int lastIndex = talliesPropertyInstance.Rows.Count - 1;
                    return talliesPropertyInstance.Rows[lastIndex][2];
                }
            }

            return base.GetPropertyForLoad(propertyName, versionChangeRecord);
        }

        /// <summary>
        /// Allows adjustments to values stored for existing instances of the given step
        /// definition type to preserve behavior while upgrading the value for a change in
        /// a step type with a new property value and/or behavior change.
        /// </summary>
        /// <param name="versionChangeRecord">Gives version upgrade change information.</param>
        public override void DoVersionUpgrade(Xml.XmlReadContext versionChangeRecord)
        {
            // In files older than version 8 that use time between arrivals, the referenced
            // statistic's units are set to Time, which keeps the unit check in Execute from
            // reporting a mismatch.
            if (versionChangeRecord.GetFileVersion() < 8)
            {
                try
                {
                    if ((Dorvetec.DorvetecEnums.TallyValueType)valueTypePropertyInstance.GetEnumValue((Calendars.ExecutionContext)null, (Storage.ObjectRunSpace)null) == Dorvetec.DorvetecEnums.TallyValueType.TimeBetweenArrivals)
                    {
                        Storage.StatisticElement statisticElement = tallyStatisticNamePropertyInstance.GetReferencedElement() as Storage.StatisticElement;
                        if (statisticElement != null) statisticElement.UnitsProperty.Value = Dorvetec.DorvetecEnums.UnitType.Time.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is only written to the trace log, and the upgrade continues with
                    // the base class.
                    System.Diagnostics.Trace.TraceError("Exception doing version upgrade for tally step. " +
                        "Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }

            base.DoVersionUpgrade(versionChangeRecord);
        }
        #endregion
    }
}
