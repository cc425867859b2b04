/*
 * Turns a compiled expression node into a change listener that reacts only to model changes the
 * expression depends on. Create wraps the node with an update action and an optional refresh
 * action. The base class receives each kind of parent-object change and asks the node whether it
 * references the changed item, such as a property, state, element, list, table, schedule or
 * function. It calls Update with the change scope only on a match, and a null node turns each
 * notification into a no-op. The concrete updater forwards Update and Refresh to the supplied
 * delegates.
 */
using System;
using PropertyGrid;
using Properties2;
using Bindings;
using Recording;
using LogExpressions;
using ModelElements;
using Tables;
using Calendars;
using Storage;
using Definitions;
using EventDefinition = Recording.EventDefinition;

namespace Expressions2
{
    class ReferenceUpdateFactory
    {
        /// <summary>
        /// updateAction runs for each relevant change with the incoming scope;
        /// refreshIfInErrorAction may be omitted, and Refresh then does nothing.
        /// </summary>
        public static IParentChangeListener Create(IExpressionNode referencedObject, System.Action<ChangeScope> updateAction, System.Action<RefreshReason> refreshIfInErrorAction = null)
        {
            return new ActionReferenceUpdater(referencedObject, updateAction, refreshIfInErrorAction);
        }

        /// <summary>
        /// just a helper base class to collapse all the null checks
        /// </summary>
        abstract public class ReferenceUpdaterBase : IParentChangeListener
        {
            /// <summary>
            /// May be null; the notifications and CollectReferencedObjects then do nothing.
            /// </summary>
            protected IExpressionNode referencedObject;

            /// <summary>
            /// Called by the notifications only after the node confirms it references the changed
            /// item.
            /// </summary>
            abstract protected void Update(ChangeScope scope);

            /// <summary>
            /// Left to subclasses and not filtered by any reference check.
            /// </summary>
            abstract public void Refresh(RefreshReason reason);

            public ReferenceUpdaterBase(IExpressionNode referencedObject)
            {
                this.referencedObject = referencedObject;
            }

            public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesPropertyReference(property))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesStateReference(state))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Event changes never lead to Update here.
            /// </summary>
            public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectMemberElementChange(ModelElement element, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesElementReference(element))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesListReference(list))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Matched at list level: a change to any row of a referenced list triggers Update,
            /// whichever row it is.
            /// </summary>
            public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow row, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesListReference(list))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesTableReference(table))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Matched at table level as well; the column is not consulted.
            /// </summary>
            public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesTableReference(table))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Key changes are ignored, even for tables the node references.
            /// </summary>
            public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow row, PropertyInstance key, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition schedule, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesScheduleReference(schedule))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Day pattern changes take no action here.
            /// </summary>
            public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesChangeoverMatrixReference(matrix))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesLookupTableReference(lookupTable))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// Rate table changes are ignored as well.
            /// </summary>
            public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
            {
            }

            /// <summary>
            /// Neural network model changes are ignored as well.
            /// </summary>
            public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope scope)
            {
            }

            public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesTokenDefinitionReference(tokenDefinition))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesObjectDefinitionReference(definition))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesTransferPointReference(transferPoint))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesExpressionFunctionReference(function))
                {
                    this.Update(scope);
                }
            }

            public void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope scope)
            {
                if (this.referencedObject != null && this.referencedObject.MakesInputParameterReference(parameter))
                {
                    this.Update(scope);
                }
            }

            /// <summary>
            /// A duplicate-name notice carries no scope, so the fixed ChangeScope.Scope0 is passed
            /// when the node references a function by that name.
            /// </summary>
            public void UpdateForParentElementFunctionHasDuplicateName(string name)
            {
                if (this.referencedObject != null && this.referencedObject.MakesElementFunctionReference(name))
                {
                    this.Update(ChangeScope.Scope0);
                }
            }

            /// <summary>
            /// Lets a collector gather what the node references; with no node, nothing is
            /// collected.
            /// </summary>
            public void CollectReferencedObjects(IReferenceCollector collector)
            {
                if (this.referencedObject != null)
                {
                    this.referencedObject.CollectReferencedObjects(collector);
                }
            }
        }

        /// <summary>
        /// changes handled via action passed to static function
        /// </summary>
        private class ActionReferenceUpdater : ReferenceUpdaterBase
        {
            /// <summary>
            /// Must be supplied, because Update invokes it directly.
            /// </summary>
            private readonly System.Action<ChangeScope> updateAction;
            /// <summary>
            /// Optional; Refresh skips it when it is null.
            /// </summary>
            private readonly System.Action<RefreshReason> refreshAction;

            public ActionReferenceUpdater(IExpressionNode referencedObject, System.Action<ChangeScope> updateAction, System.Action<RefreshReason> refreshAction = null) :
                base(referencedObject)
            {
                this.updateAction = updateAction;
                this.refreshAction = refreshAction;
            }

            public override void Refresh(RefreshReason reason)
            {
                this.refreshAction?.Invoke(reason);
            }

            /// <summary>
            /// something we care about changed, reevaluate
            /// </summary>
            protected override void Update(ChangeScope scope)
            {
                this.updateAction(scope);
            }
        }
    }
}
