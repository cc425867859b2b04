namespace GalteZa
{
    /// <summary>
    /// Adds no members to the mutable collection base.
    /// </summary>
    public interface IUserRuleDynamicPropertyDefaultValues : IMutableDorvetecCollection<IUserRuleDynamicPropertyDefaultValue>
    {
    }
}
