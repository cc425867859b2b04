/*
 * A schedule operator with no parameters that yields the schedule's task name. Because
 * ErrorOnNullSchedule is off, a missing schedule produces an ExpressionValue built from null
 * instead of a reported error.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleNameOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleNameOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.NameKeyword;
		public override int NumberRequiredParameters => 0;
		protected override bool ErrorOnNullSchedule => false;
		protected override ExpressionValue GetValue([System.Diagnostics.CodeAnalysis.AllowNull] Schedules.TaskSchedule schedule, double p1, double p2,
			Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex, Calendars.UnitConversions unitConversions)
		{
			return new ExpressionValue(schedule?.GetTaskName());
		}

	}

}
