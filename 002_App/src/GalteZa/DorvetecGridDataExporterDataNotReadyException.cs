using System;

namespace GalteZa
{
    /// <summary>
    /// Thrown when a grid data exporter reports that it cannot take the data of a table yet (in an
    /// interactive run or a replication); carries the exporter's and the table's names.
    /// </summary>
    public class DorvetecGridDataExporterDataNotReadyException : Exception
    {
        public DorvetecGridDataExporterDataNotReadyException(string exporterName, string tableName, string message) : base(message)
        {
            ExporterName = exporterName;
            TableName = tableName;
        }

        public string ExporterName { get; private set; }
        public string TableName { get; private set; }
    }
}
