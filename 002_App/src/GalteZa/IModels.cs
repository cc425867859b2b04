namespace GalteZa
{
    /// <summary>
    /// The models of a project, by index or name.
    /// </summary>
    public interface IModels : INamedDorvetecCollection<IModel>
    {
    }
}
