using System;
using System.Collections.Generic;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Resources2;
using Calendars;
using Constraints;
using Localization;
using ModelElements;
using Properties2;
using LogExpressions;
using Storage;
using App.Inventory;
using Bindings;
using AllocationModel;
using Properties;
using Xml;
using ComponentExtensions;
using Nodes;

namespace AddInLoading
{
    #region UnBatchStep

    /// <summary>
    /// Takes members out of a parent entity's batch members queue. The token that ran the step
    /// goes on by the "Parent" exit; each removed member gets a new token at the "Member" exit.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class UnBatchStep : Definitions.SingletonStepDefinition<UnBatchStep>
    {
        /// <summary>
        /// The "Member" exit is declared in addition to the default exit, which is renamed "Parent"
        /// below.
        /// </summary>
        public UnBatchStep(ServiceContainer services)
            : base("UnBatch", services, ("Member",
            ResourceStrings.UnBatchMemberDisplayName(),
            ResourceStrings.UnBatchMemberDescription()))
        {
            SetDescription(ResourceStrings.StepDescriptionUnBatch());

            // The default exit carries the token that ran the step, the parent's side.
            GetExitConnector().Name = "Parent";
            GetExitConnector().DisplayName = ResourceStrings.UnBatchParentDisplayName();
            GetExitConnector().Description = ResourceStrings.UnBatchParentDescription();

            var parentEntityTypeProp = new EnumProperty("ParentEntityType", typeof(BatchEntityType))
            {
                DisplayName = ResourceStrings.UnBatchParentEntityTypeDisplayName(),
                Description = ResourceStrings.UnBatchParentEntityTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = BatchEntityType.Entity.ToString(),
            };

            var parentEntityObjectProp = new ElementReferenceProperty("ParentEntityObject")
            {
                DisplayName = ResourceStrings.UnBatchParentEntityObjectDisplayName(),
                Description = ResourceStrings.UnBatchParentEntityObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            ((PropertyDefinition)parentEntityObjectProp).SwitchProperty = (NumericProperty)parentEntityTypeProp;
            // As in Batch: the object reference is shown only while the entity type equals 2.
            parentEntityObjectProp.SetSwitchValue(2d);

            // With the default, one member is taken out per run.
            var desiredQuantityProp = new ExpressionProperty("DesiredQuantity")
            {
                DisplayName = ResourceStrings.UnBatchDesiredQuantityDisplayName(),
                Description = ResourceStrings.UnBatchDesiredQuantityDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1",
            };

            // Optional. When empty, members are taken in list order without any test.
            var matchConditionProp = new ExpressionProperty("MatchCondition")
            {
                DisplayName = ResourceStrings.UnBatchMatchConditionDisplayName(),
                Description = ResourceStrings.UnBatchMatchConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false,
            };

            // Instances look these properties up by name, so the names must match those in
            // BindToPropertyInstances.
            GetRootPropertyGroup().Add(parentEntityTypeProp);
            GetRootPropertyGroup().Add(parentEntityObjectProp);
            GetRootPropertyGroup().Add(desiredQuantityProp);
            GetRootPropertyGroup().Add(matchConditionProp);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new UnBatchInstance(name, Context);
        }
    }
    #endregion
    #region UnBatchInstance
    /// <summary>
    /// Run-time side of UnBatch.
    /// </summary>
    internal class UnBatchInstance : Definitions.SeededDefinitionBase<UnBatchStep>
    {
        private EnumGridProperty parentEntityTypePropertyInstance;
        private ElementPropertyInstance parentEntityObjectPropertyInstance;
        private NumericExpression desiredQuantityPropertyInstance;
        private NumericExpression matchConditionPropertyInstance;

        public UnBatchInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // A name mismatch or another property type leaves the field null, because "as" gives
            // null.
            parentEntityTypePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "ParentEntityType", FactoryFlag.Flag0) as EnumGridProperty;
            parentEntityObjectPropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "ParentEntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            desiredQuantityPropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "DesiredQuantity", FactoryFlag.Flag0) as NumericExpression;
            matchConditionPropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "MatchCondition", FactoryFlag.Flag0) as NumericExpression;

            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetParentEntityTypeProperty()
        {
            return parentEntityTypePropertyInstance;
        }

        public ElementPropertyInstance GetParentEntityObjectProperty()
        {
            return parentEntityObjectPropertyInstance;
        }

