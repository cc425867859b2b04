/*
 * Turns the rows of a selection rule repeat group into stock selectors and tries them in order to
 * reserve a stock requirement. Initialize reads each usable row once into a SelectionRule2 value.
 * Each TryReserve call then runs build, which drops rules whose stock requirement condition fails
 * for that request. Build groups the rest by phase number and starting storage area into selectors
 * borrowed from the run context's ReservationCandidatePool, then sorts them. The request keeps
 * those selectors until the next build or Reset returns them through cleanup. Reset must run
 * before the object is initialized again, since Initialize appends to the rule list without
 * clearing it.
 */
using AllocationModel;
using App.Reservations;
using Calendars;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Textures;
using System;
using System.Collections.Generic;
using System.Text;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ConnectionArgument = ModelElements.ConnectionArgument;

namespace Allocation
{
	/// <summary>
	/// Holds the stock selection rules of a request and the selectors built from them.
	/// </summary>
	internal class StockReservationRequest
	{
		/// <summary>
		/// Token that supplies the execution context, parent run space and run context for every
		/// resolution here; set by Initialize and cleared by Reset, after cleanup has used it to
		/// return the selectors.
		/// </summary>
		private TokenRunSpace2 owner;

		/// <summary>
		/// Removal when the token's trace info is a ReserveStockInstance, otherwise Putaway; within
		/// this class it only chooses which trace messages are written.
		/// </summary>
		private StockReservationType reservationType;

		/// <summary>
		/// Together with the two counters below, counts by type the rules that passed their stock
		/// requirement condition in the last build; cleanup zeroes them and they feed only the
		/// resolved-rules trace message.
		/// </summary>
		private int exactMatchRuleCount;

		private int underRuleCount;

		private int overRuleCount;

		/// <summary>
		/// Backing field for Source; the setter keeps the initialized handler attached to exactly
		/// the entity stored here.
		/// </summary>
		private TravelingEntity source;

		/// <summary>
		/// Created once in the constructor and reused for every add and remove on the source
		/// entity.
		/// </summary>
		private readonly EventHandler sourceInitializedHandler;

		/// <summary>
		/// Rules read by Initialize in repeat group row order, without the skipped rows and the
		/// rows with no starting storage area; they stay across TryReserve calls until Reset clears
		/// them.
		/// </summary>
		private readonly List<SelectionRule2> selectionRules = new List<SelectionRule2>();

		/// <summary>
		/// Selectors made by the last build, after sorting; TryReserve walks them in this order.
		/// </summary>
		private readonly List<StockSelector> pools = new List<StockSelector>();

		/// <summary>
		/// Maps a (phase number, starting storage area) pair to the index in pools of the selector
		/// that collects that pair's rules, so rules sharing both values go to one selector.
		/// </summary>
		private readonly Dictionary<ValueTuple<int, StorageGroup>, int> activePools = new Dictionary<ValueTuple<int, StorageGroup>, int>();

		public StockReservationRequest()
		{
			sourceInitializedHandler = new EventHandler(onSourceInitialized);
		}

