namespace GalteZa
{
    public interface IError
    {
        /// <summary>
        /// Every field is a read-only string, so values arrive already as text.
        /// </summary>
        string ErrorText { get; }
        string FullPropertyName { get; }
        string ObjectName { get; }
        string ObjectType { get; }
        string PropertyName { get; }
        string PropertyValue { get; }
    }
}
