namespace GalteZa
{
    /// <summary>
    /// A log whose records can be exported through its data export bindings.
    /// </summary>
    public interface IExportableLog
    {
        IDataExportBindings ExportBindings { get; }
        IDataExportResult ExportForInteractive();
        IDataExportResult ExportForPlan();
        ILogExpressions RuntimeLogExpressions { get; }
    }
}