		/// <summary>
		/// Sets the source and owner, picks the reservation type from the token and appends one
		/// SelectionRule2 per usable row; the condition and sort expressions are kept as handles
		/// and evaluated later by build and the selectors.
		/// </summary>
		internal void Initialize(TravelingEntity entity, TokenRunSpace2 token, RepeatGroup selectionRuleRepeatGroup)
		{
			// Going through the Source setter attaches the initialized handler to the new entity
			// and detaches it from any previous one.
			Source = entity;

			// The owner has to be set before the row loop, which resolves its rule values through
			// GetOwner().
			SetOwner(token);

			int repeatGroupCount;

			StockReservationType stockReservationType;

			// A token whose trace info is a ReserveStockInstance yields Removal; any other trace
			// info, null included, yields Putaway.
			if (token.traceInfo is ReserveStockInstance)
				stockReservationType = StockReservationType.Removal;
			else
				stockReservationType = StockReservationType.Putaway;

			SetReservationType(stockReservationType);

			// Rows are visited from 0 up to this count minus 1; a count of 0 or less adds no
			// rules.
			repeatGroupCount = selectionRuleRepeatGroup.GetRowCount((ExecutionContext)token, token.ParentRunSpace, (ElementRunSpace)null);

			for (int row = 0; row < repeatGroupCount; row++)
			{
				// The using block disposes the row scope on every exit from the iteration,
				// including the continue statements below.
				using (ResolutionScope repeatGroupRow = selectionRuleRepeatGroup.CreateRowScope(row, (ExecutionContext)token, token.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
				{
					ElementHandle<NumericExpression> skipRowHandle = repeatGroupRow.CreateHandle<NumericExpression>(7);

					// A skip value above 0 drops the whole row; 0 or a negative value keeps it.
					if ((double)skipRowHandle.Resolve((ExecutionContext)token, token.ParentRunSpace, row) > 0d)
					{
						// Skip entire row
						continue;
					}

					ElementHandle<NumericExpression> phaseNumberHandle = repeatGroupRow.CreateHandle<NumericExpression>(0);

					// The int cast truncates toward zero, so a resolved 2.7 becomes phase 2 and
					// -1.5 becomes phase -1.
					int phaseNumber = (int)phaseNumberHandle.Resolve((ExecutionContext)GetOwner(), GetOwner().ParentRunSpace, row).GetNumber();

					ElementHandle<ElementPropertyInstance> startingStorageAreaHandle = repeatGroupRow.CreateHandle<ElementPropertyInstance>(1);

					// StartingStorageAreaRunSpace
					StorageGroup startingStorageAreaRunSpace = ElementResolver.ResolveSpecificElementByProperty<StorageGroup, ElementPropertyInstance>((ExecutionContext)GetOwner(), startingStorageAreaHandle, row, false, false);

					// A row whose starting storage area resolves to null is dropped without any
					// trace message.
					if (startingStorageAreaRunSpace == null)
					{
						continue;
					}

					ElementHandle<EnumGridProperty> stockSelectionRuleHandle = repeatGroupRow.CreateHandle<EnumGridProperty>(2);

					ElementHandle<EnumGridProperty> stockSelectionSubRuleHandle = repeatGroupRow.CreateHandle<EnumGridProperty>(3);

					ElementHandle<NumericExpression> selectionConditionPropertyInstance = repeatGroupRow.CreateHandle<NumericExpression>(4);
					ElementHandle<NumericExpression> sortValueExpressionPropertyInstance = repeatGroupRow.CreateHandle<NumericExpression>(5);

					ElementHandle<EnumGridProperty> sortOrderHandle = repeatGroupRow.CreateHandle<EnumGridProperty>(6);

					ElementHandle<NumericExpression> stockRequirementConditionPropertyInstance = repeatGroupRow.CreateHandle<NumericExpression>(8);

					ElementHandle<NumericExpression> parentStorageAreaConditionPropertyInstance = repeatGroupRow.CreateHandle<NumericExpression>(9);

					// Rule type, sub-rule type, sort order and the three Has flags are fixed here
					// for the life of the rule, while the condition and sort expressions stay
					// handles that are evaluated later.
					StockSelectionRuleType stockSelectionRule = (StockSelectionRuleType)stockSelectionRuleHandle.ResolveEnum(GetOwner(), GetOwner().ParentRunSpace, row);

					StockSelectionSubRuleType stockSelectionSubRule = (StockSelectionSubRuleType)stockSelectionSubRuleHandle.ResolveEnum(GetOwner(), GetOwner().ParentRunSpace, row);

					SortOrder sortOrder = (SortOrder)sortOrderHandle.ResolveEnum(GetOwner(), GetOwner().ParentRunSpace, row);

					bool hasSelectionCondition = selectionConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, row);

					bool hasStockRequirementCondition = stockRequirementConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, row);

					bool hasParentStorageAreaCondition = parentStorageAreaConditionPropertyInstance.ResolveFlag(token, token.ParentRunSpace, row);

					// The rule stores the repeat group row index, not its position in
					// selectionRules, because skipped rows leave gaps; build uses it to resolve
					// the row's stock requirement condition and passes it to the selector.
					selectionRules.Add(new SelectionRule2(row, phaseNumber, startingStorageAreaRunSpace, stockSelectionRule, stockSelectionSubRule, hasSelectionCondition, selectionConditionPropertyInstance, sortValueExpressionPropertyInstance, sortOrder, hasStockRequirementCondition, stockRequirementConditionPropertyInstance, hasParentStorageAreaCondition, parentStorageAreaConditionPropertyInstance));
				}
			}
		}

