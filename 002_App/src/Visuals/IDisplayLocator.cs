using App.Geometry;
using App.Tools;

namespace Visuals
{
    /// <summary>
    /// A display that can tell which of its top-level drawings holds the drawing of a given item.
    /// </summary>
    internal interface IDisplayLocator
    {
        /// <summary>
        /// Null when no top-level drawing holds the item.
        /// </summary>
        IVisualTransform TopLevelDisplayThatContains(IDisplayContainer item);
    }
}
