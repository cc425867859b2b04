namespace GalteZa
{
    /// <summary>
    /// Adds nothing to ITarget; only the type sets table targets apart.
    /// </summary>
    public interface ITableTarget : ITarget
    {
    }
}
