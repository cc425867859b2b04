/*
 * Returns extra strings for a named member given that member's current value.
 */
namespace ComponentExtensions
{
    internal interface IAdditionalStrings
    {
        string[] GetAdditionalStringOf(string memberName, object value);
    }
}
