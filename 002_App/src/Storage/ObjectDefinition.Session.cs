namespace Storage
{
    internal partial class ObjectDefinition
    {
        private IExportContext2 rootInstance;

        /// <summary>
        /// The placed instance that stands for this definition itself when it runs as a model
        /// (the site object of a fixed model). Null until the model's session makes one; a run
        /// builds its site objects run space over it.
        /// </summary>
        public IExportContext2 RootInstance
        {
            get { return rootInstance; }
            set { rootInstance = value; }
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
