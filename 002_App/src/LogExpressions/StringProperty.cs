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
        public StringProperty(string name) : base(name)
        {
        }

        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow row)
        {
            return new EventDefinition(this, row);
        }

        public override string GetGridObjectClassName() => "EventProperty";

        public override string GetGridObjectDescription() => Description;
    }
}