		// Gets or sets the entity the request belongs to.
		public TravelingEntity Source
		{
			get
			{
				return source;
			}
			// Assigning the current entity again does nothing, so this setter never adds the
			// handler twice for one entity; otherwise the handler is removed from the old entity
			// before the new one gets it, and null only detaches.
			set
			{
				if (value != source)
				{
					if (source != null)
					{
						((PopulationAgent)source).RemoveInitializedHandler(sourceInitializedHandler);
					}

					source = value;

					if (source != null)
					{
						((PopulationAgent)source).AddInitializedHandler(sourceInitializedHandler);
					}
				}
			}
		}

		/// <summary>
		/// Gets the token associated with the request.
		/// </summary>
		/// <returns>The token associated with the request.</returns>
		public TokenRunSpace2 GetOwner()
		{
			return owner;
		}

		private void SetOwner(TokenRunSpace2 value)
		{
			owner = value;
		}

		/// <summary>
		/// Gets the reservation type of the request.
		/// </summary>
		/// <returns>The reservation type of the request.</returns>
		public StockReservationType GetReservationType()
		{
			return reservationType;
		}

		private void SetReservationType(StockReservationType value)
		{
			reservationType = value;
		}

		/// <summary>
		/// Tries each selector in turn to reserve the requested stock.
		/// </summary>
		/// <param name="stock">The stock request.</param>
		/// <param name="quantityState">The state that receives the quantity of the selector being tried.</param>
		/// <param name="destinationState">The state that receives the storage area of the selector being tried.</param>
		/// <param name="quantityToRequestExpression">The expression for the quantity to request.</param>
		/// <param name="quantityToUseExpression">The expression for the quantity to use.</param>
		/// <param name="reservation">An out parameter which contains a reference to a StockReservation object if a selector returns true.</param>
		/// <returns>A Boolean value indicating the request was found and reserved if true.</returns>
		internal bool TryReserve(StockRequirement stock, ModelElements.ConnectionArgument quantityState, ModelElements.ConnectionArgument destinationState, NumericExpression quantityToRequestExpression, NumericExpression quantityToUseExpression, out StockReservation reservation)
		{
			// Set the stock selection context, so that the stock selection functions can
			// determine the context.
			((ElementRunSpace)GetOwner()).GetRunContext().CurrentStockRequest = stock;

			// Stays false unless some selector's TryReserve succeeds.
			bool foundRule;

			// The trace text is built only when the owner's trace flag is set; its arguments are
			// the requirement's entity name, id number, unreserved quantity and material name.
			if (GetOwner().TraceFlag == true)
			{
				string traceData = GetReservationType() == StockReservationType.Putaway ? ResourceStrings.StockSelectionRulesListEvaluatingStockPutawayRequirement() : ResourceStrings.StockSelectionRulesListEvaluatingStockRemovalRequirement();

				string traceInfo = string.Format(traceData, new object[] { 
								stock.GetEntity().HierarchicalName,
								stock.GetIdNumber(),
								stock.GetUnreservedQuantity(),
								stock.GetMaterial().HierarchicalName});

				((ElementRunSpace)GetOwner()).GetRunContext().traceMethod(GetOwner(), ScopeKind.Scope0, traceInfo);
			}

			// Build runs after CurrentStockRequest is set, so the stock requirement conditions it
			// resolves do so with this requirement as context; it first releases the selectors
			// from the previous call.
			this.build(stock);

			reservation = null;

			foundRule = false;

			// Empty when no row survived Initialize or every rule failed its stock requirement
			// condition; the method then returns false with reservation null.
			if (this.pools.Count == 0)
			{
				// No rules exist.  This is unexpected, but if no rules exist, the
				// selection should return false.

				if (GetOwner().TraceFlag == true)
				{
					// The failure message uses the same four requirement values as the opening
					// trace.
					string traceData = GetReservationType() == StockReservationType.Putaway ? ResourceStrings.StockSelectionRulesListStockPutawayRequirementEvaluationFailedNoResolvedRules() : ResourceStrings.StockSelectionRulesListStockRemovalRequirementEvaluationFailedNoResolvedRules();

					string traceInfo = string.Format(traceData, new object[] { 
								stock.GetEntity().HierarchicalName,
								stock.GetIdNumber(),
								stock.GetUnreservedQuantity(),
								stock.GetMaterial().HierarchicalName});

					((ElementRunSpace)GetOwner()).GetRunContext().traceMethod(GetOwner(), ScopeKind.Scope0, traceInfo);
				}
			}
			else
			{
				// Selectors are tried in sorted order, and the first whose TryReserve returns true
				// ends the search with its reservation.
				foreach (StockSelector stockSelectorPool in pools)
				{
					// The quantity state is written only when its binding reports status 0, and it
					// receives the selector's priority as a double, so priority 3 is stored as
					// 3.0.
					VariableBinding stockQuantityExpression = ElementResolver.ResolveStateOfType((ExecutionContext)GetOwner(), quantityState, ElementResolver.StateValueDataType.UnitlessNumber);

					if (stockQuantityExpression.GetStatus() == 0)
					{
						StateAssignmentHelper.AssignStateVariable(GetOwner(), new ElementHandle<ConnectionArgument>(quantityState), stockQuantityExpression, (ExpressionValue)(double)stockSelectorPool.GetPriority());
					}

					// The destination state receives the selector's storage area as an element
					// reference, under the same status 0 check.
					VariableBinding stockDestinationExpression = ElementResolver.ResolveStateOfType((ExecutionContext)GetOwner(), destinationState, ElementResolver.StateValueDataType.ObjectOrElementReference);

					if (stockDestinationExpression.GetStatus() == 0)
					{
						StateAssignmentHelper.AssignStateVariable(GetOwner(), new ElementHandle<ConnectionArgument>(destinationState), stockDestinationExpression, (ExpressionValue)(ElementRunSpace)stockSelectorPool.GetArea());
					}

					// Both quantities are evaluated after the two states are written, so an
					// expression reading those states sees the values of the selector being tried
					// and can differ from one selector to the next.
					double quantityToRequest = quantityToRequestExpression.Evaluate(GetOwner(), GetOwner().ParentRunSpace).GetNumber();

					double quantityToUse = quantityToUseExpression.Evaluate(GetOwner(), GetOwner().ParentRunSpace).GetNumber();

					if (GetOwner().TraceFlag == true)
					{
						// Lists the selector's priority, its area name and the two quantities just
						// evaluated.
						string traceInfo = ResourceStrings.StockSelectionRulesListSearchPhaseParameters();

						traceInfo = string.Format(traceInfo, new object[]
									{
										stockSelectorPool.GetPriority(),
										stockSelectorPool.GetArea().HierarchicalName,
										quantityToRequest,
										quantityToUse
									});

						((ElementRunSpace)GetOwner()).GetRunContext().traceMethod(GetOwner(), ScopeKind.Scope0, traceInfo);
					}

					// On false the loop goes on and the next selector overwrites foundRule, so
					// failure of the last selector makes the method return false.
					foundRule = stockSelectorPool.TryReserve(stock, quantityToRequest, quantityToUse, out reservation);

					if (foundRule == true)
					{
						break;
					}
				}
			}

			return foundRule;
		}

