namespace GalteZa
{
    /// <summary>
    /// A loaded project: its models and the rest of its contents.
    /// </summary>
    public interface IDravoTra
    {
        IModels Models { get; }
    }
}
