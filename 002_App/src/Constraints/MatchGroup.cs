/*
 * Tracks one batch requirement of a waiting batch parent: how many members it needs, how many have
 * been transferred, and which members qualify under its matching rule. Configure resolves the
 * quantity and the rule through the owning BatchMatcher's run space. CollectCandidates scans the
 * parent's member queue and reserves members in a set that all of the parent's requirements share,
 * and TryCommitCandidates then transfers them. Under MatchMembers the first scan picks an
 * association value from the members and later scans keep it; under ByAssociation the value comes
 * from the parent expression when Configure runs.
 */
namespace Constraints
{
    using System.Collections.Generic;
    using AllocationModel;
    using App.Experiments;
    using DataTable2;
    using Expressions2;
    using Localization;
    using Properties2;
    using Routing;
    using Storage;

    internal class MatchGroup
    {
        /// <summary>
        /// Number of members needed for the batch.
        /// </summary>
        private int targetCount;

        /// <summary>
        /// Number of members matched so far.
        /// </summary>
        private int matchedCount;

        /// <summary>
        /// The batch matching rule.
        /// </summary>
        private Dorvetec.DorvetecEnums.MatchingRule currentRule;

        /// <summary>
        /// Whether or not this requirement has been met.
        /// </summary>
        private bool isComplete;

        private readonly ModelRun modelRun;

        private readonly BatchMatcher batchMatcher;

        /// <summary>
        /// Members found by the last CollectCandidates call; kept until TryCommitCandidates, which
        /// clears it.
        /// </summary>
        private readonly List<QueueingMember> candidates = new List<QueueingMember>();

        /// <summary>
        /// Member counts per association value.
        /// </summary>
        private readonly Dictionary<ExpressionValue, int> associationCounts = new();

        /// <summary>
        /// Expression evaluated for each waiting member to get its association value.
        /// </summary>
        private ElementHandle<NumericExpression> memberMatchExpression;

        /// <summary>
        /// The association value that members must have.
        /// </summary>
        private ExpressionValue association;

        /// <summary>
        /// Expression evaluated in the parent's context to get the association for ByAssociation.
        /// </summary>
        private ElementHandle<NumericExpression> parentMatchExpression;

        /// <summary>
        /// Row index passed to every expression resolve; BatchMatcher uses -1 for the requirement
        /// built from the element's own properties.
        /// </summary>
        private int order;

        internal MatchGroup(ModelRun owningModel, BatchMatcher indicator)
        {
            this.modelRun = owningModel;
            // The owning matcher supplies the location, run space and parent queue that every
            // expression here is resolved against.
            this.batchMatcher = indicator;
        }

