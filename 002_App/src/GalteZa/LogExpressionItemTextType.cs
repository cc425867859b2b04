namespace GalteZa
{
    /// <summary>
    /// ObjectName comes first, so it is the zero default of this enum.
    /// </summary>
    public enum LogExpressionItemTextType
    {
        ObjectName,
        UserDefined,
    }
}
