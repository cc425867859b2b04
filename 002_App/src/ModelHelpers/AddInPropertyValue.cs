/*
 * Exposes one named property value to add-ins, reading it from the value store for the given
 * scenario each time Value is read, so no snapshot is kept.
 */
using Bindings;
using GalteZa.Extensions;

namespace ModelHelpers
{
    /// <summary>
    /// A named property value as seen by an add-in, looked up in a scenario.
    /// </summary>
    internal class AddInPropertyValue : IAddInPropertyValue
    {
        private readonly PropertyValueStore values;
        private readonly ObjectInstance scenario;
        private readonly string name;

        public AddInPropertyValue(string name, PropertyValueStore values, ObjectInstance scenario)
        {
            this.name = name;
            this.values = values;
            this.scenario = scenario;
        }

        private PropertyValueStore Values
        {
            get { return values; }
        }

        private ObjectInstance Scenario
        {
            get { return scenario; }
        }

        public string Name
        {
            get { return name; }
        }

        public object Value
        {
            // A null store gives a null value rather than an exception.
            get { return Values?.GetValue(Name, Scenario); }
        }
    }
}
