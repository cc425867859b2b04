/*
 * Run-time state of one batch activity: Initialize caches the duration type, the resolved
 * changeover matrix and whether a resource cost applies, and the duration, batch size and cost
 * methods evaluate the element's expressions against the parent run space. The owning batch is
 * attached through SetBatch and detached by Clear, and the static functions of
 * BatchActivityDefinition read it through GetBatch.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using Storage;
using AllocationModel;
using Tables;

namespace Visuals
{
	class BatchActivityRunSpace : global::LogExpressions.ElementRunSpace
	{
		/// <summary>
		/// Null if the definition is not a BatchActivityElement, since the cast uses as.
		/// </summary>
		BatchActivityElement element;
		/// <summary>
		/// Set in Initialize; false when the cost rate IsZero, which makes both ComputeResourceCost
		/// overloads return 0 without evaluating.
		/// </summary>
		bool chargesResourceUsageCost;
		DurationType durationType;
		/// <summary>
		/// Stays null unless Initialize found the Changeover duration type.
		/// </summary>
		global::Recording.ChangeoverMatrix changeoverMatrix;
		/// <summary>
		/// NaN after Initialize until SetCurrentDuration stores a value.
		/// </summary>
		double currentDuration;
		global::App.Inventory.SeizeRunSpace batch;

		public BatchActivityRunSpace(ObjectRunSpace context, global::App.Experiments.ModelRun entityRunSpace, global::LogExpressions.ModelElement elementType) : base(context, entityRunSpace, elementType)
		{
			element = this.ElementDefinition as BatchActivityElement;
		}

		public double ComputeResourceCost(global::Nodes.TravelingEntity entity)
		{
			if (chargesResourceUsageCost)
			{
				// Acquires its own pooled run space for the entity to evaluate the rate; the other
				// overload reuses the caller's.
				using (global::DataTable2.PooledRunSpace contextExecution = GetRunContext().GetTokenRunSpacePool().Acquire((ObjectRunSpace)entity, (global::LogExpressions.ElementRunSpace)ParentRunSpace, ParentRunSpace, (global::Descriptors.RunSpaceTableCache)null))
				{
					var ab = (double)element.GetResourceUsageCostRate().Evaluate(contextExecution, ParentRunSpace);
					// A negative rate is reported but still returned as is, not clamped to 0.
					if (ab < 0)
					{
						global::Properties.ErrorReporter.ReportErrorInContext(this, string.Format(global::Localization.ResourceStrings.ErrorNegativeCostParameterException(), (object)ab, (object)element.GetResourceUsageCostRate().GetHierarchicalName()));
					}

					return ab;
				}
			}
			return 0;
		}

		public double ComputeResourceCost(global::Nodes.TravelingEntity Entity, DataTable2.PooledRunSpace ExecutionContext)
		{
			if (chargesResourceUsageCost)
			{
				var ab = (double)element.GetResourceUsageCostRate().Evaluate(ExecutionContext, ParentRunSpace);
				if (ab < 0)
				{
					global::Properties.ErrorReporter.ReportErrorInContext(this, string.Format(global::Localization.ResourceStrings.ErrorNegativeCostParameterException(), (object)ab, (object)element.GetResourceUsageCostRate().GetHierarchicalName()));
				}

				return ab;
			}

			return 0;
		}

		public int ResolveBatchSize(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			// An explicit batch size wins and is floored, so 3.7 becomes 3; without one, a started
			// tracker's initial index is used, else the tracker's run context estimates the
			// makespan.
			if (element.GetBatchSize().HasValueFor(execution, ParentRunSpace) != 0)
				return (int)Math.Floor((double)element.GetBatchSize().EvaluateValue(execution, ParentRunSpace, useNotExceed));

			if (itemToProcess.GetTracker().IsStarted())
				return itemToProcess.GetTracker().GetInitialIndex();

			return itemToProcess.GetTracker().GetRunContext().EstimateMakespan(execution, true);
		}

		public double GetCurrentDuration()
		{
			return currentDuration;
		}

		public void SetCurrentDuration(double value)
		{
			currentDuration = value;
		}

		public double EvaluateComparison(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			return (double)element.GetComparisonExpression().EvaluateValue(execution, ParentRunSpace, useNotExceed);
		}

		public double GetDuration(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			// durationType is the value cached by Initialize; any value not listed gives 0.
			switch (durationType)
			{
			case DurationType.FixedDuration:
				return GetFixedDuration(execution, itemToProcess, useNotExceed);

			case DurationType.SameDifferentDurations:
				return GetSameDifferentDuration(execution, itemToProcess, useNotExceed);

			case DurationType.Changeover:
				return GetChangeoverDuration(execution, itemToProcess, useNotExceed);
			}

			return 0;
		}

		double GetFixedDuration(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			return (double)element.GetDuration().EvaluateValue(execution, ParentRunSpace, useNotExceed);
		}

		double GetSameDifferentDuration(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			// A difference between the segment's current and last cost selects
			// DurationIfDifferent; equal values select DurationIfSame.
			if (itemToProcess.GetCost() != itemToProcess.GetLastCost())
			{
				return (double)element.GetDurationIfDifferent().EvaluateValue(execution, ParentRunSpace, useNotExceed);
			}

			return (double)element.GetDurationIfSame().EvaluateValue(execution, ParentRunSpace, useNotExceed);
		}

		double GetChangeoverDuration(global::Calendars.ExecutionContext execution, RunSegment itemToProcess, bool useNotExceed)
		{
			if (changeoverMatrix == null)
				return 0;

			// Looks up the matrix from the last cost to the current one, both cast to int, so
			// fractional parts are dropped.
			return changeoverMatrix.GetValueWithLog(this, (int)itemToProcess.GetLastCost(), (int)itemToProcess.GetCost());
		}

		public override void Initialize(bool includeAssociations, bool includeTransfers)
		{
			base.Initialize(includeAssociations, includeTransfers);
			// The cached settings are refreshed only when associations are included; otherwise
			// earlier values stay.
			if (includeAssociations)
			{
				durationType = (DurationType)element.GetDurationType().GetEnumValue(this, ParentRunSpace);
				if (durationType == DurationType.Changeover)
				{
					changeoverMatrix = global::Properties.ElementResolver.ResolveChangeoverMatrix(this, element.GetChangeoverMatrix());
				}

				currentDuration = double.NaN;
				chargesResourceUsageCost = !element.GetResourceUsageCostRate().IsZero(this, ParentRunSpace);

			}

		}

		public override void Clear(global::Localization.DisplayMode clearInformation)
		{
			// The batch link is dropped before the base class clears its own state.
			batch = null;
			base.Clear(clearInformation);
		}

		public global::App.Inventory.SeizeRunSpace GetBatch()
		{
			return batch;
		}

		public void SetBatch(global::App.Inventory.SeizeRunSpace value)
		{
			batch = value;
		}
	}
}
