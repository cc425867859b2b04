namespace GalteZa
{
    /// <summary>
    /// Combines lookup by name with the mutable collection members for schedules.
    /// </summary>
    public interface IWorkSchedules : INamedDorvetecCollection<IWorkSchedule>, IMutableDorvetecCollection<IWorkSchedule>
    {
    }
}
