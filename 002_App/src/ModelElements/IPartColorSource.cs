using System.Drawing;

namespace ModelElements
{
    /// <summary>
    /// A property value that gives the colour an object shows in logs and Gantt charts.
    /// </summary>
    internal interface IPartColorSource
    {
        /// <summary>
        /// The colour for the run space; Color.Empty when the value names no colour. The context
        /// may be null outside a token's execution.
        /// </summary>
        Color GetColor(Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace);
    }
}
