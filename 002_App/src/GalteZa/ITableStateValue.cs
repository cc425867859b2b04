namespace GalteZa
{
    /// <summary>
    /// The value of one state column in one table row.
    /// </summary>
    public interface ITableStateValue
    {
        object InteractiveValue { get; }
        object PlanValue { get; }
    }
}
