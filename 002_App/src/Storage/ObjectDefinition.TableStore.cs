namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The table states database embedded in the model's file (TableStatesDbStore element),
        /// opened as a temporary store when the model was read; null when the model has none.
        /// Table caches without a store of their own read through it.
        /// </summary>
        public global::Constraints.ITableStore GetTableStore()
        {
            return pathManager;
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
