/*
 * Carries the table name and data folder that ExecuteImport hands to a running import script; both
 * are fixed at construction.
 */
using GalteZa;

namespace Xml
{
    internal class TableImportContext : IImportContext
    {
        private string _tableName;
        private string _dataFolder;

        public TableImportContext( string _tableName, string _dataFolder )
        {
            this._tableName = _tableName;
            this._dataFolder = _dataFolder;
        }

        public string TableName => this._tableName;

        public string DataFolder => this._dataFolder;
    }
}
