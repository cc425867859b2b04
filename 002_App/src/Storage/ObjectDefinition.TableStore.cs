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
    }
}
