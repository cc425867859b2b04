/*
 * Reports whether the field with the given name may be edited.
 */
namespace ComponentExtensions
{
    internal interface IFieldEditability
    {
        bool FieldIsEditable(string name);
    }
}
