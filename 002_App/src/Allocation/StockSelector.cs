/*
 * Reserves stock for one requirement, for putaway or for removal, by walking storage areas under
 * configurable selection rules. A StockSelector gets a request scope, a priority and a starting
 * area through Configure, then rules through AddRule. TryReserve visits areas one at a time. At
 * each area ResolveRules keeps the rules whose area condition holds, and the counts per rule type
 * pick a branch. The branch calls TrySelect to choose a linked area, a location and/or a stock
 * quant, and TryCreateReservation turns the choice into a reservation. Per-walk state lives in
 * fields, so one instance serves one evaluation at a time, and Reset clears it for reuse.
 */
namespace Allocation
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Localization;
	using Routing;
	using AllocationModel;
	using App.Experiments;
	using ComponentExtensions;
	using Buffers;
	using Calendars;
	using LogExpressions;
	using Visuals;
	using Storage;

	using Dorvetec;
	using Dorvetec.DorvetecEnums;
	using Dorvetec.Engine.Materials.Storage;

	/// <summary>
	/// Selectors compare by priority alone, so any comparer-based sort puts lower priority values
	/// first and a null selector before every non-null one.
	/// </summary>
	internal class StockSelector : IComparable<StockSelector>
	{

		/// <summary>
		/// Supplies the owner (trace flag, run context, expression context) and the reservation
		/// type. That type picks between the putaway and removal filters throughout.
		/// </summary>
		private StockReservationRequest scope;

		/// <summary>
		/// Read only by CompareTo. Reset leaves it unchanged.
		/// </summary>
		private int priority;

		/// <summary>
		/// Start of every TryReserve walk. Reset sets it to null, so Configure must run again
		/// before the next TryReserve.
		/// </summary>
		private StorageGroup area;

		/// <summary>
		/// Configured rules in AddRule order. That order carries into resolvedRules and so sets
		/// which sort key decides first in TrySelect.
		/// </summary>
		private readonly List<SelectionRule2> rules = new List<SelectionRule2>();

		/// <summary>
		/// Area being visited. Parent-area conditions, the requireCurrentAreaFit check and all
		/// trace text are evaluated against it.
		/// </summary>
		private StorageGroup currentArea;

		/// <summary>
		/// Number of resolved SelectParentStorageArea rules for currentArea, rebuilt by
		/// ResolveRules. TryReserve picks its branch from which of the three counts are non-zero.
		/// </summary>
		private int parentAreaRuleCount;

		/// <summary>
		/// Number of resolved SelectStorageArea rules. The closing trace in TryReserve also reads
		/// it after the loop, where it reflects the last area visited.
		/// </summary>
		private int storageAreaRuleCount;

		/// <summary>
		/// Number of resolved SelectStockQuantRunSpace rules. When it is non-zero, TryReserve goes
		/// as far as choosing a quant.
		/// </summary>
		private int stockQuantRuleCount;

		/// <summary>
		/// Rules that passed their parent-area condition at currentArea. Index i here is also slot
		/// i in sortValues and bestSortValues.
		/// </summary>
		private readonly List<ResolvedSelectionRule> resolvedRules = new List<ResolvedSelectionRule>();

		/// <summary>
		/// Sort keys of the candidate being examined, one slot per resolved rule. The array is
		/// reused across TrySelect calls rather than allocated each time.
		/// </summary>
		private double[] sortValues = [];

		/// <summary>
		/// Sort keys of the best candidate so far. Whenever a candidate wins, the whole of
		/// sortValues is copied here.
		/// </summary>
		private double[] bestSortValues = [];

		/// <summary>
		/// TryReserve dereferences both the scope and the area, so Configure must come before it
		/// and after any Reset.
		/// </summary>
		internal void Configure(StockReservationRequest scope, int priority, StorageGroup area)
		{
			SetScope(scope);
			SetPriority(priority);
			SetArea(area);
		}

		public StockReservationRequest GetScope()
		{
			return scope;
		}

		private void SetScope(StockReservationRequest value)
		{
			scope = value;
		}

		public int GetPriority()
		{
			return priority;
		}

		private void SetPriority(int value)
		{
			priority = value;
		}

		public StorageGroup GetArea()
		{
			return area;
		}

		private void SetArea(StorageGroup value)
		{
			area = value;
		}

		/// <summary>
		/// Appends without a duplicate check, so a rule added twice is resolved twice, counted
		/// twice and gives two identical sort keys. The expression handles are resolved later, per
		/// area and per candidate, not here.
		/// </summary>
		internal void AddRule(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ElementHandle<NumericExpression> selectionConditionPropertyInstance, ElementHandle<NumericExpression> sortValueExpressionPropertyInstance, SortOrder sortOrder, bool hasParentStorageAreaCondition, ElementHandle<NumericExpression> parentStorageAreaConditionPropertyInstance)
		{
			rules.Add(new SelectionRule2(repeatGroupRowIndex, ruleType, subRuleType, hasSelectionCondition, selectionConditionPropertyInstance, sortValueExpressionPropertyInstance, sortOrder, hasParentStorageAreaCondition, parentStorageAreaConditionPropertyInstance));
		}

		/// <summary>
		/// Returns true with a reservation from the first visited area whose branch reaches a
		/// successful TryCreateReservation; otherwise it returns false with reservation null.
		/// minimumAmount feeds every filter and the final acceptance check, while maximumAmount
		/// only caps the amount reserved.
		/// </summary>
		internal bool TryReserve(StockRequirement request, double minimumAmount, double maximumAmount, out StockReservation reservation)
		{
			// Trace strings are formatted only when the owner's trace flag is set, so the
			// formatting cost is paid only while tracing.
			if (GetScope().GetOwner().TraceFlag)
			{
				string format = ( ( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirement() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirement());
				string traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)GetArea().HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
				((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
			}
			reservation = null;
			// Holds the next area to visit. Each TrySelect over LinkedGroups overwrites it with
			// the chosen group, or with null when none qualifies, and null ends the walk.
			ElementRunSpace parentStorageArea = GetArea();
			ElementRunSpace storageArea = null;
			ElementRunSpace selectedStockQuantRunSpace = null;
			// The walk climbs one area per pass and stops when no parent is chosen (null) or when
			// the same area comes back. `currentArea` stays set between calls, and `Reset` clears
			// it.
			while (parentStorageArea != null && !object.ReferenceEquals(currentArea, parentStorageArea))
			{
				// currentArea must be set before ResolveRules, because parent-area conditions are
				// resolved against it.
				currentArea = (StorageGroup)parentStorageArea;
				// Rules are resolved again at each visited area, so a rule with a parent-area
				// condition can apply at one level and drop out at the next.
				ResolveRules(request);

				// The three flags give eight cases. With no rule of any kind the body does
				// nothing, parentStorageArea still equals currentArea, and the loop ends on its
				// reference check. With only quant rules, the branch near the end of the loop
				// handles the area.
				bool hasSelectParentsWithConditions = parentAreaRuleCount > 0;
				bool hasSelectParentsWithoutConditions = storageAreaRuleCount > 0;
				bool hasSelectChildren = stockQuantRuleCount > 0;

				if (hasSelectParentsWithConditions)
				{
					if (hasSelectParentsWithoutConditions)
					{
						if (hasSelectChildren)
						{
							// With all three rule kinds, a linked group that passes the filter
							// wins first and the walk moves into it. currentArea itself must fit
							// here (requireCurrentAreaFit is true). For putaway, the filter
							// depends on whether the run context may auto-create stock quants.
							if (TrySelect(request, currentArea.LinkedGroups, minimumAmount, StockSelectionRuleType.SelectParentStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? (((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() ? StorageAreaFilter : AreaWithQuantityFilter) : AreaWithinFilter), out parentStorageArea, true))
							{
								continue;
							}
							// Reached only when no linked group was chosen, so parentStorageArea
							// is already null and every continue from here ends the loop. The
							// location is chosen from ChildUnits without checking currentArea
							// again.
							if (!TrySelect(request, currentArea.ChildUnits, minimumAmount, StockSelectionRuleType.SelectStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? (((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() ? StorageLocationFilter : LocationWithQuantityFilter) : LocationWithinFilter), out storageArea, false) || storageArea is null)
							{
								continue;
							}
							// && binds before ||, so this continues when no quant was chosen and
							// quants cannot be auto-created, or when the reservation fails. With
							// auto-create on and no quant, TryCreateReservation gets null: putaway
							// then creates a token, and removal returns false.
							if (!TrySelect(request, new StockCandidates(((StorageRunSpaceBase)storageArea).Quantities(), storageArea, null), minimumAmount, StockSelectionRuleType.SelectStockQuantRunSpace, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? RunSpaceOwnerAreaFilter : RunSpaceWithQuantityFilter), out selectedStockQuantRunSpace, false) && !((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() || !TryCreateReservation(request, (StorageRunSpaceBase)storageArea, selectedStockQuantRunSpace as ExecutionArgs, minimumAmount, maximumAmount, out reservation))
							{
								continue;
							}
							return true;
						}
						else
						{
							// Without quant rules, the reservation targets the chosen location
							// with no quant. Putaway then gets a new token in
							// TryCreateReservation, and removal cannot succeed on this path.
							if (TrySelect(request, currentArea.LinkedGroups, minimumAmount, StockSelectionRuleType.SelectParentStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? StorageAreaFilter : AreaWithinFilter), out parentStorageArea, true))
							{
								continue;
							}
							if (!TrySelect(request, currentArea.ChildUnits, minimumAmount, StockSelectionRuleType.SelectStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? StorageLocationFilter : LocationWithinFilter), out storageArea, false) || storageArea is null || !TryCreateReservation(request, (StorageRunSpaceBase)storageArea, null, minimumAmount, maximumAmount, out reservation))
							{
								continue;
							}
							return true;
						}
					}
					else
					{
						if (hasSelectChildren)
						{
							// With parent and quant rules but no location rules, quants come from
							// currentArea.Contents. RunSpaceAreaFilter narrows them to quants
							// whose bin is a linked unit of currentArea, and the reservation
							// targets that quant's bin.
							if (TrySelect(request, currentArea.LinkedGroups, minimumAmount, StockSelectionRuleType.SelectParentStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? (((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() ? StorageAreaFilter : AreaWithQuantityFilter) : AreaWithinFilter), out parentStorageArea, true))
							{
								continue;
							}
							if (!TrySelect(request, new StockCandidates(currentArea.Contents, currentArea, RunSpaceAreaFilter), minimumAmount, StockSelectionRuleType.SelectStockQuantRunSpace, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? RunSpaceOwnerAreaFilter : RunSpaceWithQuantityFilter), out selectedStockQuantRunSpace, false) || selectedStockQuantRunSpace is null || !TryCreateReservation(request, ((ExecutionArgs)selectedStockQuantRunSpace).StorageBin(), selectedStockQuantRunSpace as ExecutionArgs, minimumAmount, maximumAmount, out reservation))
							{
								continue;
							}
							return true;
						}
						else
						{
							// With only parent rules, the result is not checked, because the value
							// written to parentStorageArea alone decides whether the loop goes on.
							// No reservation can come out of this branch.
							TrySelect(request, currentArea.LinkedGroups, minimumAmount, StockSelectionRuleType.SelectParentStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? StorageAreaFilter : AreaWithinFilter), out parentStorageArea, true);
						}
					}
				}
				else
				{
					if (hasSelectParentsWithoutConditions)
					{
						if (hasSelectChildren)
						{
							// Without parent rules, locations come from ExclusiveUnits and
							// currentArea must itself fit. parentStorageArea is not reassigned
							// here and still equals currentArea, so any continue ends the loop
							// after this single area.
							if (!TrySelect(request, currentArea.ExclusiveUnits, minimumAmount, StockSelectionRuleType.SelectStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? (((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() ? StorageLocationFilter : LocationWithQuantityFilter) : LocationWithinFilter), out storageArea, true) || storageArea is null)
							{
								continue;
							}
							// As in the fully configured branch, a missing quant is tolerated only
							// when quants can be auto-created, and then only putaway can still
							// produce a reservation.
							if (!TrySelect(request, new StockCandidates(((StorageRunSpaceBase)storageArea).Quantities(), storageArea, null), minimumAmount, StockSelectionRuleType.SelectStockQuantRunSpace, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? RunSpaceOwnerAreaFilter : RunSpaceWithQuantityFilter), out selectedStockQuantRunSpace, false) && !((ElementRunSpace)GetScope().GetOwner()).GetRunContext().ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants() || !TryCreateReservation(request, (StorageRunSpaceBase)storageArea, selectedStockQuantRunSpace as ExecutionArgs, minimumAmount, maximumAmount, out reservation))
							{
								continue;
							}
							return true;
						}
						else
						{
							if (!TrySelect(request, currentArea.ExclusiveUnits, minimumAmount, StockSelectionRuleType.SelectStorageArea, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? StorageLocationFilter : LocationWithinFilter), out storageArea, true) || storageArea is null || !TryCreateReservation(request, (StorageRunSpaceBase)storageArea, null, minimumAmount, maximumAmount, out reservation))
							{
								continue;
							}
							return true;
						}
					}
					else if (hasSelectChildren)
					{
						// With only quant rules, every quant in currentArea.Contents is a
						// candidate with no bin filter, and currentArea must fit. The walk covers
						// only the starting area.
						if (!TrySelect(request, new StockCandidates(currentArea.Contents, currentArea, null), minimumAmount, StockSelectionRuleType.SelectStockQuantRunSpace, ((GetScope().GetReservationType() == StockReservationType.Putaway) ? RunSpaceOwnerAreaFilter : RunSpaceWithQuantityFilter), out selectedStockQuantRunSpace, true) || selectedStockQuantRunSpace is null || !TryCreateReservation(request, ((ExecutionArgs)selectedStockQuantRunSpace).StorageBin(), selectedStockQuantRunSpace as ExecutionArgs, minimumAmount, maximumAmount, out reservation))
						{
							continue;
						}
						return true;
					}
				}
			}

			if (GetScope().GetOwner().TraceFlag)
			{
				// Reports a failure with no resolved rules in two cases, judged by the counts of
				// the last area visited. For putaway, there were neither location nor quant rules.
				// For removal, there were no quant rules and either no location rules or a
				// location was picked.
				if ((((GetScope().GetReservationType() == StockReservationType.Putaway) && storageAreaRuleCount == 0) && stockQuantRuleCount == 0) || (((GetScope().GetReservationType() == StockReservationType.Removal) && (storageAreaRuleCount == 0 || storageArea is not null)) && stockQuantRuleCount == 0))
				{
					string format = ( ( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleStockPutawayRequirementEvaluationFailedNoResolvedRules() : ResourceStrings.StockSelectionRuleStockRemovalRequirementEvaluationFailedNoResolvedRules());
					string traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
					((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
				}
			}

			// Also reached when the starting area is null, in which case the loop never runs.
			return false;
		}

		/// <summary>
		/// Clears everything Configure and AddRule set except priority, so each new use needs
		/// Configure and AddRule again. currentArea must be cleared too: otherwise a later
		/// TryReserve from the same start finds currentArea already equal to that area and returns
		/// false without visiting it.
		/// </summary>
		internal void Reset()
		{
			ClearResolvedRules();
			currentArea = null;
			rules.Clear();
			SetArea(null);
			SetScope(null);
		}

		/// <summary>
		/// Priority values alone decide the order, so equal priorities compare as 0 and the sort in
		/// use fixes their order. Example: priorities 3 and 1 give 3.CompareTo(1) = 1, so the
		/// selector with 1 sorts first.
		/// </summary>
		public int CompareTo(StockSelector other)
		{
			if (other == null)
			{
				return 1;
			}
			return GetPriority().CompareTo(other.GetPriority());
		}

		/// <summary>
		/// Rebuilds resolvedRules and the three counts from scratch for currentArea. A rule flagged
		/// with a parent-area condition stays only if that expression, resolved with currentArea as
		/// context and the rule's repeat-group row, is above zero; unflagged rules always stay.
		/// Example: values 0 or -1 drop the rule, 0.5 keeps it.
		/// </summary>
		private void ResolveRules(StockRequirement request)
		{
			// Clearing first stops the previous area's counts from adding onto this one's.
			ClearResolvedRules();

			foreach (SelectionRule2 rule in rules)
			{
				if (rule.HasParentAreaCondition())
				{
					double parentStorageAreaCondition = (double)rule.ParentAreaConditionInstance.Resolve((ExecutionContext)GetScope().GetOwner(), GetScope().GetOwner().ParentRunSpace, currentArea, rule.GetRepeatGroupRowIndex());
					if (parentStorageAreaCondition <= 0.0)
					{
						continue;
					}
				}

				resolvedRules.Add(new ResolvedSelectionRule(rule.GetRepeatGroupRowIndex(), rule.GetRuleType(), rule.GetSubRuleType(), rule.HasSelectionCondition(), rule.SelectionConditionInstance, rule.SortValueInstance, rule.GetSortOrder()));
				// A rule of any other type still enters resolvedRules and takes a sort slot, but
				// it adds to no count, so it never picks a TryReserve branch.
				switch (rule.GetRuleType())
				{
					case StockSelectionRuleType.SelectParentStorageArea:
						parentAreaRuleCount++;
						break;
					case StockSelectionRuleType.SelectStorageArea:
						storageAreaRuleCount++;
						break;
					case StockSelectionRuleType.SelectStockQuantRunSpace:
						stockQuantRuleCount++;
						break;
				}
			}

			if (GetScope().GetOwner().TraceFlag)
			{
				string format = ( ( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementResolvedRules() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementResolvedRules());
				string traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)(parentAreaRuleCount + storageAreaRuleCount + stockQuantRuleCount), (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)parentAreaRuleCount, (object)storageAreaRuleCount, (object)stockQuantRuleCount);
				((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
			}
		}

		/// <summary>
		/// Used by ResolveRules and Reset. The counts must reset together with the list, because
		/// TryReserve and TrySelect read both.
		/// </summary>
		private void ClearResolvedRules()
		{
			resolvedRules.Clear();
			parentAreaRuleCount = 0;
			storageAreaRuleCount = 0;
			stockQuantRuleCount = 0;
		}

		/// <summary>
		/// Picks one candidate for ruleType and returns whether it found one; selection is null on
		/// false. The steps are: an optional fit check on currentArea, then for each candidate the
		/// filter, the rank conditions, and finally either first match or best by sort keys. Only
		/// resolved rules of this ruleType affect the pick, and the trace output around it does not
		/// change the result.
		/// </summary>
		private bool TrySelect(StockRequirement request, IEnumerable<ElementRunSpace> candidates, double minimumAmount, StockSelectionRuleType ruleType, Func<StockRequirement, ElementRunSpace, double, bool>? filter, out ElementRunSpace? selection, bool requireCurrentAreaFit = false)
		{
			selection = null;

			if (GetScope().GetOwner().TraceFlag)
			{
				string format;
				string traceString;
				// The trace wording follows which rule kinds exist, matching the TryReserve branch
				// that made the call. For quant selection, candidates is cast to StockCandidates
				// to read the element the quants belong to.
				bool hasSelectParentWithCondition = parentAreaRuleCount > 0;
				bool hasSelectParentWithoutCondition = storageAreaRuleCount > 0;
				bool hasSelectChild = stockQuantRuleCount > 0;
				switch (ruleType)
				{
					case StockSelectionRuleType.SelectParentStorageArea:
						if (hasSelectParentWithCondition)
						{
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageAreas() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageAreas());
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else
						{
							traceString = string.Empty;
						}
						break;
					case StockSelectionRuleType.SelectStorageArea:
						if (hasSelectParentWithCondition && hasSelectParentWithoutCondition)
						{
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBins() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBins());
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else if (hasSelectParentWithoutCondition)
						{
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBins() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBins());
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else
						{
							traceString = string.Empty;
						}
						break;
					case StockSelectionRuleType.SelectStockQuantRunSpace:
						if (hasSelectChild && hasSelectParentWithoutCondition)
						{
							// Child or descendant wording depends on whether the location that
							// owns the quants is a linked unit of currentArea.
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? (currentArea.IsLinkedUnit((StorageRunSpaceBase)((StockCandidates)candidates).Candidate) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBinQuants() : ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBinQuants()) : (currentArea.IsLinkedUnit((StorageRunSpaceBase)((StockCandidates)candidates).Candidate) ? ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBinQuants() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBinQuants()));
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)((StockCandidates)candidates).Candidate.HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else if (hasSelectChild && hasSelectParentWithCondition)
						{
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingChildStorageBinsQuants() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingChildStorageBinsQuants());
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else if (hasSelectChild)
						{
							format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementCheckingDescendantStorageBinsQuants() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementCheckingDescendantStorageBinsQuants());
							traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
						}
						else
						{
							traceString = string.Empty;
						}
						break;
					default:
						traceString = string.Empty;
						break;
				}
				((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
			}

			// && binds before ||, so there are three alternatives. Either no fit is required, or
			// currentArea passes the area filter for its reservation type at minimumAmount. If a
			// fit is required and fails, no candidate is examined and selection stays null.
			if (!requireCurrentAreaFit || (GetScope().GetReservationType() == StockReservationType.Putaway && StorageAreaFilter(request, currentArea, minimumAmount)) || GetScope().GetReservationType() == StockReservationType.Removal && AreaWithinFilter(request, currentArea, minimumAmount))
			{
				// Both scans of resolvedRules run once before the loop, so each candidate pays
				// only for filter and expression evaluation.
				bool hasRankProperty = HasRankProperty(ruleType);
				bool hasSortValueExpression = HasSortValueExpression(ruleType);
				// The buffers are prepared only when sort keys exist, because the first-match path
				// never reads them.
				if (hasSortValueExpression)
				{
					ArrayReuse.ClearOrResize(ref sortValues, resolvedRules.Count);
					ArrayReuse.ClearOrResize(ref bestSortValues, resolvedRules.Count);
				}

				foreach (ElementRunSpace candidate in candidates)
				{
					// A null filter accepts every candidate. The filter delegates cast the
					// candidate, so each one must match the kind of element in the sequence.
					if (filter is null || filter(request, candidate, minimumAmount))
					{
						if (!hasRankProperty || MeetsSelectionConditions(candidate, ruleType))
						{
							// With no sort expression for this rule type, the first candidate that
							// passes the filter and conditions wins, so candidate order decides.
							if (!hasSortValueExpression)
							{
								selection = candidate;
								break;
							}
							else
							{
								// Only sort-expression rules of this ruleType write their slot.
								// Other slots keep whatever they held and match bestSortValues
								// after the first copy, so they never decide.
								for (int i = 0; i < resolvedRules.Count; i++)
								{
									if (resolvedRules[i].GetRuleType() == ruleType)
									{
										if (resolvedRules[i].GetSubRuleType() == StockSelectionSubRuleType.SortValueExpression)
										{
											sortValues[i] = (double)resolvedRules[i].SortValueInstance.Resolve((ExecutionContext)GetScope().GetOwner(), GetScope().GetOwner().ParentRunSpace, candidate, resolvedRules[i].GetRepeatGroupRowIndex());
										}
									}
								}

								// Compares lexicographically in resolvedRules order: the first
								// slot that differs decides, ascending prefers the smaller key and
								// descending the larger, and a full tie keeps the earlier
								// candidate. Example with two ascending rules: best (5, 2),
								// candidate (5, 1). Slot 0 ties, then 1 < 2, so the candidate
								// wins.
								for (int i = 0; i < resolvedRules.Count; i++)
								{
									if (selection is null || (((resolvedRules[i].GetSortOrder() == SortOrder.Ascending) ? sortValues[i] < bestSortValues[i] : sortValues[i] > bestSortValues[i])))
									{
										selection = candidate;
										// The whole buffer is copied so that later comparisons see
										// every key of the new best.
										Array.Copy(sortValues, bestSortValues, resolvedRules.Count);
										break;
									}
									else if (sortValues[i] != bestSortValues[i])
									{
										break;
									}
								}
							}
						}
					}
				}
			}

			if (GetScope().GetOwner().TraceFlag)
			{
				string format;
				string traceString;
				if (selection is null)
				{
					// Any() enumerates candidates again. For StockCandidates this builds a fresh
					// enumerator over the queue, so the result reflects the queue as it is now.
					string message = ( ( !candidates.Any()) ? ResourceStrings.StockSelectionRuleSelectionFailedReasonEmptyCandidatesList() : ResourceStrings.StockSelectionRuleSelectionFailedReasonNoEligibleCandidatesFound());
					switch (ruleType)
					{
						case StockSelectionRuleType.SelectParentStorageArea:
							if (parentAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageAreaSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageAreaSelectionFailed());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						case StockSelectionRuleType.SelectStorageArea:
							if (parentAreaRuleCount > 0 && storageAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinSelectionFailed());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else if (storageAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinSelectionFailed());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						case StockSelectionRuleType.SelectStockQuantRunSpace:
							if (stockQuantRuleCount > 0 && storageAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? (currentArea.IsLinkedUnit((StorageRunSpaceBase)((StockCandidates)candidates).Candidate) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinQuantSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinQuantSelectionFailed()) : (currentArea.IsLinkedUnit((StorageRunSpaceBase)((StockCandidates)candidates).Candidate) ? ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinQuantSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinQuantSelectionFailed()));
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)((StockCandidates)candidates).Candidate.HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else if (stockQuantRuleCount > 0 && parentAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementChildStorageBinsQuantSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementChildStorageBinsQuantSelectionFailed());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else if (stockQuantRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementDescendantStorageBinsQuantSelectionFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementDescendantStorageBinsQuantSelectionFailed());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName, (object)message);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						default:
							traceString = string.Empty;
							break;
					}
				}
				else
				{
					switch (ruleType)
					{
						case StockSelectionRuleType.SelectParentStorageArea:
							if (parentAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageArea() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageArea());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)selection.HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						case StockSelectionRuleType.SelectStorageArea:
							if (parentAreaRuleCount > 0 && storageAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageBin() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageBin());
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)selection.HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
							}
							else if (storageAreaRuleCount > 0)
							{
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? (currentArea.IsLinkedUnit((StorageRunSpaceBase)selection) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageBin() : ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingDescendantStorageBin()) : (currentArea.IsLinkedUnit((StorageRunSpaceBase)selection) ? ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageBin() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingDescendantStorageBin()));
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)selection.HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						case StockSelectionRuleType.SelectStockQuantRunSpace:
							if (stockQuantRuleCount > 0)
							{
								// Child or descendant wording depends on whether the chosen
								// quant's bin is a linked unit of currentArea.
								format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? (currentArea.IsLinkedUnit(((ExecutionArgs)selection).StorageBin()) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingChildStorageBinQuant() : ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementSelectingDescendantStorageBinQuant()) : (currentArea.IsLinkedUnit(((ExecutionArgs)selection).StorageBin()) ? ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingChildStorageBinQuant() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementSelectingDescendantStorageBinQuant())) ;
								traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)((ExecutionArgs)selection).Identifier(), (object)((ExecutionArgs)selection).StorageBin().HierarchicalName, (object)currentArea.HierarchicalName, (object)request.GetIdNumber(), (object)request.GetUnreservedQuantity(), (object)request.GetMaterial().HierarchicalName);
							}
							else
							{
								traceString = string.Empty;
							}
							break;
						default:
							traceString = string.Empty;
							break;
					}
				}
				((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
			}

			// The return value matches the out value, so callers can branch on either.
			return selection is not null;
		}

		/// <summary>
		/// True when some resolved rule of this type is a RankProperty rule. Otherwise TrySelect
		/// skips MeetsSelectionConditions for every candidate.
		/// </summary>
		private bool HasRankProperty(StockSelectionRuleType ruleType)
		{
			foreach (ResolvedSelectionRule rule in resolvedRules)
			{
				if (rule.GetRuleType() == ruleType && rule.GetSubRuleType() == StockSelectionSubRuleType.RankProperty)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when some resolved rule of this type has a sort-value expression, which switches
		/// TrySelect from first match to ranking.
		/// </summary>
		private bool HasSortValueExpression(StockSelectionRuleType ruleType)
		{
			foreach (ResolvedSelectionRule rule in resolvedRules)
			{
				if (rule.GetRuleType() == ruleType && rule.GetSubRuleType() == StockSelectionSubRuleType.SortValueExpression)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A candidate passes when every RankProperty rule of this type that carries a selection
		/// condition resolves above zero for it; the first value of zero or below rejects it. Other
		/// rules impose nothing. Example: conditions resolving to 1 and 0 reject the candidate.
		/// </summary>
		private bool MeetsSelectionConditions(ElementRunSpace candidate, StockSelectionRuleType ruleType)
		{
			foreach (ResolvedSelectionRule rule in resolvedRules)
			{
				if (rule.GetRuleType() == ruleType && rule.GetSubRuleType() == StockSelectionSubRuleType.RankProperty && rule.HasSelectionCondition())
				{
					double selectionCondition = (double)rule.SelectionConditionInstance.Resolve((ExecutionContext)GetScope().GetOwner(), GetScope().GetOwner().ParentRunSpace, candidate, rule.GetRepeatGroupRowIndex());
					if (selectionCondition <= 0.0)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// These delegates are built once and bound to the shared SelectionFilters instance, so
		/// TrySelect calls pass them without allocating. Putaway uses StorageAreaFilter,
		/// StorageLocationFilter and RunSpaceOwnerAreaFilter, or the WithQuantity pair for areas
		/// and locations when quants cannot be auto-created. Removal uses AreaWithinFilter,
		/// LocationWithinFilter and RunSpaceWithQuantityFilter.
		/// </summary>
		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> StorageAreaFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesStorageArea);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> StorageLocationFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesStorageLocation);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> RunSpaceOwnerAreaFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesRunSpaceOwnerArea);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> AreaWithQuantityFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesAreaWithQuantity);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> LocationWithQuantityFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesLocationWithQuantity);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> AreaWithinFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesAreaWithin);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> LocationWithinFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesLocationWithin);

		private static readonly Func<StockRequirement, ElementRunSpace, double, bool> RunSpaceWithQuantityFilter = new Func<StockRequirement, ElementRunSpace, double, bool>(SelectionFilters.Instance.MatchesRunSpaceWithQuantity);

		/// <summary>
		/// This one has a different signature: StockCandidates applies it during enumeration,
		/// passing a quant and the area that owns the candidate list.
		/// </summary>
		private static readonly Func<ExecutionArgs, ElementRunSpace, bool> RunSpaceAreaFilter = new Func<ExecutionArgs, ElementRunSpace, bool>(SelectionFilters.Instance.MatchesRunSpaceArea);

		/// <summary>
		/// Works out the amount and, when it meets minimumAmount, has the run context's stock
		/// factory create a reservation against the given quant or a new token. Removal needs an
		/// existing quant.
		/// </summary>
		private bool TryCreateReservation(StockRequirement request, StorageRunSpaceBase storageArea, ExecutionArgs? stockQuantRunSpace, double minimumAmount, double maximumAmount, out StockReservation reservation)
		{
			reservation = null;

			if (GetScope().GetReservationType() == StockReservationType.Removal && stockQuantRunSpace is null)
			{
				return false;
			}

			// For putaway, the amount is the whole unreserved quantity when the location can
			// fulfill it; otherwise it is the value CanFulfill returns through runSpaceExpansion.
			// For removal, it is the smaller of the unreserved and the available quantity. Both
			// are then capped by maximumAmount. Example removal: unreserved 10, available 6,
			// maximum 8 gives 6.
			double adjustedAmount = Math.Min(GetScope().GetReservationType() == StockReservationType.Putaway ? (storageArea.CanFulfill(request.GetMaterial(), request.GetUnreservedQuantity(), out double runSpaceExpansion) ? request.GetUnreservedQuantity() : runSpaceExpansion) : Math.Min(request.GetUnreservedQuantity(), stockQuantRunSpace?.AvailableQuantity() ?? double.PositiveInfinity), maximumAmount);
			// Accepted when positive and not below minimumAmount, with a near-equal value (within
			// the tolerances given) counting as equal. Example: 6 against a minimum of 5 is
			// accepted, while 4 is rejected and traced.
			if (adjustedAmount > 0 && (adjustedAmount > minimumAmount || DoubleExtensions.IsApproximatelyEqual(adjustedAmount, minimumAmount, 1e-09, 1e-12)))
			{
				// Only putaway gets here without a quant. A token for the material is created on
				// the location so that the reservation has a target.
				stockQuantRunSpace ??= storageArea.CreateToken(GetScope().GetOwner(), request.GetMaterial());
				reservation = ((ElementRunSpace)GetScope().GetOwner()).GetRunContext().StockFactory().CreateReservation(GetScope().GetOwner(), GetScope().GetReservationType(), adjustedAmount, request, stockQuantRunSpace);
				return true;
			}
			if (GetScope().GetOwner().TraceFlag)
			{
				string format = (( GetScope().GetReservationType() == StockReservationType.Putaway) ? ResourceStrings.StockSelectionRuleEvaluatingStockPutawayRequirementTryCreateStockReservationFailed() : ResourceStrings.StockSelectionRuleEvaluatingStockRemovalRequirementTryCreateStockReservationFailed());
				string traceString = string.Format(format, (object)request.GetEntity().HierarchicalName, (object)request.GetIdNumber(), (object)adjustedAmount, (object)request.GetMaterial().HierarchicalName, (object)(stockQuantRunSpace?.Identifier().ToString() ?? "<unspecified>"), (object)storageArea.HierarchicalName);
				((ElementRunSpace)GetScope().GetOwner()).GetRunContext().traceMethod(GetScope().GetOwner(), ScopeKind.Scope0, traceString);
			}
			return false;
		}

		/// <summary>
		/// A lazily filtered view over an EntryQueue of quants. It also carries the element the
		/// quants belong to (Candidate), which trace code reads and the filter receives as its
		/// second argument. Passing it as IEnumerable boxes a copy, and every copy shares the same
		/// queue.
		/// </summary>
		private readonly struct StockCandidates : IEnumerable<ExecutionArgs>
		{
			internal readonly ElementRunSpace Candidate;

			private readonly EntryQueue<ExecutionArgs> queue;

			/// <summary>
			/// A null filter means every queue item is yielded.
			/// </summary>
			private readonly Func<ExecutionArgs, ElementRunSpace, bool>? filter;

			public StockCandidates(EntryQueue<ExecutionArgs> queue, ElementRunSpace candidate, Func<ExecutionArgs, ElementRunSpace, bool> filter = null)
			{
				Candidate = candidate;
				this.queue = queue;
				this.filter = filter;
			}

			/// <summary>
			/// Each call starts a new enumeration from the queue, so separate passes do not share a
			/// position.
			/// </summary>
			public IEnumerator<ExecutionArgs> GetEnumerator()
			{
				// The cast throws InvalidCastException if the returned enumerator does not
				// implement the QueueEntry enumerator interface.
				var enumerator = (IEnumerator<QueueEntry<ExecutionArgs>>)queue.CreateEnumerator();
				return new StockCandidateEnumerator(enumerator, Candidate, filter);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Skips queue entries the filter rejects and exposes each accepted entry's item as
			/// Current.
			/// </summary>
			private struct StockCandidateEnumerator : IEnumerator<ExecutionArgs>
			{
				private readonly IEnumerator<QueueEntry<ExecutionArgs>> entries;

				private readonly ElementRunSpace candidate;

				private readonly Func<ExecutionArgs, ElementRunSpace, bool>? filter;

				/// <summary>
				/// Null before the first successful MoveNext and after Reset.
				/// </summary>
				private ExecutionArgs? current;

				public StockCandidateEnumerator(IEnumerator<QueueEntry<ExecutionArgs>> entries, ElementRunSpace candidate, Func<ExecutionArgs, ElementRunSpace, bool> filter)
				{
					this.entries = entries;
					this.candidate = candidate;
					this.filter = filter;
					current = null;
				}

				public readonly ExecutionArgs Current
				{
					get
					{
						return current;
					}
				}

				readonly object System.Collections.IEnumerator.Current
				{
					get
					{
						return Current;
					}
				}

				/// <summary>
				/// Advances past rejected entries until one passes or the queue runs out. A false
				/// return leaves current at the last accepted item.
				/// </summary>
				public bool MoveNext()
				{
					while (entries.MoveNext())
					{
						if (filter is null || filter(entries.Current.GetItem(), candidate))
						{
							current = entries.Current.GetItem();
							return true;
						}
					}
					return false;
				}

				public void Reset()
				{
					current = null;
					entries.Reset();
				}

				public readonly void Dispose()
				{
				}
			}
		}

		/// <summary>
		/// A value-type record of one configured rule, including the parent-area condition that
		/// ResolveRules checks. Elements read from the list are copies, so its setters change only
		/// the copy in hand.
		/// </summary>
		private struct SelectionRule2 : IEquatable<SelectionRule2>
		{
			/// <summary>
			/// Passed as the row index to every resolution of this rule's expressions.
			/// </summary>
			private int repeatGroupRowIndex;

			private StockSelectionRuleType ruleType;

			private StockSelectionSubRuleType subRuleType;

			private bool hasSelectionCondition;

			private ElementHandle<NumericExpression> selectionConditionInstance;

			private ElementHandle<NumericExpression> sortValueInstance;

			private SortOrder sortOrder;

			/// <summary>
			/// When false, ResolveRules never resolves parentAreaConditionInstance and keeps the
			/// rule.
			/// </summary>
			private bool hasParentAreaCondition;

			private ElementHandle<NumericExpression> parentAreaConditionInstance;

			public SelectionRule2(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ElementHandle<NumericExpression> SelectionConditionPropertyInstance, ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, SortOrder sortOrder, bool hasParentAreaCondition, ElementHandle<NumericExpression> ParentStorageAreaConditionPropertyInstance)
			{
				this.repeatGroupRowIndex = repeatGroupRowIndex;
				this.ruleType = ruleType;
				this.subRuleType = subRuleType;
				this.hasSelectionCondition = hasSelectionCondition;
				selectionConditionInstance = SelectionConditionPropertyInstance;
				sortValueInstance = SortValueExpressionPropertyInstance;
				this.sortOrder = sortOrder;
				this.hasParentAreaCondition = hasParentAreaCondition;
				parentAreaConditionInstance = ParentStorageAreaConditionPropertyInstance;
			}

			public int GetRepeatGroupRowIndex()
			{
				return repeatGroupRowIndex;
			}

			public void SetRepeatGroupRowIndex(int value)
			{
				repeatGroupRowIndex = value;
			}

			public StockSelectionRuleType GetRuleType()
			{
				return ruleType;
			}

			public void SetRuleType(StockSelectionRuleType value)
			{
				ruleType = value;
			}

			public StockSelectionSubRuleType GetSubRuleType()
			{
				return subRuleType;
			}

			public void SetSubRuleType(StockSelectionSubRuleType value)
			{
				subRuleType = value;
			}

			public bool HasSelectionCondition()
			{
				return hasSelectionCondition;
			}

			public void SetHasSelectionCondition(bool value)
			{
				hasSelectionCondition = value;
			}

			public ElementHandle<NumericExpression> SelectionConditionInstance
			{
				get
				{
					return selectionConditionInstance;
				}
				set
				{
					selectionConditionInstance = value;
				}
			}

			public ElementHandle<NumericExpression> SortValueInstance
			{
				get
				{
					return sortValueInstance;
				}
				set
				{
					sortValueInstance = value;
				}
			}

			public SortOrder GetSortOrder()
			{
				return sortOrder;
			}

			public void SetSortOrder(SortOrder value)
			{
				sortOrder = value;
			}

			public bool HasParentAreaCondition()
			{
				return hasParentAreaCondition;
			}

			public void SetHasParentAreaCondition(bool value)
			{
				hasParentAreaCondition = value;
			}

			public ElementHandle<NumericExpression> ParentAreaConditionInstance
			{
				get
				{
					return parentAreaConditionInstance;
				}
				set
				{
					parentAreaConditionInstance = value;
				}
			}

			/// <summary>
			/// Produces text such as "Rule { RepeatGroupRowIndex = 2, RuleType = ..., ... }".
			/// PrintMembers always returns true, so a space always comes before the closing brace.
			/// </summary>
			public override string ToString()
			{
				StringBuilder output = new StringBuilder();
				output.Append("Rule");
				output.Append(" { ");
				if (PrintMembers(output))
				{
					output.Append(' ');
				}
				output.Append('}');
				return output.ToString();
			}

			private bool PrintMembers(StringBuilder builder)
			{
				builder.Append("RepeatGroupRowIndex = ");
				builder.Append(GetRepeatGroupRowIndex().ToString());
				builder.Append(", RuleType = ");
				builder.Append(GetRuleType().ToString());
				builder.Append(", SubRuleType = ");
				builder.Append(GetSubRuleType().ToString());
				builder.Append(", HasSelectionCondition = ");
				builder.Append(HasSelectionCondition().ToString());
				builder.Append(", SelectionConditionPropertyInstance = ");
				builder.Append(SelectionConditionInstance.ToString());
				builder.Append(", SortValueExpressionPropertyInstance = ");
				builder.Append(SortValueInstance.ToString());
				builder.Append(", SortOrder = ");
				builder.Append(GetSortOrder().ToString());
				builder.Append(", HasParentStorageAreaCondition = ");
				builder.Append(HasParentAreaCondition().ToString());
				builder.Append(", ParentStorageAreaConditionPropertyInstance = ");
				builder.Append(ParentAreaConditionInstance.ToString());
				return true;
			}

			public static bool operator !=(
			SelectionRule2 left,
			SelectionRule2 right)
			{
				return !(left == right);
			}

			public static bool operator ==(
			SelectionRule2 left,
			SelectionRule2 right)
			{
				return left.Equals(right);
			}

			/// <summary>
			/// Combines all nine fields in order, multiplying by -1521134295 and adding each
			/// field's hash. This relies on unchecked integer arithmetic, where overflow wraps.
			/// Rules equal under Equals give equal hashes.
			/// </summary>
			public override int GetHashCode()
			{
				return (((((((EqualityComparer<int>.Default.GetHashCode(repeatGroupRowIndex) * -1521134295 + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(ruleType)) * -1521134295 + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(subRuleType)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasSelectionCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(selectionConditionInstance)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(sortValueInstance)) * -1521134295 + EqualityComparer<SortOrder>.Default.GetHashCode(sortOrder)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasParentAreaCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(parentAreaConditionInstance);
			}

			public override bool Equals(object obj)
			{
				return (obj is SelectionRule2) && Equals((SelectionRule2)obj);
			}

			/// <summary>
			/// Compares every field with the default comparers, expression handles included.
			/// </summary>
			public bool Equals(SelectionRule2 other)
			{
				return (EqualityComparer<int>.Default.Equals(repeatGroupRowIndex, other.repeatGroupRowIndex) && EqualityComparer<StockSelectionRuleType>.Default.Equals(ruleType, other.ruleType) && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(subRuleType, other.subRuleType) && EqualityComparer<bool>.Default.Equals(hasSelectionCondition, other.hasSelectionCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(selectionConditionInstance, other.selectionConditionInstance) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(sortValueInstance, other.sortValueInstance) && EqualityComparer<SortOrder>.Default.Equals(sortOrder, other.sortOrder) && EqualityComparer<bool>.Default.Equals(hasParentAreaCondition, other.hasParentAreaCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(parentAreaConditionInstance, other.parentAreaConditionInstance));
			}

			/// <summary>
			/// The out parameters follow the constructor's order, so a rule can be taken apart and
			/// rebuilt unchanged.
			/// </summary>
			public void Deconstruct(out int repeatGroupRowIndex, out StockSelectionRuleType ruleType, out StockSelectionSubRuleType subRuleType, out bool hasSelectionCondition, out ElementHandle<NumericExpression> SelectionConditionPropertyInstance, out ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, out SortOrder sortOrder, out bool hasParentAreaCondition, out ElementHandle<NumericExpression> ParentStorageAreaConditionPropertyInstance)
			{
				repeatGroupRowIndex = GetRepeatGroupRowIndex();
				ruleType = GetRuleType();
				subRuleType = GetSubRuleType();
				hasSelectionCondition = HasSelectionCondition();
				SelectionConditionPropertyInstance = SelectionConditionInstance;
				SortValueExpressionPropertyInstance = SortValueInstance;
				sortOrder = GetSortOrder();
				hasParentAreaCondition = HasParentAreaCondition();
				ParentStorageAreaConditionPropertyInstance = ParentAreaConditionInstance;
			}
		}

		/// <summary>
		/// A rule that passed its parent-area condition at the current area. It keeps only what
		/// TrySelect needs, and its position in resolvedRules is its sort-key slot.
		/// </summary>
		private struct ResolvedSelectionRule : IEquatable<ResolvedSelectionRule>
		{
			private int repeatGroupRowIndex;

			private StockSelectionRuleType ruleType;

			private StockSelectionSubRuleType subRuleType;

			private bool hasSelectionCondition;

			private ElementHandle<NumericExpression> selectionConditionInstance;

			private ElementHandle<NumericExpression> sortValueInstance;

			private SortOrder sortOrder;

			public ResolvedSelectionRule(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ElementHandle<NumericExpression> SelectionConditionPropertyInstance, ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, SortOrder sortOrder)
			{
				this.repeatGroupRowIndex = repeatGroupRowIndex;
				this.ruleType = ruleType;
				this.subRuleType = subRuleType;
				this.hasSelectionCondition = hasSelectionCondition;
				selectionConditionInstance = SelectionConditionPropertyInstance;
				sortValueInstance = SortValueExpressionPropertyInstance;
				this.sortOrder = sortOrder;
			}

			public int GetRepeatGroupRowIndex()
			{
				return repeatGroupRowIndex;
			}

			public void SetRepeatGroupRowIndex(int value)
			{
				repeatGroupRowIndex = value;
			}

			public StockSelectionRuleType GetRuleType()
			{
				return ruleType;
			}

			public void SetRuleType(StockSelectionRuleType value)
			{
				ruleType = value;
			}

			public StockSelectionSubRuleType GetSubRuleType()
			{
				return subRuleType;
			}

			public void SetSubRuleType(StockSelectionSubRuleType value)
			{
				subRuleType = value;
			}

			public bool HasSelectionCondition()
			{
				return hasSelectionCondition;
			}

			public void SetHasSelectionCondition(bool value)
			{
				hasSelectionCondition = value;
			}

			public ElementHandle<NumericExpression> SelectionConditionInstance
			{
				get
				{
					return selectionConditionInstance;
				}
				set
				{
					selectionConditionInstance = value;
				}
			}

			public ElementHandle<NumericExpression> SortValueInstance
			{
				get
				{
					return sortValueInstance;
				}
				set
				{
					sortValueInstance = value;
				}
			}

			public SortOrder GetSortOrder()
			{
				return sortOrder;
			}

			public void SetSortOrder(SortOrder value)
			{
				sortOrder = value;
			}

			/// <summary>
			/// Same output shape as SelectionRule2 under the name ResolvedRule, listing the seven
			/// fields kept.
			/// </summary>
			public override string ToString()
			{
				StringBuilder output = new StringBuilder();
				output.Append("ResolvedRule");
				output.Append(" { ");
				if (PrintMembers(output))
				{
					output.Append(' ');
				}
				output.Append('}');
				return output.ToString();
			}

			private bool PrintMembers(StringBuilder builder)
			{
				builder.Append("RepeatGroupRowIndex = ");
				builder.Append(GetRepeatGroupRowIndex().ToString());
				builder.Append(", RuleType = ");
				builder.Append(GetRuleType().ToString());
				builder.Append(", SubRuleType = ");
				builder.Append(GetSubRuleType().ToString());
				builder.Append(", HasSelectionCondition = ");
				builder.Append(HasSelectionCondition().ToString());
				builder.Append(", SelectionConditionPropertyInstance = ");
				builder.Append(SelectionConditionInstance.ToString());
				builder.Append(", SortValueExpressionPropertyInstance = ");
				builder.Append(SortValueInstance.ToString());
				builder.Append(", SortOrder = ");
				builder.Append(GetSortOrder().ToString());
				return true;
			}

			public static bool operator !=(
			ResolvedSelectionRule left,
			ResolvedSelectionRule right)
			{
				return !(left == right);
			}

			public static bool operator ==(
			ResolvedSelectionRule left,
			ResolvedSelectionRule right)
			{
				return left.Equals(right);
			}

			/// <summary>
			/// Same multiply-and-add scheme as SelectionRule2, over the seven fields.
			/// </summary>
			public override int GetHashCode()
			{
				return (((((EqualityComparer<int>.Default.GetHashCode(repeatGroupRowIndex) * -1521134295 + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(ruleType)) * -1521134295 + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(subRuleType)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasSelectionCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(selectionConditionInstance)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(sortValueInstance)) * -1521134295 + EqualityComparer<SortOrder>.Default.GetHashCode(sortOrder);
			}

			public override bool Equals(object obj)
			{
				return (obj is ResolvedSelectionRule) && Equals((ResolvedSelectionRule)obj);
			}

			public bool Equals(ResolvedSelectionRule other)
			{
				return (EqualityComparer<int>.Default.Equals(repeatGroupRowIndex, other.repeatGroupRowIndex) && EqualityComparer<StockSelectionRuleType>.Default.Equals(ruleType, other.ruleType) && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(subRuleType, other.subRuleType) && EqualityComparer<bool>.Default.Equals(hasSelectionCondition, other.hasSelectionCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(selectionConditionInstance, other.selectionConditionInstance) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(sortValueInstance, other.sortValueInstance) && EqualityComparer<SortOrder>.Default.Equals(sortOrder, other.sortOrder));
			}

			public void Deconstruct(out int repeatGroupRowIndex, out StockSelectionRuleType ruleType, out StockSelectionSubRuleType subRuleType, out bool hasSelectionCondition, out ElementHandle<NumericExpression> SelectionConditionPropertyInstance, out ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, out SortOrder sortOrder)
			{
				repeatGroupRowIndex = GetRepeatGroupRowIndex();
				ruleType = GetRuleType();
				subRuleType = GetSubRuleType();
				hasSelectionCondition = HasSelectionCondition();
				SelectionConditionPropertyInstance = SelectionConditionInstance;
				SortValueExpressionPropertyInstance = SortValueInstance;
				sortOrder = GetSortOrder();
			}
		}

		/// <summary>
		/// Holds the filter methods behind the static delegates. Each method casts the candidate to
		/// the element kind it expects. Math.Max(amount, double.Epsilon) raises a zero or negative
		/// amount to the smallest positive double, so the capacity checks still ask for some room.
		/// </summary>
		[Serializable]
		private sealed class SelectionFilters
		{
			public static readonly SelectionFilters Instance = new SelectionFilters();

			/// <summary>
			/// Putaway area check: the area must be able to take the material in that amount.
			/// </summary>
			internal bool MatchesStorageArea(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				return ((StorageGroup)candidate).CanTake(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double runSpaceExpansion);
			}

			internal bool MatchesStorageLocation(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				return ((StorageRunSpaceBase)candidate).CanFulfill(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double runSpaceExpansion);
			}

			internal bool MatchesRunSpaceOwnerArea(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				ExecutionArgs candidateRunSpace = (ExecutionArgs)candidate;
				// The quant must hold the very same material object as the request (a reference
				// comparison), and its bin must be able to take the amount.
				return ReferenceEquals(candidateRunSpace.MaterialType(), request.GetMaterial()) && candidateRunSpace.StorageBin().CanFulfill(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double runSpaceExpansion);
			}

			internal bool MatchesAreaWithQuantity(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				StorageGroup parentStorageArea = (StorageGroup)candidate;
				// The area must be able to take the amount and already hold a positive primary
				// amount of the material.
				return parentStorageArea.CanTake(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double sourceStorageAreaCapacity) && parentStorageArea.GetPrimaryAmount(request.GetMaterial()) > 0;
			}

			internal bool MatchesLocationWithQuantity(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				StorageRunSpaceBase storageArea = (StorageRunSpaceBase)candidate;
				// The location must be able to fulfill the amount and have positive inflow of the
				// material.
				return storageArea.CanFulfill(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double runSpaceExpansion) && storageArea.GetInflow(request.GetMaterial()) > 0;
			}

			internal bool MatchesAreaWithin(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				// Removal-side area check through CanTakeUpTo, with the same floor on the amount.
				return ((StorageGroup)candidate).CanTakeUpTo(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double sourceStorageAreaCapacity);
			}

			internal bool MatchesLocationWithin(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				// Removal-side location check through CanFulfillReserved, with the same floor on
				// the amount.
				return ((StorageRunSpaceBase)candidate).CanFulfillReserved(request.GetMaterial(), Math.Max(amount, double.Epsilon), out double destinationStorageAreaCapacity);
			}

			internal bool MatchesRunSpaceWithQuantity(StockRequirement request, ElementRunSpace candidate, double amount)
			{
				ExecutionArgs runSpace = (ExecutionArgs)candidate;
				// The quant must hold exactly the requested material, have positive available
				// quantity, and that quantity must reach amount, with near-equal values counting.
				// amount is not floored here. Example: available 7 against 5 passes, 3 fails, and
				// with amount 0 any positive availability passes.
				return ReferenceEquals(runSpace.MaterialType(), request.GetMaterial()) && runSpace.AvailableQuantity() > 0 && (runSpace.AvailableQuantity() > amount || DoubleExtensions.IsApproximatelyEqual(runSpace.AvailableQuantity(), amount, 1e-09, 1e-12));
			}

			internal bool MatchesRunSpaceArea(ExecutionArgs runSpace, ElementRunSpace candidateParent)
			{
				// Keeps quants whose bin is a linked unit of the given area. StockCandidates calls
				// it with currentArea as that area.
				return ((StorageGroup)candidateParent).IsLinkedUnit(runSpace.StorageBin());
			}
		}
	}
}
