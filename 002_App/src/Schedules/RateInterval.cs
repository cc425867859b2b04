/*
 * Describes one interval of a rate table for display and editing. The start and end are derived
 * from the table's interval size and unit each time they are read, while Rate is a stored value
 * that raises PropertyChanged when set. The DisplayName, Description and DefaultValue attributes
 * supply the shown names, help text and default.
 */
using App.Experiments;
using System;

namespace Schedules
{
    using Support;
    using ComponentExtensions;
    using System.ComponentModel;

    class RateInterval : GalteZa.IRateTableInterval, INotifyPropertyChanged
    {
        private Calendars.RateTable _rateTable;
        private int _intervalNumber;
		private double _rate;
        private PropertyChangedEventHandler _propertyChanged;

        internal RateInterval(Calendars.RateTable rateTable, int intervalNumber)
        {
            _rateTable = rateTable;
            _intervalNumber = intervalNumber;
        }
        private RateInterval() { }

        /// <summary>
        /// Computes IntervalSize times the interval number, converts it to base time units and
        /// reads the result as hours, so interval 0 starts at zero.
        /// </summary>
        private TimeSpan IntervalOffset
        {
            get
            {
                return TimeConversion.HoursToTimeSpan(UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, _rateTable.IntervalUnitType, null, _rateTable.IntervalSize * _intervalNumber));
            }
        }
        
        /// <summary>
        /// Day numbering starts at 1, so an offset of 26 hours shows as "Day 2, 02:00:00".
        /// </summary>
        private string FormatTime(TimeSpan t)
        {
            return string.Format("Day {0}, {1:00}:{2:00}:{3:00}", t.Days + 1, t.Hours, t.Minutes, t.Seconds);
        }

        [DisplayName("Starting Offset")]
        [Description("The starting time for the period.")]
        public string StartingOffset { get { return FormatTime(IntervalOffset); } }

        [DisplayName("Ending Offset")]
        [Description("The ending time for the period.")]
        public string EndingOffset { get {
                // End is the start plus one interval length converted the same way, so a start of
                // 26 hours with a 2-hour interval shows as "Day 2, 04:00:00".
                var e = UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, _rateTable.IntervalUnitType, null, _rateTable.IntervalSize);
                return FormatTime(IntervalOffset + TimeConversion.HoursToTimeSpan(e)); } }

        [DefaultValue(0.0)]
        [DisplayName("Rate (events per hour)")]
        [Description("The rate for the specified time period.")]
        public double Rate
        {
            get { return _rate; }
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set { _rate = value; notifyWeChanged("Rate"); }
        }

        void notifyWeChanged(string name)
        {
            if (null != _propertyChanged)
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Handlers are kept in one combined delegate, and notifyWeChanged does nothing when no
        /// handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
            }
            remove
            {
                _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
            }
        }
    }
}
