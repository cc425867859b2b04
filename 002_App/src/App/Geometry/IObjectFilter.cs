/*
 * Predicate that decides whether a given object passes the filter.
 */
namespace App.Geometry
{
    internal interface IObjectFilter
    {
        bool Accepts(object collection);
    }
}
