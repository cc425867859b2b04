using System;
using Bindings;
using Definitions;

namespace ModelElements
{
    /// <summary>
    /// Value of a state reference property: the name of a state, optionally with indices, and the
    /// state definition it names.
    /// </summary>
    internal class ConnectionArgument : UnitizedNumericProperty
    {
        private StateVariableDefinition state;

        public ConnectionArgument(StateReferenceProperty definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// Default index values from the definition, or null when it has none.
        /// </summary>
        public string[] DefaultIndexValues { get; set; }

        /// <summary>
        /// The state the name refers to; null until resolved.
        /// </summary>
        public StateVariableDefinition GetExpression() => state;

        public StateVariableDefinition GetStateVariable() => state;

        public void SetStateVariable(StateVariableDefinition value) => state = value;

        /// <summary>
        /// The state name without its index part ("Name[1,2]" gives "Name").
        /// </summary>
        public string GetExpressionText()
        {
            var text = StringValue ?? string.Empty;
            var bracket = text.IndexOf('[');
            return (bracket >= 0 ? text.Substring(0, bracket) : text).Trim();
        }

        /// <summary>
        /// Resolves the state name among the states of the owning model; the index part is kept
        /// in the text and read at run time.
        /// </summary>
        public override string CompileValue()
        {
            state = null;
            var name = GetExpressionText();
            if (string.IsNullOrEmpty(name) || name == BU().NullString)
                return BU().RequiredValue && string.IsNullOrEmpty(name) ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            var model = GetOwningModel();
            if (model == null)
                return null;
            state = model.GetStates().FindState(name);
            return state == null ? Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound() : null;
        }
    }
}
