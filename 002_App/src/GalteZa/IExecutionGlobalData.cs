namespace GalteZa
{
    public interface IExecutionGlobalData
    {
        /// <summary>
        /// Values are stored as object, so a reader must cast back to the type that was stored.
        /// </summary>
        object GetData(string key);
        void SetData(string key, object value);
    }
}
