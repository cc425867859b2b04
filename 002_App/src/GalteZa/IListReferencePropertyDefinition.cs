namespace GalteZa
{
    public interface IListReferencePropertyDefinition : IPropertyDefinition
    {
        /// <summary>
        /// Refers to the list by its name as text, not by the list object.
        /// </summary>
        string ListName { get; set; }
    }
}
