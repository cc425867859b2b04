namespace GalteZa.Extensions
{
    /// <summary>
    /// Marks an importer definition whose importers read the model's local table records
    /// (GetLocalTableRecords); such importers load only where the licence allows local records.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class RequiresGetLocalTableRecordsAttribute : System.Attribute
    {
    }
}
