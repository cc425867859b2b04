using System.Collections.Generic;
using DorvetecTypes;

namespace Expressions
{
    /// <summary>
    /// A renderer's drawing made from a list of points.
    /// </summary>
    internal interface IDrawable
    {
        void SetPoints(IList<Vector3> points);
    }
}
