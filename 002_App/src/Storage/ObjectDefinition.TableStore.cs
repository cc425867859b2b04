namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The table states database embedded in the model's file (TableStatesDbStore element),
        /// opened as a temporary store when the model was read. A model without one (a new model,
        /// or one saved without table states) gets an empty temporary store the first time a table
        /// cache asks for it. Table caches without a store of their own read through it.
        /// </summary>
        public global::Constraints.ITableStore GetTableStore()
        {
            if (pathManager == null)
            {
                pathManager = global::Constraints.StoreExtensions.GetStore(Context).CreateTempDbStore();
            }
            return pathManager;
        }

        /// <summary>
        /// True when the table store holds the table states database read from the model's file
        /// (see SetTableStoreFromFile); false for a store made empty on demand.
        /// </summary>
        public bool IsTableStoreFromFile()
        {
            return isVisible;
        }

        /// <summary>
        /// Records whether the table store holds the table states database read from the model's
        /// file (StoreTempDatabase sets it once the embedded database is opened). The flag is the
        /// first-commit field isVisible, declared right after the store field pathManager.
        /// </summary>
        public void SetTableStoreFromFile(bool value)
        {
            isVisible = value;
        }
    }
}
