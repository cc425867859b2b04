/*
 * Keeps the ordered state definitions of one model element and mirrors each structural change onto
 * the state list of every instance of that element, so slot i in an instance list matches
 * definition i. Insert, move and remove change the definition list first, then walk
 * Model.GetInstances(), then set SortOrder numbers, and only then notify the model. Name lookups
 * go through a lazily built case-insensitive index, which HandleListChanged drops on add, delete,
 * change or reset. A bulk update scope from BeginBulkUpdate changes how RemoveState treats states
 * held by another owner. Typed add methods build a definition of one kind and append it, and XML
 * is read and written as a "States" element.
 */
namespace Bindings;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using ComponentExtensions;
using Definitions;
using Hosting;
using ModelElements;
using Nodes;
using Properties;
using PropertyGrid2;
using GalteZa;
using Storage;
using Support;
using Tables;
using Textures;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;

/// <summary>
/// Keeps the state definitions of one model element and applies every insert, move, remove and
/// replace in the same order to the state list of each instance.
/// </summary>
internal class StateCollection : IEnumerable<StateVariableDefinition>, IEnumerable, IStateDefinitions, INamedDorvetecCollection<IStateDefinition>, IDorvetecCollection<IStateDefinition>, IEnumerable<IStateDefinition>, INameValidator
{
    /// <summary>
    /// The element whose instances are kept in step; it is also the owner checked when writing XML
    /// and the fallback source for binding states in name lookups.
    /// </summary>
    public ElementDefinition Model;
    /// <summary>
    /// Ordered definition list; an index into it is the same index used in each instance's state
    /// list.
    /// </summary>
    public StateBindingList States;
    /// <summary>
    /// Stays null until the first BeginBulkUpdate call; while null, IsBulkUpdating is false.
    /// </summary>
    private NestingCounter bulkUpdateCounter;
    /// <summary>
    /// Maps a name to all definitions of that name, in list order; null until the first lookup and
    /// again after any relevant list change.
    /// </summary>
    private Dictionary<string, List<StateVariableDefinition>> nameIndex;

    /// <summary>
    /// Both building and clearing of nameIndex take this lock.
    /// </summary>
    private readonly object nameIndexLock = new();

    public StateCollection(ElementDefinition model)
    {
        Model = model;
        States = new StateBindingList(this);
    }

    IEnumerator IEnumerable.GetEnumerator() => States.GetEnumerator();

    public IEnumerator<StateVariableDefinition> GetEnumerator() => States.GetEnumerator();

    public int Count => States.Count;

    public StateVariableDefinition GetStateAt(int index) => States[index];

    public bool Contains(StateVariableDefinition state) => States.Contains(state);

    /// <summary>
    /// Scans the definitions one by one, case-insensitively; unlike FindState it neither uses the
    /// index nor asks the model for binding states.
    /// </summary>
    public bool HasStateNamed(string name)
    {
        foreach (var state in States)
        {
            if (StringExtensions.IsSameIgnoreCaseAlt(state.Name, name))
                return true;
        }

        return false;
    }

    public int IndexOf(StateVariableDefinition state) => States.IndexOf(state);

    /// <summary>
    /// Adds to the definition list only: no owner is set, no instance slots are made, and there is
    /// no renumbering or notification.
    /// </summary>
    public void AddItem(StateVariableDefinition state) => States.Add(state);

    /// <summary>
    /// Always claims ownership, even over a state that already has an owner, unlike a direct
    /// InsertState call.
    /// </summary>
    public void AppendState(StateVariableDefinition state)
    {
        state.OwnerReference = this;
        InsertState(States.Count, state);
    }

    public void InsertState(int position, StateVariableDefinition state)
    {
        // An existing owner is kept, so states inherited from another collection keep their owner.
        if (state.OwnerReference == null)
            state.OwnerReference = this;
        States.Insert(position, state);
        // Each instance gets a new state built from the definition at the same position; inserting
        // at 2 into five states makes every instance list grow from 5 to 6 with the new slot at 2.
        foreach (ObjectInstance instance in Model.GetInstances())
        {
            var states = ((LogExpressions.ModelElement) instance).States;
            states.Insert(position, state.CreateInstance(states));
        }

        // Only states owned here get a sort order; inherited ones keep theirs, but the index still
        // counts them.
        var index = 0;
        // Example: for [owned A, inherited B, owned C], A gets 0 and C gets 2, while B keeps its
        // own number.
        foreach (var definition in this)
        {
            if (definition.OwnerReference == this)
            {
                definition.SortOrder = index;
            }

            ++index;
        }

        // Notifications come last, once the definition list, instance lists and numbers agree.
        state.NotifyStateInserted();
        Model.NotifyStateAdded(this, state, position);
    }

