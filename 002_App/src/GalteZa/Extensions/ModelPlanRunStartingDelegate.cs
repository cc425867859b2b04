namespace GalteZa.Extensions
{
    /// <summary>
    /// Handles the ModelPlanRunStarting notification of a model helper context.
    /// </summary>
    public delegate void ModelPlanRunStartingDelegate(IModelPlanRunStartingArgs args);
}
