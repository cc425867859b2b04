namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The placed instance that stands for this definition itself when it runs as a model
        /// (the site object of a fixed model). Null until the model's session makes one; a run
        /// builds its site objects run space over it. It is the definition's ActiveElement.
        /// </summary>
        public IExportContext2 RootInstance
        {
            get { return ActiveElement; }
            set { ActiveElement = value; }
        }

        /// <summary>
        /// The manager of the model helper add-ins of this definition, made with the definition.
        /// </summary>
        public global::ModelHelpers.ModelHelperAddInManager GetAddInManager()
        {
            return animationLayout;
        }
    }
}
