namespace Experimentation
{
    /// <summary>
    /// Property definition whose value names a neural network model of the owning model; its
    /// values are <see cref="ObjectReferenceProperty"/> instances, which resolve the name.
    /// </summary>
    class ModelReferenceProperty : Properties2.PropertyDefinition
    {
        public ModelReferenceProperty(string name)
            : base(name)
        {
        }

        public override Properties2.PropertyInstance CreateInstance(Bindings.TableRow row)
        {
            return new ObjectReferenceProperty(this, row);
        }
    }
}