		/// <summary>
		/// Releases all references to model entities from the request to prepare for reuse.
		/// </summary>
		internal void Reset()
		{
			// cleanup runs while the owner is still set, because it reaches the candidate pool
			// through the owner's run context.
			cleanup();

			// Emptying the rules lets a later Initialize append a fresh set.
			selectionRules.Clear();

			// Setting Source to null detaches the initialized handler from the entity.
			Source = null;

			SetOwner(null);
		}

		private void build(StockRequirement stock)
		{
			// Returns the previous selectors to the candidate pool and zeroes the counters, so
			// each build starts with empty pools and an empty map.
			cleanup();

			foreach (SelectionRule2 activeRule in selectionRules)
			{
				// A rule with this flag set is kept only when its condition resolves above 0 for
				// its row; rules without the flag are always kept.
				if (activeRule.GetHasStockRequirementCondition() == true)
				{
					if ((double)activeRule.StockRequirementConditionProperty.Resolve((ExecutionContext)GetOwner(), GetOwner().ParentRunSpace, activeRule.GetRepeatGroupRowIndex()) <= 0d)
					{
						continue;
					}
				}

				int rulePoolIndex;

				// For example, rules for (phase 1, area A), (phase 1, area A) and (phase 2, area
				// A) give two selectors: the first gets two rules in list order and the second
				// gets one.
				if (activePools.TryGetValue(new ValueTuple<int, StorageGroup>(activeRule.GetPhaseNumber(), activeRule.GetStartingRunSpace()), out rulePoolIndex) == false)
				{
					// A selector is borrowed from the run context's candidate pool and configured
					// with this request, the phase and the area; cleanup returns it later.
					pools.Add(((ElementRunSpace)GetOwner()).GetRunContext().GetReservationCandidatePool().Acquire(this, activeRule.GetPhaseNumber(), activeRule.GetStartingRunSpace()));

					rulePoolIndex = pools.Count - 1;

					activePools.Add(new ValueTuple<int, StorageGroup>(activeRule.GetPhaseNumber(), activeRule.GetStartingRunSpace()), rulePoolIndex);
				}

				// Each rule that passed the filter goes to its pair's selector in selectionRules
				// order.
				pools[rulePoolIndex].AddRule(activeRule.GetRepeatGroupRowIndex(), activeRule.GetRuleType(), activeRule.GetSubRuleType(), activeRule.GetHasSelectionCondition(), activeRule.SelectionConditionProperty, activeRule.SortValueExpressionProperty, activeRule.GetSortOrder(), activeRule.GetHasParentStorageAreaCondition(), activeRule.ParentStorageAreaConditionProperty);

				// Rule types other than these three are still added to a selector but are left out
				// of the trace counts.
				switch (activeRule.GetRuleType())
				{
					case StockSelectionRuleType.ExactMatch:
						{
							exactMatchRuleCount++;
						}
						break;
					case StockSelectionRuleType.Under:
						{
							underRuleCount++;
						}
						break;
					case StockSelectionRuleType.Over:
						{
							overRuleCount++;
						}
						break;
				}
			}

			// Sorting uses StockSelector's own comparison and fixes the order TryReserve tries the
			// selectors in; activePools is not read again before cleanup clears it.
			pools.Sort();

			if (GetOwner().TraceFlag == true)
			{
				string traceData = GetReservationType() == StockReservationType.Putaway ? ResourceStrings.StockSelectionRulesListEvaluatingStockPutawayRequirementResolvedRules() : ResourceStrings.StockSelectionRulesListEvaluatingStockRemovalRequirementResolvedRules();

				// The second argument is the sum of the three counts, so 2 exact match, 1 under
				// and 0 over rules report 3.
				string traceInfo = string.Format(traceData, new object[]
							{
								stock.GetEntity().HierarchicalName,
								exactMatchRuleCount + underRuleCount + overRuleCount,
								stock.GetIdNumber(),
								stock.GetUnreservedQuantity(),
								stock.GetMaterial().HierarchicalName,
								exactMatchRuleCount,
								underRuleCount,
								overRuleCount
							});

				((ElementRunSpace)GetOwner()).GetRunContext().traceMethod(GetOwner(), ScopeKind.Scope0, traceInfo);
			}
		}

