/*
 * A binding list of state definitions that passes every list change to its owning StateCollection
 * before the normal ListChanged event is raised.
 */
namespace Properties;

using System.ComponentModel;
using Bindings;
using Buffers;

internal class StateBindingList : BindingList<StateVariableDefinition>
{
    private readonly StateCollection owner;

    public StateBindingList(StateCollection collection)
    {
        owner = collection;
    }

    protected override void RemoveItem(int index)
    {
        var state = this[index];
        // This event is raised before removal so the owner still sees the row at its index, and
        // base.RemoveItem then raises its own deletion event as well.
        OnListChanged(new RowChangedArgs(state, index));
        base.RemoveItem(index);
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
        owner.HandleListChanged(e);
        base.OnListChanged(e);
    }
}
