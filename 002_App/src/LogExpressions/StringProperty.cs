using Dorvetec.Containers;

namespace LogExpressions
{
    /// <summary>
    /// Property whose value is the name of an event of the model (such as "Entered" or
    /// "Input@Station1.Entered").
    /// </summary>
    [PropertyDefinitionName("StringProperty")]
    internal class StringProperty : Properties2.PropertyDefinition
    {
        private bool isEventReference;

        public StringProperty(string name) : base(name)
        {
        }

        /// <summary>
        /// Whether the value is marked as naming an event of the model rather than free text.
        /// </summary>
        public bool IsEventReference() => isEventReference;

        public void SetIsEventReference(bool value)
        {
            isEventReference = value;
            Changed("IsEventReference", null);
        }

        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow row)
        {
            return new EventDefinition(this, row);
        }

        public override string GetGridObjectClassName() => "EventProperty";

        public override string GetGridObjectDescription() => Description;
    }
}
