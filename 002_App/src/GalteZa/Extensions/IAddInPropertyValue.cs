namespace GalteZa.Extensions
{
    public interface IAddInPropertyValue
    {
        /// <summary>
        /// Value is an object, so the reader must know the property's kind to cast it.
        /// </summary>
        object Value { get; }
        string Name { get; }
    }
}
