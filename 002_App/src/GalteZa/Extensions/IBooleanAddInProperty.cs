namespace GalteZa.Extensions
{
    /// <summary>
    /// Declares no members. Only the type marks the property as boolean.
    /// </summary>
    public interface IBooleanAddInProperty : IAddInProperty
    {
    }
}
