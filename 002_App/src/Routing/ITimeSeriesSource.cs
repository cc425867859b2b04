using LogExpressions;

namespace Properties
{
    /// <summary>
    /// Run state of a resource-state variable: an integer state whose value is the index of the
    /// resource's current state among the names the variable lists. A resource can take its
    /// states from it instead of from its automatic state machine (ResourceCapacity
    /// .AttachExternalState); the numbering follows the automatic resource states, in which only
    /// state 1 counts as utilized.
    /// </summary>
    class ITimeSeriesSource : IntegerCell
    {
        public ITimeSeriesSource(Bindings.StateVariable2 variable, ElementRunSpace runSpace) : base(variable, runSpace) { }

        /// <summary>The index of the current state.</summary>
        public int GetCurrentStateValue() { return ReadIntegerValue(); }

        /// <summary>
        /// The name the variable lists for the current state, or the index as text when it lists
        /// none for it.
        /// </summary>
        public string GetCurrentStateName()
        {
            int value = ReadIntegerValue();
            string[] names = GetStateVariable().Definition.GetListValues();
            if (names != null && value >= 0 && value < names.Length)
            {
                return names[value];
            }
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Whether the resource counts as utilized in the given state.</summary>
        public Dorvetec.Engine.Resources.ResourceUtilizationType GetUtilizationType(int stateValue)
        {
            return stateValue == 1 ? Dorvetec.Engine.Resources.ResourceUtilizationType.Utilized : Dorvetec.Engine.Resources.ResourceUtilizationType.NotUtilized;
        }

        /// <summary>The kind of state, as state logs name it.</summary>
        public string GetTypeName() { return GetStateVariable().Definition.GetGridObjectClassName(); }
    }
}