        /// <summary>
        /// Initialization that serves for both a new and a recycled instance.
        /// </summary>
        /// <param name="batchQuantityPropertyInstance">The batch quantity property instance.</param>
        /// <param name="matchingRulePropertyInstance">The matching rule property instance.</param>
        /// <param name="memberMatchExpressionPropertyInstance">The member match expression property instance.</param>
        /// <param name="parentMatchExpressionPropertyInstance">The parent match expression property instance.</param>
        /// <param name="order">The order.</param>
        internal void Configure(ElementHandle<NumericExpression> batchQuantityPropertyInstance, ElementHandle<EnumGridProperty> matchingRulePropertyInstance, ElementHandle<NumericExpression> memberMatchExpressionPropertyInstance, ElementHandle<NumericExpression> parentMatchExpressionPropertyInstance, int order)
        {
            using PooledRunSpace execution =
                this.modelRun.GetTokenRunSpacePool().Acquire(this.batchMatcher.CurrentLocation, this.batchMatcher.CurrentLocation.CurrentLocationParent, this.batchMatcher.ParentEntity().ParentRunSpace, this.batchMatcher.RunSpace().GetTableRowReferences());

            // Floors the resolved quantity before clamping, so 3.7 becomes 3 and -2.5 becomes -3.
            double batchQuantity = System.Math.Floor(batchQuantityPropertyInstance.Resolve(execution, this.batchMatcher.ParentEntity().ParentRunSpace, order).GetNumber());
            // Clamps to the int range before casting, so a quantity of 1e12 gives int.MaxValue
            // instead of an out-of-range conversion.
            if (batchQuantity > +2147483647.0)
            {
                this.SetTargetCount(int.MaxValue);
            }
            else if (batchQuantity < -2147483648.0)
            {
                this.SetTargetCount(int.MinValue);
            }
            else
            {
                this.SetTargetCount((int)batchQuantity);
            }

            // Resetting the count matters for recycled instances, because CollectCandidates
            // recomputes the MatchMembers association only while this count is zero.
            this.SetMatchedCount(0);
            this.SetCurrentRule((Dorvetec.DorvetecEnums.MatchingRule)matchingRulePropertyInstance.ResolveEnum(execution, this.batchMatcher.ParentEntity().ParentRunSpace, order));
            this.memberMatchExpression = memberMatchExpressionPropertyInstance;
            this.parentMatchExpression = parentMatchExpressionPropertyInstance;
            this.order = order;

            // Check association combos
            this.association = this.CurrentRule() == Dorvetec.DorvetecEnums.MatchingRule.ByAssociation ? this.GetParentAssociation() : ExpressionValue.Any;
            // Cleared last, so a recycled group that was complete starts collecting again.
            this.SetComplete(false);
        }

        /// <summary>
        /// Number of members needed for the batch.
        /// </summary>
        internal int TargetCount()
        {
            return targetCount;
        }

        private void SetTargetCount(int value)
        {
            targetCount = value;
        }

        /// <summary>
        /// Number of members matched so far.
        /// </summary>
        internal int MatchedCount()
        {
            return matchedCount;
        }

        private void SetMatchedCount(int value)
        {
            matchedCount = value;
        }

        /// <summary>
        /// The batch matching rule.
        /// </summary>
        internal Dorvetec.DorvetecEnums.MatchingRule CurrentRule()
        {
            return currentRule;
        }

        private void SetCurrentRule(Dorvetec.DorvetecEnums.MatchingRule value)
        {
            currentRule = value;
        }

        /// <summary>
        /// Whether or not this requirement has been met.
        /// </summary>
        internal bool IsComplete()
        {
            return isComplete;
        }

        private void SetComplete(bool value)
        {
            isComplete = value;
        }

        /// <summary>
        /// Get the association of a waiting member.
        /// </summary>
        /// <param name="indicator">Member to evaluate.</param>
        /// <returns>The member's association.</returns>
        private ExpressionValue GetMemberAssociation(QueueingMember indicator)
        {
            using PooledRunSpace execution =
                this.modelRun.GetTokenRunSpacePool()
                    .Acquire(indicator.CurrentLocation, indicator.CurrentLocation.CurrentLocationParent, indicator.ParentEntity().ParentRunSpace, indicator.RunSpace().GetTableRowReferences());

            // The pooled run space is scoped to the member's own entity, so the expression sees
            // that member's values; the using declaration returns the run space when the method
            // ends.
            return this.memberMatchExpression.Resolve(execution, indicator.ParentEntity().ParentRunSpace, this.order);
        }

        /// <summary>
        /// Get the association of the batch parent.
        /// </summary>
        /// <returns>The association for this batch.</returns>
        private ExpressionValue GetParentAssociation()
        {
            using PooledRunSpace execution =
                this.modelRun.GetTokenRunSpacePool()
                    .Acquire(this.batchMatcher.CurrentLocation, this.batchMatcher.CurrentLocation.CurrentLocationParent, this.batchMatcher.ParentEntity().ParentRunSpace, this.batchMatcher.RunSpace().GetTableRowReferences());

            // Evaluated in the batch parent's entity context rather than in a member's.
            return this.parentMatchExpression.Resolve(execution, this.batchMatcher.ParentEntity().ParentRunSpace, this.order);
        }

