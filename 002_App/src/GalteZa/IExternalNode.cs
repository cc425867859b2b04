namespace GalteZa
{
    /// <summary>
    /// Has no members; only the type identifies an external node.
    /// </summary>
    public interface IExternalNode
    {
    }
}
