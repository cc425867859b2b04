using Dorvetec.DorvetecEnums;
using Xunit;

namespace Tests.Engine
{
    public class ResultDisplayTests
    {
        // Statistics settings that pick one display unit for every unit type.
        private class Settings : Descriptors.IStatisticsSettings
        {
            public int Unit;
            public int GetUnitsFor(UnitType unitType) => Unit;
            public StatisticConfidenceIntervalType ConfidenceLevel => StatisticConfidenceIntervalType.Ninety;
            public Calendars.UnitConversions UnitConversions => null;
        }

        [Fact]
        public void ADetailRowShowsItsValueInTheUnitItsStatisticNames()
        {
            var identifier = new Descriptors.StatisticIdentifier("S", "Item", "Average", "Time", "", "Source", "Name", "Type", "");
            var minutes = new Dorvetec.Containers.StatisticsReturnValueDetail(identifier, 1, 2.0, UnitType.Time, new Settings { Unit = 1 });
            var hours = new Dorvetec.Containers.StatisticsReturnValueDetail(identifier, 1, 2.0, UnitType.Time, new Settings { Unit = 0 });

            Assert.Equal("Average (Minutes)", minutes.StatisticType);
            Assert.Equal(120.0, minutes.Value, 9);
            Assert.Equal(2.0, hours.Value);
        }
    }
}
