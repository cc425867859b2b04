using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Add-in definition of a grid data importer.
    /// </summary>
    public interface IGridDataImporterDefinition
    {
        string Name { get; }
        Guid UniqueID { get; }
        void DefineSchema(IGridDataSchema schema);
        IGridDataImporter CreateInstance(IGridDataImporterContext context);
    }
}
