using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of a grid data exporter.
    /// </summary>
    public interface IGridDataExporterDefinition
    {
        string Name { get; }
        Guid UniqueID { get; }
        void DefineSchema(IGridDataSchema schema);
        IGridDataExporter CreateInstance(IGridDataExporterContext context);
    }
}
