/*
 * Returns a default value by name and says whether non-default values should be shown differently.
 */
using GalteZa;

namespace ComponentExtensions
{
    internal interface IDefaultValueProvider
    {
        object GetDefaultValueFor(string name);

        bool GetShowNonDefaultedValuesDifferently();
    }
}