		/// <summary>
		/// Hands each selector back to the candidate pool, which resets it, then empties pools and
		/// the map and zeroes the counters; selectionRules is kept so build can run again.
		/// </summary>
		private void cleanup()
		{
			foreach (StockSelector stockSelectorPool in pools)
			{
				((ElementRunSpace)GetOwner()).GetRunContext().GetReservationCandidatePool().Release(stockSelectorPool);
			}

			pools.Clear();

			activePools.Clear();

			exactMatchRuleCount = 0;

			underRuleCount = 0;

			overRuleCount = 0;
		}

		// This function gets called when the source entity is initialized.
		private void onSourceInitialized(object sender, System.EventArgs e)
		{
			// Clear the source.
			Source = null;
		}

		/// <summary>
		/// Value type holding one row's rule settings; equality, hashing and Deconstruct all cover
		/// the same thirteen fields.
		/// </summary>
		private struct SelectionRule2 : IEquatable<SelectionRule2>
		{
			/// <summary>
			/// Repeat group row the rule came from, used later to resolve that row's expressions.
			/// </summary>
			private int repeatGroupRowIndexValue;
			private int phaseNumberValue;
			private StorageGroup startingStorageAreaRunSpace;
			private StockSelectionRuleType ruleType;
			private StockSelectionSubRuleType subRuleType;
			private bool hasSelectionCondition;
			private ElementHandle<NumericExpression> selectionConditionPropertyInstance;
			private ElementHandle<NumericExpression> sortValueExpressionPropertyInstance;
			private SortOrder sortOrder;
			private bool hasStockRequirementCondition;
			private ElementHandle<NumericExpression> stockRequirementConditionPropertyInstance;
			private bool hasParentStorageAreaCondition;
			private ElementHandle<NumericExpression> parentStorageAreaConditionPropertyInstance;

