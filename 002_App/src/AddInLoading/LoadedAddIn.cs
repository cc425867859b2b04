/*
 * Immutable pair of a loaded add-in instance and whether its assembly passed the permission check;
 * a default value holds a null instance and is disabled.
 */
using GalteZa;
using GalteZa.Extensions;

namespace AddInLoading
{
    internal readonly struct LoadedAddIn<T>
    {
        private readonly T instance;
        private readonly bool isEnabled;

        public LoadedAddIn(T instance, bool hasPermissionToLoadAssembly)
        {
            this.instance = instance;
            isEnabled = hasPermissionToLoadAssembly;
        }

        public T Instance()
        {
            return instance;
        }
        public bool IsEnabled()
        {
            return isEnabled;
        }
    }
}
