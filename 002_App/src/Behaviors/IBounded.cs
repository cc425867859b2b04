using System.Collections.Generic;
using App.Tools;

namespace Behaviors
{
    /// <summary>
    /// An item that takes a material on its parts.
    /// </summary>
    internal interface IBounded
    {
        /// <summary>
        /// Applies material to the given parts under materialKey and returns what was there before,
        /// so the change can be undone; null when nothing was changed.
        /// </summary>
        ResultWrapper? SetMaterial(IList<IDisplayContainer> targets, int materialKey, ResultWrapper material);
    }
}
