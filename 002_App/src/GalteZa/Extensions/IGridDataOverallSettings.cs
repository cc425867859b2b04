namespace GalteZa.Extensions
{
    public interface IGridDataOverallSettings
    {
        INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
        /// <summary>
        /// Model property values come from a method; the other settings are properties.
        /// </summary>
        INamedDorvetecCollection<IGridDataModelPropertyValue> GetModelPropertyValues();
        INamedDorvetecCollection<IGridDataSettings> GridDataSettings { get; }
    }
}