        /// <summary>
        /// Provide meaningful trace text that describes this requirements row.
        /// </summary>
        /// <returns>The trace text.</returns>
        internal string Describe()
        {
            string result;
            // Builds trace text from the rule; any rule other than the three handled gives null.
            switch (this.CurrentRule())
            {
            case Dorvetec.DorvetecEnums.MatchingRule.Any:
                result = "[AnyEntity]";
                break;
            case Dorvetec.DorvetecEnums.MatchingRule.MatchMembers:
                result = "[MatchMembers]" + this.memberMatchExpression.ResolveText(this.batchMatcher.RunSpace(), this.batchMatcher.ParentEntity().ParentRunSpace, this.order, true, false);
                break;
            case Dorvetec.DorvetecEnums.MatchingRule.ByAssociation:
                result =
                    "[MatchMembers]" + this.memberMatchExpression.ResolveText(this.batchMatcher.RunSpace(), this.batchMatcher.ParentEntity().ParentRunSpace, this.order, true, false) +
                    "[AndParent]" + this.parentMatchExpression.ResolveText(this.batchMatcher.RunSpace(), this.batchMatcher.ParentEntity().ParentRunSpace, this.order, true, false);
                break;
            default:
                result = null;
                break;
            }

            return result;
        }

        /// <summary>
        /// Finds members that satisfy this requirement.
        /// </summary>
        /// <param name="set">Members already selected by other requirements.</param>
        /// <returns>True if enough members were found for this requirement.</returns>
        internal bool CollectCandidates(HashSet<QueueingMember> set)
        {
            // A complete group reports success without rescanning, so it reserves no members in
            // the shared set.
            if (this.IsComplete())
            {
                return true;
            }

            this.candidates.Clear();
            switch (this.CurrentRule())
            {
            // Any takes every unreserved member, in queue order, as a candidate without evaluating
            // an expression.
            case Dorvetec.DorvetecEnums.MatchingRule.Any:
            {
                // Just grab the needed members
                using (EntryQueue<QueueingMember>.EntryEnumerator enumerator = this.batchMatcher.ParentEntity().GetSecondQueue().GetItemQueue().CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // Members already reserved by an earlier requirement in the same pass are
                        // skipped, so no member is counted for two requirements.
                        QueueingMember entityIndicator = enumerator.Current.GetItem();
                        if (!set.Contains(entityIndicator))
                        {
                            this.candidates.Add(entityIndicator);
                        }
                    }
                }
            }

                break;
            // MatchMembers and ByAssociation share the collection code; they differ only in where
            // the association value comes from.
            case Dorvetec.DorvetecEnums.MatchingRule.MatchMembers:
            case Dorvetec.DorvetecEnums.MatchingRule.ByAssociation:
            {
                // The association is chosen only while nothing has been matched; after a partial
                // transfer, later scans keep the same value so the batch stays uniform.
                if (this.CurrentRule() == Dorvetec.DorvetecEnums.MatchingRule.MatchMembers && this.MatchedCount() == 0)
                {
                    // Cleared so the counts reflect only this scan.
                    this.associationCounts.Clear();
                    using (EntryQueue<QueueingMember>.EntryEnumerator enumerator = this.batchMatcher.ParentEntity().GetSecondQueue().GetItemQueue().CreateEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            QueueingMember entityIndicator = enumerator.Current.GetItem();
                            if (!set.Contains(entityIndicator))
                            {
                                // Get the association key
                                ExpressionValue key = this.GetMemberAssociation(entityIndicator);

                                // Count the members per association
                                if (this.associationCounts.TryGetValue(key, out int refcount))
                                {
                                    this.associationCounts[key] = refcount + 1;
                                }
                                else
                                {
                                    this.associationCounts.Add(key, 1);
                                }
                            }
                        }
                    }

                    // Find the biggest batch available
                    this.association = ExpressionValue.Any;
                    // Keeps the value with the highest count in enumeration order and stops as
                    // soon as one reaches the target; with target 3 and counts A 2, B 4, C 5, A is
                    // taken, then B, and the loop stops before C. If no member was counted, the
                    // association stays Any.
                    int biggest = 0;
                    foreach (KeyValuePair<ExpressionValue, int> pair in this.associationCounts)
                    {
                        if (pair.Value > biggest)
                        {
                            this.association = pair.Key;
                            biggest = pair.Value;
                            if (pair.Value >= this.TargetCount())
                            {
                                break;
                            }
                        }
                    }
                }

                // Only collect members when an association was found
                if (this.association != ExpressionValue.Any)
                {
                    // Just grab the needed members with this association
                    using (EntryQueue<QueueingMember>.EntryEnumerator enumerator = this.batchMatcher.ParentEntity().GetSecondQueue().GetItemQueue().CreateEnumerator())
                    {
                        // Reached only when an association other than Any was found; each member's
                        // expression is evaluated again and the members with an equal value are
                        // kept.
                        while (enumerator.MoveNext())
                        {
                            QueueingMember entityIndicator = enumerator.Current.GetItem();
                            if (!set.Contains(entityIndicator) && this.GetMemberAssociation(entityIndicator) == this.association)
                            {
                                this.candidates.Add(entityIndicator);
                            }
                        }
                    }
                }
            }

