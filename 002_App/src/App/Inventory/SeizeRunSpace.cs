/*
 * Holds the run-time state of an Operation element: its list of batch activities and a makespan
 * estimator rented from the run's tracker pool. Initialize checks that the parent object has
 * resource logic, resolves each Activities row to a BatchActivityRunSpace linked back to this run
 * space, and rents the estimator once. The makespan functions in SeizeElementDefinition use that
 * estimator through GetMakespanEstimator. Clear drops both before the base clears.
 */
#region Using directives
using System;
using System.Collections.Generic;

using AllocationModel;
using App.Experiments;
using Calendars;
using Descriptors;
using Localization;
using LogExpressions;
using Properties;
using Resources2;
using Storage;
using Nodes;
using Visuals;
using ExecutionContext = Calendars.ExecutionContext;
using ErrorReporter = Properties.ErrorReporter;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
#endregion

namespace App.Inventory
{
    class SeizeRunSpace
        : ElementRunSpace
    {
        #region Constructors
        public SeizeRunSpace( ObjectRunSpace parentRunSpace, ModelRun run, ModelElement modelElement )
            : base( parentRunSpace, run, modelElement )
        {
            this.element = this.ElementDefinition as SeizeElement;
        }
        #endregion

        #region Read-Write Properties
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectRunSpace GetRunSpaceParent() { return this.ParentRunSpace; }
        [System.Runtime.CompilerServices.SpecialName]
        public List<BatchActivityRunSpace> GetActivities() { return this.activities; }
        [System.Runtime.CompilerServices.SpecialName]
        public RunTracker GetMakespanEstimator() { return this.makespanEstimator; }
        #endregion

        #region Other Methods
        /// <summary>
        /// Evaluates the element's Quantity expression (GetCountProperty) against the parent and
        /// rounds it down: 2.7 gives 2 and -0.5 gives -1.
        /// </summary>
        public int EstimateMakespan( ExecutionContext context, bool considerSchedule )
        {
            return (int) (Math.Floor((double)this.element.GetCountProperty().EvaluateValue( context, this.ParentRunSpace, considerSchedule )));
        }

        public override void Initialize(bool y, bool ac)
        {
            base.Initialize(y, ac);
            if (y)
            {
                // A parent whose definition lacks resource logic is reported, but initialization
                // continues.
                if( false == ((ObjectDefinition)this.ParentRunSpace.ElementDefinition.definition).ResourceLogic )
                {
                    ErrorReporter.ReportErrorInContext( this, string.Format( ResourceStrings.ErrorOperationElementPrimaryResourceIsNotAResourceObject(), this.HierarchicalName, this.ParentRunSpace.HierarchicalName ) );
                }

                // The list is rebuilt on every Initialize with y true, in row order.
                this.activities = new List<BatchActivityRunSpace>();
                int count = this.element.GetCountExpression().GetRowCount(this, this.ParentRunSpace, this);
                for (int i = 0; i < count; i++)
                {
                    using (ResolutionScope scope = this.element.GetCountExpression().CreateRowScope(i, this, this.ParentRunSpace, this, StatisticsOption.Option0))
                    {
                        ElementHandle<ElementPropertyInstance> activityHandle = scope.CreateHandle<ElementPropertyInstance>(0);
                        // Rows with an empty activity reference are skipped.
                        if (activityHandle.HasTarget())
                        {
                            BatchActivityRunSpace activity = ElementResolver.ResolveSpecificElementByProperty<BatchActivityRunSpace, ElementPropertyInstance>(this, activityHandle, i, false, false);
                            if (activity != null)
                            {
                                // An activity already linked to another operation is reported and
                                // keeps its first owner, but it is still added to this list.
                                if( activity.GetBatch() != null )
                                {
                                    ErrorReporter.ReportErrorInContext( this, string.Format( ResourceStrings.ErrorOperationElementActivityAlreadyReferencedByOperation(), this.HierarchicalName, activity.HierarchicalName, activity.GetBatch().HierarchicalName ) );
                                }
                                else
                                {
                                    activity.SetBatch( this );
                                }
                                this.activities.Add(activity);
                            }
                        }
                    }
                }

                // The estimator is rented only once, so an Initialize call that finds one already
                // set keeps it.
                if( null == this.makespanEstimator )
                {
                    RunTrackerPool trackerPool = this.GetRunContext().GetRunTrackerPool();
                    this.makespanEstimator = trackerPool.Rent(this, (TokenRunSpace2)null, (TravelingEntity)null);
                }
            }
        }
        public override void Clear( DisplayMode y)
        {
            // Both fields are set to null before the base clears, so GetActivities and
            // GetMakespanEstimator return null until the next Initialize.
            this.activities = null;
            this.makespanEstimator = null;
            base.Clear(y);
        }

        #endregion

        #region Other Fields, Properties and Methods
        SeizeElement element;
        List<BatchActivityRunSpace> activities;
        /// <summary>
        /// Estimator used by the makespan functions when the entity's own traveler state is not
        /// running in this operation.
        /// </summary>
        RunTracker makespanEstimator;
        #endregion
    }
}
