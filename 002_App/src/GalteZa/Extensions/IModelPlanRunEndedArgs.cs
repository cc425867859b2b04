namespace GalteZa.Extensions
{
    /// <summary>
    /// Unlike the starting args, carries no Cancelled flag.
    /// </summary>
    public interface IModelPlanRunEndedArgs
    {
        IDravoTra Project { get; }
        IModel Model { get; }
    }
}
