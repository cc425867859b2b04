namespace GalteZa.Extensions
{
    /// <summary>
    /// Declares no members. Only its type distinguishes this property.
    /// </summary>
    public interface IFilesLocationAddInProperty : IAddInProperty
    {
    }
}
