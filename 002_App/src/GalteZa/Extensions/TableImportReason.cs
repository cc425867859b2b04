namespace GalteZa.Extensions
{
    /// <summary>
    /// Why tables are being imported; add-ins see it when a table import scope begins.
    /// </summary>
    public enum TableImportReason
    {
        BindingAdded = 0,
        SimulationBeginning = 1,
        ImportAll = 2,
        PreviewDataPreloadIsOff = 3,
    }
}
