namespace GalteZa.Extensions
{
    /// <summary>
    /// Declares no members, so it serves only as a type tag.
    /// </summary>
    public interface IGenericQuery
    {
    }
}
