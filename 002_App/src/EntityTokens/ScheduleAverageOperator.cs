/*
 * A schedule operator with two numeric parameters. It replaces a schedule and its two parameters
 * with the schedule's MaxRateBetween result and is written in infix text with
 * ReferenceNames.MaximumValueKeyword.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleAverageOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleAverageOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.MaximumValueKeyword;
		public override int NumberRequiredParameters => 2;
		protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
			Calendars.UnitConversions unitConversions)
		{
			return schedule.MaxRateBetween(p1, p2);
		}

	}

}
