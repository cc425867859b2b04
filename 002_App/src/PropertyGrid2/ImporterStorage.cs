/*
 * Stores and retrieves a provider list in a fixed slot of a service container.
 */
using Constraints;

namespace PropertyGrid2
{
    internal class ImporterStorage
    {
        public static IGridDataProviderList GetStoredSchema( ServiceContainer services ) {
            return services.GetSlot<IGridDataProviderList>( ServiceContainer.ServiceSlot.Slot31 );
        }

        public static void SetStoredSchema( ServiceContainer services, IGridDataProviderList list ) {
            services.SetSlot( ServiceContainer.ServiceSlot.Slot31, list );
        }
    }
}