			public SelectionRule2(int RepeatGroupRowIndexArg, int PhaseNumberArg, StorageGroup StartingStorageAreaRunSpace, StockSelectionRuleType RuleType, StockSelectionSubRuleType SubRuleType, bool HasSelectionCondition, ElementHandle<NumericExpression> SelectionConditionPropertyInstance, ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, SortOrder SortOrder, bool HasStockRequirementCondition, ElementHandle<NumericExpression> StockRequirementConditionPropertyInstance, bool HasParentStorageAreaCondition, ElementHandle<NumericExpression> ParentStorageAreaConditionPropertyInstance)
			{
				repeatGroupRowIndexValue = RepeatGroupRowIndexArg;
				phaseNumberValue = PhaseNumberArg;
				startingStorageAreaRunSpace = StartingStorageAreaRunSpace;
				ruleType = RuleType;
				subRuleType = SubRuleType;
				hasSelectionCondition = HasSelectionCondition;
				selectionConditionPropertyInstance = SelectionConditionPropertyInstance;
				sortValueExpressionPropertyInstance = SortValueExpressionPropertyInstance;
				sortOrder = SortOrder;
				hasStockRequirementCondition = HasStockRequirementCondition;
				stockRequirementConditionPropertyInstance = StockRequirementConditionPropertyInstance;
				hasParentStorageAreaCondition = HasParentStorageAreaCondition;
				parentStorageAreaConditionPropertyInstance = ParentStorageAreaConditionPropertyInstance;
			}

			/// <summary></summary>
			/// <returns>The index of the row in the repeat group for the specified phase and selection rule.</returns>
			public int GetRepeatGroupRowIndex()
			{
				return repeatGroupRowIndexValue;
			}

			public void SetRepeatGroupRowIndex(int value)
			{
				repeatGroupRowIndexValue = value;
			}

			/// <summary></summary>
			/// <returns>The phase number of the specified selection rule.</returns>
			public int GetPhaseNumber()
			{
				return phaseNumberValue;
			}

			public void SetPhaseNumber(int value)
			{
				phaseNumberValue = value;
			}

			/// <summary></summary>
			/// <returns>The storage area to treat as the starting storage area when evaluating this pool.</returns>
			public StorageGroup GetStartingRunSpace()
			{
				return startingStorageAreaRunSpace;
			}

			public void SetStartingRunSpace(StorageGroup value)
			{
				startingStorageAreaRunSpace = value;
			}

			/// <summary></summary>
			/// <returns>The type of the selection rule.</returns>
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

			/// <summary></summary>
			/// <returns>Whether or not to use the rule for selection, based on the selection condition.</returns>
			public bool GetHasSelectionCondition()
			{
				return hasSelectionCondition;
			}

			public void SetHasSelectionCondition(bool value)
			{
				hasSelectionCondition = value;
			}

			/// <summary></summary>
			/// <returns>The hidden property instance for the selection condition expression.</returns>
			public ElementHandle<NumericExpression> SelectionConditionProperty
			{
				get
				{
					return selectionConditionPropertyInstance;
				}
				set
				{
					selectionConditionPropertyInstance = value;
				}
			}

			/// <summary></summary>
			/// <returns>The hidden property instance for the sort expression.</returns>
			public ElementHandle<NumericExpression> SortValueExpressionProperty
			{
				get
				{
					return sortValueExpressionPropertyInstance;
				}
				set
				{
					sortValueExpressionPropertyInstance = value;
				}
			}

			/// <summary></summary>
			/// <returns>The Sort Order to use for the given rule.</returns>
			public SortOrder GetSortOrder()
			{
				return sortOrder;
			}

			public void SetSortOrder(SortOrder value)
			{
				sortOrder = value;
			}

			public bool GetHasStockRequirementCondition()
			{
				return hasStockRequirementCondition;
			}

			public void SetHasStockRequirementCondition(bool value)
			{
				hasStockRequirementCondition = value;
			}

