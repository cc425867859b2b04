/*
 * A list of run-time state instances for one model element, built in the definition's order and
 * realigned by Reconcile when the state collection changes.
 */
namespace Properties;

using System.Collections.Generic;
using Bindings;
using Hosting;
using Scheduling;

internal class StateTableList : List<StateVariable2>
{
    public LogExpressions.ModelElement Source;

    public StateTableList(LogExpressions.ModelElement element)
    {
        Source = element;
        // Each instance is created with this list as its owner.
        foreach (var state in ((ElementDefinition) element.definition).GetStates())
            Add(state.CreateInstance(this));
    }

    public void Reconcile(StateCollection source, StateCollection target, bool ignoreBinding = false)
    {
        // The callbacks insert, move, remove and update entries in this list. The comparer returns
        // -1 when the owning objects' model ids differ (unless ignoreBinding is set) or the
        // runtime types differ, and otherwise orders states by name.
        SequenceAligner.Align<StateVariableDefinition, StateCollection>(source, target, collection => collection.Count, (collection, index) => collection.GetStateAt(index), (i, stateDefinition) => Insert(i, stateDefinition.CreateInstance(this)), (i, newIndex) =>
        {
            // A move takes the instance out and reinserts it at the new index, so its runtime
            // state is kept.
            var state = this[i];
            RemoveAt(i);
            Insert(newIndex, state);
        }, (left, right) =>
        {
            var leftOwner = left.GetOwner() as Storage.ObjectDefinition;
            var rightOwner = right.GetOwner() as Storage.ObjectDefinition;
            if (!ignoreBinding && leftOwner?.GetModelId() != rightOwner?.GetModelId())
                return -1;
            if (left.GetType() != right.GetType())
                return -1;
            return left.Name.CompareTo(right.Name);
        }, i =>
        {
            RemoveAt(i);
        }, (stateDefinition, i) => this[i].SetDefinition(stateDefinition), collection =>
        {
        });
    }
}
