/*
 * A two-parameter schedule operator that returns SumWorkBetween for its two numbers and is written
 * as ReferenceNames.AverageValueKeyword. The base class pops the parameters and stores the result
 * in the schedule's slot.
 */
namespace EntityTokens
{
   using ComponentExtensions;
   using Expressions2;
   using Calendars;

   class ScheduleRangeOperator : Expressions.ScheduleValueOperator
   {

      public ScheduleRangeOperator(int position) : base(position)
      {
      }
      protected override string Keyword => ReferenceNames.AverageValueKeyword;
      public override int NumberRequiredParameters => 2;
      protected override ExpressionValue GetValue(Schedules.TaskSchedule schedule, double p1, double p2, Dorvetec.DorvetecEnums.UnitType unitContext, int unitContextTopIndex,
         Calendars.UnitConversions unitConversions)
      {
         return schedule.SumWorkBetween(p1, p2);
      }

   }

}
