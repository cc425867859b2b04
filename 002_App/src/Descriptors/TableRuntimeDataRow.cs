/*
 * Pairs a table row's property readers with its run-space states, as built by TableRuntimeData.
 * Either part can be null when the row has no readers or no state.
 */
namespace Descriptors
{
    using GalteZa;

    internal class TableRuntimeDataRow : ITableRuntimeDataRow
    {
        private readonly IPropertyReaders properties;
        private readonly IStates states;

        public TableRuntimeDataRow(IPropertyReaders rowProperties, IStates rowStates)
        {
            properties = rowProperties;
            states = rowStates;
        }

        public IPropertyReaders Properties
        {
            get
            {
                return properties;
            }
        }

        public IStates States
        {
            get
            {
                return states;
            }
        }
    }
}
