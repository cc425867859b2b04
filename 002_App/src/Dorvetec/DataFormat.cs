namespace Dorvetec
{
    /// <summary>
    /// How a property's value is shown and edited. String is 0, so a property that sets nothing
    /// is edited as plain text.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum DataFormat
    {
        String = 0,
        Real,
        Integer,
        Bool,
        DateTime,
        List,
    }
}
