namespace GalteZa.Extensions
{
    public interface IGridDataModelPropertyValue
    {
        string Name { get; }
        /// <summary>
        /// The value is exposed only as a string, unlike the object Value of IAddInPropertyValue.
        /// </summary>
        string StringValue { get; }
    }
}
