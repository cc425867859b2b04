namespace GalteZa
{
    /// <summary>
    /// A plain collection of errors with no members of its own.
    /// </summary>
    public interface IErrors : IDorvetecCollection<IError>
    {
    }
}
