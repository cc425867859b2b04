/*
 * A two-parameter schedule operator that returns MinRateBetween for its parameters and is
 * displayed as ReferenceNames.MinimumValueKeyword. The base class reads the stack and reports
 * overflow or argument errors.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleSumOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleSumOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.MinimumValueKeyword;
		public override int NumberRequiredParameters => 2;
		protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
			Calendars.UnitConversions unitConversions)
		{
			return schedule.MinRateBetween(p1, p2);
		}

	}

}
