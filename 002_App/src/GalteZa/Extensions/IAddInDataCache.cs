namespace GalteZa.Extensions
{
    public interface IAddInDataCache
    {
        /// <summary>
        /// Values are untyped, so a reader must cast what it gets back.
        /// </summary>
        object GetNamedValue(string key);
        void SetNamedValue(string varName, object value);
    }
}
