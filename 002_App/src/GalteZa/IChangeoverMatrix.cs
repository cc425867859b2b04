namespace GalteZa
{
    /// <summary>
    /// Has no members, so code holding one can only pass it on or cast it.
    /// </summary>
    public interface IChangeoverMatrix
    {
    }
}
