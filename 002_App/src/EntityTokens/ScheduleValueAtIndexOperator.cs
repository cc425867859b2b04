/*
 * A one-parameter schedule operator that returns the schedule's GetFinishSlack at a given time and
 * is shown as ReferenceNames.TimeUntilNextValueKeyword.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleValueAtIndexOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleValueAtIndexOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.TimeUntilNextValueKeyword;
		public override int NumberRequiredParameters => 1;
		protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
			Calendars.UnitConversions unitConversions)
		{
			// The parameter arrives in the unit context, so it is converted to base units for the
			// schedule, and the answer is converted back.
			double simulationTime = ComponentExtensions.UnitConversions.ToBaseUnits(unitContext, unitContextTopIndex, unitConversions, p1);
			return ComponentExtensions.UnitConversions.FromBaseUnits(unitContext, unitContextTopIndex, unitConversions, schedule.GetFinishSlack(simulationTime));
		}

	}

}
