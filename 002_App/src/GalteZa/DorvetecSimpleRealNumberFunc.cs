namespace GalteZa
{
    /// <summary>
    /// Computes a real number value for an add-in element function.
    /// </summary>
    public delegate double DorvetecSimpleRealNumberFunc(object element);
}