			/// <summary></summary>
			/// <returns>The hidden property instance for the stock requirement condition expression.</returns>
			public ElementHandle<NumericExpression> StockRequirementConditionProperty
			{
				get
				{
					return stockRequirementConditionPropertyInstance;
				}
				set
				{
					stockRequirementConditionPropertyInstance = value;
				}
			}

			public bool GetHasParentStorageAreaCondition()
			{
				return hasParentStorageAreaCondition;
			}

			public void SetHasParentStorageAreaCondition(bool value)
			{
				hasParentStorageAreaCondition = value;
			}

			/// <summary></summary>
			/// <returns>The hidden property instance for the parent storage area condition expression.</returns>
			public ElementHandle<NumericExpression> ParentStorageAreaConditionProperty
			{
				get
				{
					return parentStorageAreaConditionPropertyInstance;
				}
				set
				{
					parentStorageAreaConditionPropertyInstance = value;
				}
			}

			#region ToString, GetHashCode, and Equals

			/// <summary>
			/// Produces text such as "Rule { RepeatGroupRowIndex = 0, PhaseNumber = 1, ... }";
			/// ToStringMembers always returns true, so a space always comes before the closing
			/// brace.
			/// </summary>
			public override string ToString()
			{
				StringBuilder stringBuilder = new StringBuilder();

				stringBuilder.Append("Rule");

				stringBuilder.Append(" { ");

				if (ToStringMembers(stringBuilder))
				{
					stringBuilder.Append(' ');
				}

				stringBuilder.Append('}');

				return stringBuilder.ToString();
			}

			private bool ToStringMembers(StringBuilder stringBuilder)
			{
				stringBuilder.Append("RepeatGroupRowIndex = ");
				stringBuilder.Append(this.GetRepeatGroupRowIndex().ToString());

				stringBuilder.Append(", PhaseNumber = ");
				stringBuilder.Append(this.GetPhaseNumber().ToString());

				stringBuilder.Append(", StartingStorageAreaRunSpace = ");
				// Appended as an object, so a null storage area adds no text.
				stringBuilder.Append(this.GetStartingRunSpace());

				stringBuilder.Append(", RuleType = ");
				stringBuilder.Append(this.GetRuleType().ToString());

				stringBuilder.Append(", SubRuleType = ");
				stringBuilder.Append(this.GetSubRuleType().ToString());

				stringBuilder.Append(", HasSelectionCondition = ");
				stringBuilder.Append(this.GetHasSelectionCondition().ToString());

				stringBuilder.Append(", SelectionConditionPropertyInstance = ");
				stringBuilder.Append(this.SelectionConditionProperty.ToString());

				stringBuilder.Append(", SortValueExpressionPropertyInstance = ");
				stringBuilder.Append(this.SortValueExpressionProperty.ToString());

				stringBuilder.Append(", SortOrder = ");
				stringBuilder.Append(this.GetSortOrder().ToString());

				stringBuilder.Append(", HasStockRequirementCondition = ");
				stringBuilder.Append(this.GetHasStockRequirementCondition().ToString());

				stringBuilder.Append(", StockRequirementConditionPropertyInstance = ");
				stringBuilder.Append(this.StockRequirementConditionProperty.ToString());

				stringBuilder.Append(", HasParentStorageAreaCondition = ");
				stringBuilder.Append(this.GetHasParentStorageAreaCondition().ToString());

				stringBuilder.Append(", ParentStorageAreaConditionPropertyInstance = ");
				stringBuilder.Append(this.ParentStorageAreaConditionProperty.ToString());

				return true;
			}

			public static bool operator !=(SelectionRule2 a, SelectionRule2 b)
			{
				return !(a == b);
			}

			/// <summary>
			/// Delegates to Equals, so two rules are equal only when all thirteen fields match; !=
			/// negates this.
			/// </summary>
			public static bool operator ==(SelectionRule2 a, SelectionRule2 b)
			{
				return a.Equals(b);
			}

