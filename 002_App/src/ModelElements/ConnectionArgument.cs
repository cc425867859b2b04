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

        public override string CompileValue()
        {
            if (state != null && !string.Equals(state.Name, GetExpressionText(), StringComparison.OrdinalIgnoreCase))
                state = null;
            return base.CompileValue();
        }
    }
}
