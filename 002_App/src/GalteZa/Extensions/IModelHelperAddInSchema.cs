namespace GalteZa.Extensions
{
    public interface IModelHelperAddInSchema
    {
        /// <summary>
        /// The helper add-in declares its properties through this collection.
        /// </summary>
        IAddInProperties Properties { get; }
    }
}
