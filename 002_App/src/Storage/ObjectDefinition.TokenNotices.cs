namespace Storage
{
    using System;
    using Bindings;
    using PropertyGrid;

    internal partial class ObjectDefinition
    {
        /// <summary>
        /// A state of one of this definition's token definitions was renamed: what refers to it
        /// is told (as for a renamed state of the definition, Scope1) and the definitions derived
        /// from this one hear of it too. Token states are not in this definition's name registry,
        /// so nothing is re-registered.
        /// </summary>
        public void NotifyTokenStateRenamed(StateVariableDefinition state, string oldName)
        {
            if (IsNotSuspended())
            {
                UpdateAll(new Action<IParentChangeListener>(listener => listener.UpdateForParentObjectStateChange(state, ChangeScope.Scope1)), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
            }
            RefreshAndUpdate();
            ForEachDependentModel(new Action<ObjectDefinition>(dependent => dependent.NotifyTokenStateRenamed(state, oldName)));
        }
    }
}
