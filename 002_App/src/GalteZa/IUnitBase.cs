namespace GalteZa
{
    /// <summary>
    /// The unit of a property or state value; the derived interfaces name the unit kind.
    /// </summary>
    public interface IUnitBase
    {
    }
}
