using AllocationModel;

namespace Properties2
{
    /// <summary>
    /// EnumTypeConverter class
    /// </summary>
    internal class EnumValueSourceAdapter : IValueLookup
    {
        private readonly Storage.EnumProperty _definition;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="definition">Definition of this type converter</param>
        public EnumValueSourceAdapter(Storage.EnumProperty definition)
        {
            // The adapter keeps the definition and asks it for the list each time, so a changed
            // definition is reflected on the next call.
            _definition = definition;
        }

        /// <summary>
        /// Method to get values under type
        /// </summary>
        /// <param name="objectDefinition">Object definition</param>
        /// <returns>String array of values</returns>
        public string[] GetValuesUnder(Storage.ObjectDefinition objectDefinition)
        {
            // Returns the same list for every object definition; the argument is ignored.
            return _definition.GetChoices();
        }
    }
}
