/*
 * Stores a settable action callback and returns an import result for a given double setter.
 */
namespace App.Geometry
{
    internal interface IDisplayHandler
    {
        System.Action ActionHandler { get; }
        void SetActionHandler(System.Action handler);

        ImportResult GetHandlerFor(Decorations.IDoubleSetter ag);
    }
}
