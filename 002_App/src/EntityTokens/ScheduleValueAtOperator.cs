/*
 * A one-parameter schedule operator that returns GetStartValueAt for the raw number without any
 * unit conversion. It is shown in infix text as ReferenceNames.ValueKeyword.
 */
namespace EntityTokens
{
	using ComponentExtensions;
	using Expressions2;
	using Calendars;

	class ScheduleValueAtOperator : Expressions.ScheduleValueOperator
	{

		public ScheduleValueAtOperator(int position) : base(position)
		{
		}
		protected override string Keyword => ReferenceNames.ValueKeyword;
		public override int NumberRequiredParameters => 1;
		protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
			Calendars.UnitConversions unitConversions)
		{
			return schedule.GetStartValueAt(p1);
		}

	}

}
