namespace GalteZa
{
    /// <summary>
    /// Has no members, so a model is opaque through this interface.
    /// </summary>
    public interface INeuralNetworkModel
    {
    }
}
