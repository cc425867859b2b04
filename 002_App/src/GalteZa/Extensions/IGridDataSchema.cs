namespace GalteZa.Extensions
{
    public interface IGridDataSchema
    {
        /// <summary>
        /// Three scopes of property definitions: overall, per column and per table.
        /// </summary>
        IAddInProperties OverallProperties { get; }
        IAddInProperties PerColumnProperties { get; }
        IAddInProperties PerTableProperties { get; }
    }
}