        public NumericExpression GetDesiredQuantityProperty()
        {
            return desiredQuantityPropertyInstance;
        }

        public NumericExpression GetMatchConditionProperty()
        {
            return matchConditionPropertyInstance;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The parent is found through the entity type and object properties. It may be null.
            var parent = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetParentEntityTypeProperty(), GetParentEntityObjectProperty(), false, false);

            // A missing parent removes nothing; the token continues by the parent exit.
            if (parent != null)
            {
                // The cast truncates toward zero: 2.9 removes 2 members, and 0.5 becomes 0 and is
                // ignored.
                int desiredQuantity = (int)GetDesiredQuantityProperty().EvaluateAsDouble(token, token.ParentRunSpace);
                // A zero or negative quantity only writes a trace. The token still leaves by the
                // parent exit.
                if (desiredQuantity <= 0)
                {
                    if (token.TraceFlag)
                        token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceUnBatchIgnoringAttemptToRemoveBatchMembersNonpositiveQuantity(), desiredQuantity, parent.HierarchicalName));
                }
                else
                {
                    Definitions.QueueState<TravelingEntity> batchQueue = parent.GetBatchMembersQueue();
                    // A missing or empty queue removes nothing and writes no summary trace.
                    if (batchQueue != null && batchQueue.NumberInQueue > 0)
                    {
                        if (token.TraceFlag)
                            token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceUnBatchRemovingBatchMembers(), desiredQuantity, parent.HierarchicalName));

                        // The members are copied out first: removing while walking the queue
                        // would change it under the loop.
                        var members = new List<ObjectRunSpace>();
                        batchQueue.AddInsertedObjectsToList(members);
                        // Same test as Search: a condition that evaluates to zero selects nothing
                        // extra, otherwise each member must give a strictly positive value.
                        bool hasMatchCondition = (double)GetMatchConditionProperty().HasValueFor(token, token.ParentRunSpace) != 0.0;

                        // Counts only members actually removed. A quantity above the number of
                        // matching members removes them all.
                        int removed = 0;
                        foreach (ObjectRunSpace member in members)
                        {
                            // For example, a quantity of 2 with 5 matching members removes the
                            // first two in list order.
                            if (removed >= desiredQuantity)
                            {
                                break;
                            }
                            // The condition is evaluated with the member as the object in context.
                            // Only a value above zero keeps it.
                            if (hasMatchCondition && !((double)GetMatchConditionProperty().Evaluate(token, token.ParentRunSpace, null, member, true, -1) > 0.0))
                            {
                                continue;
                            }

                            // This trace comes before the removal attempt, so it shows even when
                            // removal fails.
                            if (token.TraceFlag)
                                token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceUnBatchRemovingBatchMember(), member.HierarchicalName, parent.HierarchicalName));

                            // A failed removal is not counted, and that member is neither moved
                            // nor given a token.
                            if (!batchQueue.RemoveQueueItem(token, member, true))
                            {
                                continue;
                            }
                            removed++;

                            // The member leaves the batch where its parent is.
                            if (member is TravelingEntity memberEntity)
                            {
                                memberEntity.SetNewLocation(parent.CurrentLocationParent, parent.CurrentLocationType, parent.Location);
                            }

                            // Each removed member goes on with a token of its own at the member
                            // exit, carrying the pending transfer and row references of this one.
                            if (AlternateExit.HasDestination())
                            {
                                // The new token copies the allocation, the parent override and the
                                // pending transfer of the running token.
                                Definitions.TokenRunSpace2 memberToken = token.GetOwner().SpawnToken(token, (Tables.ModelStep)this, member, token.ParentOverride, token.GetPendingTransfer(), token.Allocation, token.tableRowReferences);
                                if (token.TraceFlag)
                                    token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceUnBatchStepSchedulingExecutionOfNewToken(), memberToken.HierarchicalName, member.HierarchicalName));
                                // Each member token is started here, before the parent token
                                // leaves at the end.
                                AlternateExit.Execute(memberToken);
                            }
                        }

                        if (token.TraceFlag)
                            token.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.TraceUnBatchRemovedBatchMembers(), removed, parent.HierarchicalName));
                    }
                }
            }

            // Always reached, whether or not anything was removed.
            PrimaryExit.Execute(token, false);
        }
    }
    #endregion
}
