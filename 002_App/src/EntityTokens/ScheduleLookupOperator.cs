/*
 * A schedule operator with one numeric parameter. It returns the schedule's FindFlatEndValue for
 * that number and appears in infix text as ReferenceNames.NextValueKeyword; the base class handles
 * the stack.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleLookupOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleLookupOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.NextValueKeyword;
		public override int NumberRequiredParameters => 1;
		protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
			Calendars.UnitConversions unitConversions)
		{
			return schedule.FindFlatEndValue(p1);
		}

	}

}
