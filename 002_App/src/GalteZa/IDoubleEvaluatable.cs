namespace GalteZa
{
    /// <summary>
    /// Has no members, so it works only as a type tag on implementing classes.
    /// </summary>
    public interface IDoubleEvaluatable
    {
    }
}
