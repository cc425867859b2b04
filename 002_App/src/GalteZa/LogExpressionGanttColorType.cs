namespace GalteZa
{
    /// <summary>
    /// Implicit values start at zero with Background; inserting a member renumbers those after it.
    /// </summary>
    public enum LogExpressionGanttColorType
    {
        Background,
        Border,
        Numeric,
        SingleColor,
    }
}