    /// <summary>
    /// Returns the index just after the last state owned by some other collection, or 0 if every
    /// state is owned here.
    /// </summary>
    public int GetFirstOrphanIndex()
    {
        // Scans from the end; for owners [this, other, this, this], index 1 is the last foreign
        // one, so 2 is returned.
        for (var index = Count - 1; index >= 0; --index)
        {
            if (GetStateAt(index).OwnerReference != this)
                return index + 1;
        }

        return 0;
    }

    public void MoveState(int oldIndex, int newIndex)
    {
        // This check rejects the call when either index is out of range.
        if (oldIndex >= Count || newIndex >= Count)
            throw new ArgumentException("Bad index for move");
        // Example: moving 0 to 2 in [A, B, C] gives [B, C] after the removal and [B, C, A] after
        // the insert.
        var state = GetStateAt(oldIndex);
        States.RemoveAt(oldIndex);
        States.Insert(newIndex, state);
        // Every instance list is moved in the same way so that positions stay in line with the
        // definitions.
        foreach (ObjectInstance instance in Model.GetInstances())
        {
            var states = ((LogExpressions.ModelElement) instance).States;
            // Instance states are moved by list index here, not by SortOrder.
            var instanceState = states[oldIndex];
            states.RemoveAt(oldIndex);
            states.Insert(newIndex, instanceState);
        }

        // Unlike InsertState, this numbers every state by its list index, inherited ones included.
        RenumberStates();
        Model.NotifyStateMoved(this, state, oldIndex, newIndex);
    }

    /// <summary>
    /// Reads the shared counter only when one has been created.
    /// </summary>
    private bool IsBulkUpdating() => this.bulkUpdateCounter != null && this.bulkUpdateCounter.IsActive;

    /// <summary>
    /// Each call creates its scope from the same counter, the one IsBulkUpdating reads.
    /// </summary>
    internal IDisposable BeginBulkUpdate()
    {
        if (bulkUpdateCounter == null)
            bulkUpdateCounter = new NestingCounter(null);
        return bulkUpdateCounter.CreateScope();
    }

    public void RemoveState(StateVariableDefinition state)
    {
        // Outside a bulk update, a state still held by its other owner is left alone here.
        if (!IsBulkUpdating() && state.OwnerReference != this && state.OwnerReference != null && state.OwnerReference.Contains(state))
            return;

        // The definition leaves the list before its owner is cleared, and the owner is cleared
        // only when this collection held it.
        States.Remove(state);
        state.NotifyStateRemoved();
        if (state.OwnerReference == this)
            state.OwnerReference = null;
        foreach (ObjectInstance instance in Model.GetInstances())
        {
            var states = ((LogExpressions.ModelElement) instance).States;
            // Instance states are found by SortOrder, so this relies on the numbering from before
            // the removal; RenumberStates runs only afterwards.
            states[state.SortOrder].Context = null;
            states.RemoveAt(state.SortOrder);
        }

        // After the removal, later states have shifted down by one; renumbering makes SortOrder
        // match their new positions.
        RenumberStates();
        Model.NotifyStateRemoved(this, state);
    }

    public void RemoveStateAt(int index)
    {
        // Looks the state up by index and delegates, so the ownership check in RemoveState applies
        // here too.
        var state = GetStateAt(index);
        RemoveState(state);
    }

    public void ReplaceState(int index, StateVariableDefinition state)
    {
        var previous = States[index];
        // Replacing a state with the same reference does nothing and sends no notification.
        if (previous == state)
            return;

        States[index] = state;
        // Instance slots are found by the new state's SortOrder, not by index.
        foreach (ObjectInstance instance in Model.GetInstances())
        {
            (instance as LogExpressions.ModelElement).States[state.SortOrder].SetDefinition(state);
        }

        // The model receives the index together with both the old and the new definition.
        Model.NotifyStateReplaced(this, index, previous, state);
    }

