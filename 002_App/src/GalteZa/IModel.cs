namespace GalteZa
{
    /// <summary>
    /// One model of a project: its tables, facility and plan.
    /// </summary>
    public interface IModel
    {
        string Name { get; set; }
        ITables Tables { get; }
        IFacility Facility { get; }
        IPlan Plan { get; }
    }
}
