namespace GalteZa
{
    public interface IRuntimeLogRecord
    {
        /// <summary>
        /// Returns object, so callers cast to the log expression's own type.
        /// </summary>
        object GetLogExpressionValue(string logExpressionName);
    }
}
