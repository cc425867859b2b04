namespace GalteZa
{
    public interface ITableBindingValues
    {
        /// <summary>
        /// Keyed by table name; both the key and the value are strings.
        /// </summary>
        string this[string tableName] { get; set; }
    }
}