    /// <summary>
    /// Takes the first yielded match, so the state listed last under that name wins, and the
    /// model's binding state is used only when no definition has the name.
    /// </summary>
    public StateVariableDefinition FindState(string name) => EnumerateStatesNamed(name).FirstOrDefault();

    /// <summary>
    /// Same-named entries are returned newest first, then any state the model gives for a binding
    /// of that name.
    /// </summary>
    public IEnumerable<StateVariableDefinition> EnumerateStatesNamed(string name)
    {
        // A null name yields nothing rather than throwing.
        if (name != null)
        {
            if (GetNameIndex().TryGetValue(name, out var states))
            {
                // Example: with states named "x" at list positions 1 and 4, the one at 4 is
                // yielded first.
                for (int index = states.Count - 1; index >= 0; --index)
                    yield return states[index];
            }

            if (Model != null)
            {
                var state = Model.StateForBinding(name);
                if (state != null)
                    yield return state;
            }
        }
    }

    /// <summary>
    /// Built lazily with a case-insensitive key and double-checked locking; HandleListChanged
    /// clears it so the next lookup rebuilds it.
    /// </summary>
    private Dictionary<string, List<StateVariableDefinition>> GetNameIndex()
    {
        if (nameIndex == null)
        {
            lock (nameIndexLock)
            {
                if (nameIndex == null)
                {
                    nameIndex = new Dictionary<string, List<StateVariableDefinition>>(StringExtensions.IgnoreCaseComparer());
                    // Walks the list in order, so each bucket is in list order, which
                    // EnumerateStatesNamed then reverses.
                    foreach (var state in this)
                    {
                        if (!nameIndex.TryGetValue(state.Name, out var states))
                        {
                            states = new List<StateVariableDefinition>();
                            nameIndex[state.Name] = states;
                        }

                        states.Add(state);
                    }
                }
            }
        }

        return nameIndex;
    }

    /// <summary>
    /// Any other change type, such as ItemMoved, leaves the index in place.
    /// </summary>
    internal void HandleListChanged(ListChangedEventArgs e)
    {
        switch (e.ListChangedType)
        {
            // Moves are not listed, since a move keeps the same names and so leaves the index
            // valid.
            case ListChangedType.Reset:
            case ListChangedType.ItemAdded:
            case ListChangedType.ItemDeleted:
            case ListChangedType.ItemChanged:
                // Because clearing waits on the same lock, a rebuild already under way finishes
                // first and is then discarded, rather than a stale index surviving the change.
                lock (nameIndexLock)
                    nameIndex = null;
                break;
        }
    }

    /// <summary>
    /// Index-based enumerator over IStateDefinition that reads the owner's list live, so changes
    /// made during enumeration are seen.
    /// </summary>
    private class StateCollectionEnumerator : IEnumerator<IStateDefinition>, IEnumerator, IDisposable
    {
        private readonly StateCollection owner;
        private int position;

        public StateCollectionEnumerator(StateCollection collection)
        {
            owner = collection;
            position = -1;
        }

        IStateDefinition IEnumerator<IStateDefinition>.Current => owner.GetStateAt(position);

        public void Dispose()
        {
        }

        public void Reset() => position = -1;

        public bool MoveNext()
        {
            ++position;
            // The count is read afresh on every step.
            return position < owner.States.Count;
        }

        public object Current => owner.GetStateAt(position);
    }

    /// <summary>
    /// Same as AddRealState with no unit type.
    /// </summary>
    public IStateDefinition AddState(string name) => AddRealState(name);

    public IStateDefinition AddRealState(string name)
    {
        var state = new StateVariableDefinition(name, false, false);
        AppendState(state);
        return state;
    }

    public IStateDefinition AddRealState(string name, DorvetecUnitType unitType)
    {
        var state = new StateVariableDefinition(name, false, false);
        // The unit type is converted and set before the append, so instance states are created
        // from a definition that already has it.
        state.SetUnitType(UnitTypeMapper.ToUnitType(unitType));
        AppendState(state);
        return state;
    }

    public IStateDefinition AddStringState(string name)
    {
        var state = new StringStateDefinition(name, false, false);
        AppendState(state);
        return state;
    }

    public IStateDefinition AddDateTimeState(string name)
    {
        var state = new StateVariableDefinition(name, false, false);
        // The DateTime, integer and Boolean adds are StateVariableDefinition objects whose
        // DataType is set before AppendState creates the instance states.
        state.DataType = Dorvetec.DorvetecEnums.NumericDataType.DateTime;
        AppendState(state);
        return state;
    }

