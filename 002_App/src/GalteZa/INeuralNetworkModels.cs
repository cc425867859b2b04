namespace GalteZa
{
    /// <summary>
    /// A plain, unnamed collection of models.
    /// </summary>
    public interface INeuralNetworkModels : IDorvetecCollection<INeuralNetworkModel>
    {
    }
}
