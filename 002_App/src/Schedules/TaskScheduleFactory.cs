namespace Schedules;

using System.Collections.Generic;
using Calendars;

/// <summary>
/// The schedules of one model run that expressions name directly, one per work schedule, built on
/// first use against the run's clock and evaluated in the context of the run's site objects.
/// </summary>
internal class TaskScheduleFactory
{
    private readonly App.Experiments.ModelRun run;
    private readonly Dictionary<CalendarDefinition, TaskSchedule> schedules = new Dictionary<CalendarDefinition, TaskSchedule>();

    public TaskScheduleFactory(App.Experiments.ModelRun run)
    {
        this.run = run;
    }

    /// <summary>Gets the schedule of the calendar, creating it the first time it is asked for.</summary>
    public TaskSchedule GetSchedule(CalendarDefinition calendar)
    {
        if (!schedules.TryGetValue(calendar, out TaskSchedule schedule))
        {
            Storage.ObjectRunSpace site = run.SiteObjectsRunSpace();
            schedule = new TaskSchedule(calendar, run.Clock(), site, site, null, null);
            schedules.Add(calendar, schedule);
        }
        return schedule;
    }
}
