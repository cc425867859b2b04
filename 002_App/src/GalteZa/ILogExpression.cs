namespace GalteZa
{
    public interface ILogExpression
    {
        string DisplayName { get; set; }
        DorvetecUnitType UnitType { get; set; }
        /// <summary>
        /// Visibility is set separately for the entity and resource Gantt views.
        /// </summary>
        bool VisibleInEntityGantt { get; set; }
        bool VisibleInResourceGantt { get; set; }
    }
}