			public override int GetHashCode()
			{
				// Combines the field hashes by repeated multiply and add in field order, so rules
				// equal under Equals get the same hash.
				return (((((((((((EqualityComparer<int>.Default.GetHashCode(this.repeatGroupRowIndexValue) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.phaseNumberValue)) * -1521134295 + EqualityComparer<StorageGroup>.Default.GetHashCode(this.startingStorageAreaRunSpace)) * -1521134295 + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(this.ruleType)) * -1521134295 + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(this.subRuleType)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.hasSelectionCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(this.selectionConditionPropertyInstance)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(this.sortValueExpressionPropertyInstance)) * -1521134295 + EqualityComparer<SortOrder>.Default.GetHashCode(this.sortOrder)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.hasStockRequirementCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(this.stockRequirementConditionPropertyInstance)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.hasParentStorageAreaCondition)) * -1521134295 + EqualityComparer<ElementHandle<NumericExpression>>.Default.GetHashCode(this.parentStorageAreaConditionPropertyInstance);
			}

			public override bool Equals(object obj)
			{
				// Returns false for null and for any object that is not a SelectionRule2; a boxed
				// rule is compared field by field.
				return ((obj is SelectionRule2) && Equals((SelectionRule2)obj));
			}

			public bool Equals(SelectionRule2 other)
			{
				// Compares every field with its type's default comparer and stops at the first
				// mismatch; the storage area and handles use their own equality.
				return EqualityComparer<int>.Default.Equals(this.repeatGroupRowIndexValue, other.repeatGroupRowIndexValue) && EqualityComparer<int>.Default.Equals(this.phaseNumberValue, other.phaseNumberValue) && EqualityComparer<StorageGroup>.Default.Equals(this.startingStorageAreaRunSpace, other.startingStorageAreaRunSpace) && EqualityComparer<StockSelectionRuleType>.Default.Equals(this.ruleType, other.ruleType) && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(this.subRuleType, other.subRuleType) && EqualityComparer<bool>.Default.Equals(this.hasSelectionCondition, other.hasSelectionCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(this.selectionConditionPropertyInstance, other.selectionConditionPropertyInstance) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(this.sortValueExpressionPropertyInstance, other.sortValueExpressionPropertyInstance) && EqualityComparer<SortOrder>.Default.Equals(this.sortOrder, other.sortOrder) && EqualityComparer<bool>.Default.Equals(this.hasStockRequirementCondition, other.hasStockRequirementCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(this.stockRequirementConditionPropertyInstance, other.stockRequirementConditionPropertyInstance) && EqualityComparer<bool>.Default.Equals(this.hasParentStorageAreaCondition, other.hasParentStorageAreaCondition) && EqualityComparer<ElementHandle<NumericExpression>>.Default.Equals(this.parentStorageAreaConditionPropertyInstance, other.parentStorageAreaConditionPropertyInstance);
			}

			/// <summary>
			/// Allows positional deconstruction into all thirteen values, in constructor parameter
			/// order.
			/// </summary>
			public void Deconstruct(out int RepeatGroupRowIndex, out int PhaseNumber, out StorageGroup StartingStorageAreaRunSpace, out StockSelectionRuleType RuleType, out StockSelectionSubRuleType SubRuleType, out bool HasSelectionCondition, out ElementHandle<NumericExpression> SelectionConditionPropertyInstance, out ElementHandle<NumericExpression> SortValueExpressionPropertyInstance, out SortOrder SortOrder, out bool HasStockRequirementCondition, out ElementHandle<NumericExpression> StockRequirementConditionPropertyInstance, out bool HasParentStorageAreaCondition, out ElementHandle<NumericExpression> ParentStorageAreaConditionPropertyInstance)
			{
				RepeatGroupRowIndex = this.GetRepeatGroupRowIndex();
				PhaseNumber = this.GetPhaseNumber();
				StartingStorageAreaRunSpace = this.GetStartingRunSpace();
				RuleType = this.GetRuleType();
				SubRuleType = this.GetSubRuleType();
				HasSelectionCondition = this.GetHasSelectionCondition();
				SelectionConditionPropertyInstance = this.SelectionConditionProperty;
				SortValueExpressionPropertyInstance = this.SortValueExpressionProperty;
				SortOrder = this.GetSortOrder();
				HasStockRequirementCondition = this.GetHasStockRequirementCondition();
				StockRequirementConditionPropertyInstance = this.StockRequirementConditionProperty;
				HasParentStorageAreaCondition = this.GetHasParentStorageAreaCondition();
				ParentStorageAreaConditionPropertyInstance = this.ParentStorageAreaConditionProperty;
			}

			#endregion ToString, GetHashCode, and Equals
		}
	}
}
