namespace GalteZa.Extensions
{
    public interface IModelPlanRunStartingArgs
    {
        /// <summary>
        /// Writable along with CancellationReason. The project and model are read-only.
        /// </summary>
        bool Cancelled { get; set; }
        IDravoTra Project { get; }
        IModel Model { get; }
        string CancellationReason { get; set; }
    }
}