    public IStateDefinition AddIntegerState(string name)
    {
        var state = new StateVariableDefinition(name, false, false);
        state.DataType = Dorvetec.DorvetecEnums.NumericDataType.Integer;
        AppendState(state);
        return state;
    }

    public IStateDefinition AddBooleanState(string name)
    {
        var state = new StateVariableDefinition(name, false, false);
        state.DataType = Dorvetec.DorvetecEnums.NumericDataType.Boolean;
        AppendState(state);
        return state;
    }

    public IStateDefinition AddListState(string name)
    {
        // The list, collection, acceleration, entity and table adds each use their own definition
        // class, but all go through AppendState and so get ownership and instance slots.
        var conveyor = new ConveyorElement(name, false, false);
        AppendState(conveyor);
        return conveyor;
    }

    public IStateDefinition AddCollectionState(string name)
    {
        var rate = new RateObject(name, false, false);
        AppendState(rate);
        return rate;
    }

    public IStateDefinition AddAccelerationState(string name)
    {
        var acceleration = new AccelerationPropertyBag(name, false, false);
        AppendState(acceleration);
        return acceleration;
    }

    public IStateDefinition AddEntityState(string name)
    {
        var pose = new PoseObject(name, false, false);
        AppendState(pose);
        return pose;
    }

    public IStateDefinition AddTableState(string name)
    {
        var box = new BoxObject(name, false, false);
        AppendState(box);
        return box;
    }

    public IStateDefinition this[string name]
    {
        get
        {
            // Unlike FindState, this indexer throws on a null or empty name, ignores binding
            // states, and returns the first match in list order rather than the last.
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (name.Length == 0)
                throw new ArgumentException(NameValidator.EmptyNameMessage, nameof(name));
            foreach (var state in States)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(state.Name, name))
                    return state;
            }

            return null;
        }
    }

    /// <summary>
    /// Reads the definition list directly, with no range check of its own.
    /// </summary>
    IStateDefinition IDorvetecCollection<IStateDefinition>.this[int index] => States[index];

    IEnumerator<IStateDefinition> IEnumerable<IStateDefinition>.GetEnumerator()
    {
        return new StateCollectionEnumerator(this);
    }

    public string XmlElementName() => "States";

    /// <summary>
    /// Nothing at all is written when the list is empty; if every state is inherited, an empty
    /// element is written.
    /// </summary>
    public void WriteXml(XmlWriter writer, ItemsDocumentWriter options = null)
    {
        // Example: a list holding only states inherited from another owner still produces an empty
        // States element.
        if (States.Count <= 0)
            return;

        writer.WriteStartElement(XmlElementName());
        foreach (var state in States)
        {
            // Only states owned by Model are written; inherited states are left for their owner to
            // write.
            if (state.IsOwnedBy(Model))
                state.WriteXml(writer, options);
        }

        writer.WriteEndElement();
    }

    public bool ReadXml(XmlReader reader, XmlReadContext context)
    {
        // ReadState runs for each child element and reports failure when CreateFromXml returns
        // null.
        return XmlFormatter.ReadSimpleElement(reader, XmlElementName(), null, new XmlFormatter.ReadBodyHandler(ReadState));

        // The local function ignores its parameter and reads from the captured outer reader,
        // passing Model as the owner.
        bool ReadState(XmlReader _) => StateVariableDefinition.CreateFromXml(reader, context, Model) != null;
    }

    public bool IsValidIdentifier(string candidateName, ref string whyNot)
    {
        // FindState is the lookup, so a name counts as taken if the index or the model's binding
        // states have it.
        return NameValidator.IsValidIdentifier(candidateName, ref whyNot, new Func<string, IGridObject>(FindState));
    }

    /// <summary>
    /// FindState also matches binding states, so those names count as taken.
    /// </summary>
    public string GetUniqueName(string baseName) => NameValidator.GetUniqueName(baseName, IsNameTaken);

    /// <summary>
    /// Every definition gets SortOrder equal to its list index, whoever owns it.
    /// </summary>
    internal void RenumberStates()
    {
        var index = 0;
        foreach (var state in this)
            state.SortOrder = index++;
    }

    /// <summary>
    /// The name test used by GetUniqueName.
    /// </summary>
    private bool IsNameTaken(string name) => FindState(name) != null;
}
