namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelPlanRunEnded notification of a model helper context.
    /// </summary>
    public delegate void ModelPlanRunEndedDelegate(IModelPlanRunEndedArgs args);
}