                break;
            default:
                break;
            }

            // The trace reports the full candidate count, which may be larger than the number
            // still needed.
            if (this.batchMatcher.RunSpace().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceBatchParentRequestRequirementBatchMemberRequestsAvailability(), this.batchMatcher.CurrentLocation.HierarchicalName, this.candidates.Count.ToString(), this.batchMatcher.ParentEntity().HierarchicalName, this.Describe());
                this.batchMatcher.RunSpace().traceMethod(this.batchMatcher.RunSpace(), ScopeKind.Scope0, message);
            }

            // Only the remaining need is reserved in the shared set; with target 5 and 2 matched,
            // can is 3, so of 4 candidates the first 3 are reserved and the method returns true.
            int can = this.TargetCount() - this.MatchedCount();
            for (int i = 0; i < this.candidates.Count && i < can; ++i)
            {
                set.Add(this.candidates[i]);
            }

            // Returns false when fewer candidates than needed exist; the candidates that were
            // found are still reserved above.
            return this.candidates.Count >= can;
        }

        /// <summary>
        /// Actually transfers the matching members to the batch.
        /// </summary>
        /// <returns>If the requirement is complete.</returns>
        internal bool TryCommitCandidates()
        {
            // Returning false for an already complete group lets BatchMatcher.TryRelease count
            // each group's completion once.
            if (this.IsComplete())
            {
                return false;
            }

            // Walks the whole candidate list, not only the reserved part; members whose transfer
            // returns false, such as records already finished, are not counted.
            foreach (QueueingMember indicator in this.candidates)
            {
                // A successful transfer moves the member into the parent's batch members queue and
                // marks its record finished, so it cannot be transferred twice.
                if (indicator.TransferToBatch(this.batchMatcher))
                {
                    // Add to my running total
                    int count = this.MatchedCount() + 1;
                    this.SetMatchedCount(count);

                    // Stops at exactly the target, so this loop never takes MatchedCount past
                    // TargetCount.
                    if (this.MatchedCount() == this.TargetCount())
                    {
                        this.SetComplete(true);
                        break;
                    }

                    // Stops early once the owning matcher has finished, so no more members are
                    // moved into it.
                    if (this.batchMatcher.IsFinished())
                    {
                        break;
                    }
                }
            }

            // Because the list is cleared here, a later TryCommitCandidates without a new
            // CollectCandidates transfers nothing.
            this.candidates.Clear();
            return this.IsComplete();
        }
    }
}
