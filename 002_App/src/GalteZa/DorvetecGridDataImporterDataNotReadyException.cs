using System;

namespace GalteZa
{
    /// <summary>
    /// Thrown when a grid data importer reports that the data of a table is not ready yet (in an
    /// interactive run); carries the importer's and the table's names.
    /// </summary>
    public class DorvetecGridDataImporterDataNotReadyException : Exception
    {
        public DorvetecGridDataImporterDataNotReadyException(string importerName, string tableName, string message) : base(message)
        {
            ImporterName = importerName;
            TableName = tableName;
        }

        public string ImporterName { get; private set; }
        public string TableName { get; private set; }
    }
}
