namespace GalteZa
{
    /// <summary>
    /// Computes a string value for an add-in element function.
    /// </summary>
    public delegate string DorvetecSimpleStringFunc(object element);
}
