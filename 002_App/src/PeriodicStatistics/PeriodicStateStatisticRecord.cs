/*
 * A single periodic state statistic row holds a time period, start and end times, object and data
 * descriptions, five statistic values with their unit type, and results for each log expression.
 * Strings are passed through ApplyTransform with a ConversionContext when the row is built. The
 * internal constructor also evaluates every log expression once, so export values exist from the
 * start. The owning log sets itself through SetLog on insertion, and offsets and expression
 * lookups depend on that link. Rows can write themselves in a binary format that follows their
 * field order.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using Dorvetec.Utils;

using GalteZa;
using GalteZa.Extensions;

using PropertyGrid;
using Allocation;
using Descriptors;
using ComponentExtensions;
using LogExpressions;
using Storage;

namespace PeriodicStatistics
{
    class PeriodicStateStatisticRecord : IPeriodicStateStatisticRecord, IRuntimeLogRecord, IExpressionEvaluator<PeriodicStateStatisticLogExpression>, ITimeSpan<PeriodicStateStatisticRecord>
    {
        readonly string timePeriod;
        DateTime startTime, endTime;
        readonly string objectType;
        readonly string objectName;
        readonly string dataSource;
        readonly string category;
        readonly string dataItem;
        readonly double startValue, endValue, averageValue, minimumValue, maximumValue;
        readonly Dorvetec.DorvetecEnums.UnitType units;

        /// <summary>
        /// Null until the row is inserted into a log. StartTimeOffset, EndTimeOffset and
        /// GetLogExpressionValue all read through it.
        /// </summary>
        PeriodicStateStatisticLog log;
        readonly LogExpressionResultStore<PeriodicStateStatisticLogExpression, PeriodicStateStatisticLogExpressions> expressionValues = new LogExpressionResultStore<PeriodicStateStatisticLogExpression, PeriodicStateStatisticLogExpressions>();

        //the main constructor that should be used
        public PeriodicStateStatisticRecord(string n, DateTime st, DateTime et, string ot, string o, string e, string category, string di, double s, double en, double av, double minv, double maxv, Dorvetec.DorvetecEnums.UnitType units, ConversionContext context)
        {
            // Every string field goes through the same ApplyTransform with the shared context.
            // Numeric values and times are stored unchanged.
            timePeriod = Support.StringExtensions.ApplyTransform(n, context);
            startTime = st;
            endTime = et;
            objectType = Support.StringExtensions.ApplyTransform(ot, context);
            objectName = Support.StringExtensions.ApplyTransform(o, context);
            dataSource = Support.StringExtensions.ApplyTransform(e, context);
            this.category = Support.StringExtensions.ApplyTransform(category, context);
            dataItem = Support.StringExtensions.ApplyTransform(di, context);
            startValue = s;
            endValue = en;
            averageValue = av;
            minimumValue = minv;
            maximumValue = maxv;
            this.units = units;
        }

        internal PeriodicStateStatisticRecord(string n, DateTime st, DateTime et, string ot, string o, string e,
            string category, string di, double s, double en, double av, double minv, double maxv, Dorvetec.DorvetecEnums.UnitType units, PeriodicStateStatisticLogExpressions logExpressions, ObjectRunSpace si, ConversionContext context)
            : this(n, st, et, ot, o, e, category, di, s, en, av, minv, maxv, units, context)
        {
            // Results are evaluated once, here, in DataExportOnly mode against the given run
            // space. They do not update as the run goes on.
            expressionValues.EvaluateAll(GalteZa.LogExpressionEvaluationType.DataExportOnly, logExpressions, si, null, null, null, null);
        }

        //called by our log class when we're added to simulation log
        internal void SetLog(PeriodicStateStatisticLog set) { log = set; }

        [DisplayName("Time Period")]
        [Obfuscation(Exclude = true)]
        public string TimePeriod { get { return timePeriod; } }
        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime { get { return startTime; } }
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime { get { return endTime; } }
        [DisplayName("End Time")]
        [Dorvetec.Containers.Comparer(typeof(EndTimeComparer), null)]
        [Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime { get { return endTime == DateTime.MaxValue ? (DateTime?)null : endTime; } }
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset
        {
            get 
            {
                // Returns 0 when the row has no log or the log's start is still unset. Example: a
                // start at 08:00 with the log starting at 06:00 gives 2.0 hours.
                if (log == null || log.GetStartTime() == DateTime.MinValue)
                    return 0;

                return (startTime - log.GetStartTime()).TotalHours;
            }
        }
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset
        {
            get 
            {
                if (log == null || log.GetStartTime() == DateTime.MinValue)
                    return 0;

                return (endTime - log.GetStartTime()).TotalHours;
            }
        }
        [Browsable(false)]
        public bool IsOpen { get { return endTime != DateTime.MaxValue; } }
        public double GetDurationInUnits(IStatisticsSettings group)
        {
            // The duration is in hours before any conversion. Example: 08:00 to 09:30 gives 1.5,
            // and with settings it is then converted from the Time base unit. With no settings,
            // hours are returned.
            var duration = (endTime - startTime).TotalHours;

            var texUnits = Dorvetec.DorvetecEnums.UnitType.Time;

            //when settings are given, convert the duration from the base time units into the units those settings use
            if (group != null)
            {
                var convert_from_units = group.GetUnitsFor(texUnits);
                duration = UnitConversions.FromBaseUnits(texUnits, convert_from_units, group.UnitConversions, duration);
            }

            return duration;
        }

        [DisplayName("Object Type")]
        [Obfuscation(Exclude = true)]
        public string ObjectType { get { return objectType; } }
        [DisplayName("Object Name")]
        [Obfuscation(Exclude = true)]
        public string ObjectName { get { return objectName; } }
        [DisplayName("Data Source")]
        [Obfuscation(Exclude = true)]
        public string DataSource { get { return dataSource; } }
        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category { get { return category; } }
        [DisplayName("Data Item")]
        [Obfuscation(Exclude = true)]
        public string DataItem { get { return dataItem; } }

        [Browsable(false)]
        public double InitialValue { get { return startValue; } }
        double IPeriodicStateStatisticRecord.StartValue { get { return InitialValue; } }
        [Browsable(false)]
        public double FinalValue { get { return endValue; } }
        double IPeriodicStateStatisticRecord.EndValue { get { return FinalValue; } }
        [Browsable(false)]
        public double ValueChange { get { return endValue - startValue; } }
        [Browsable(false)]
        public double AverageValue { get { return averageValue; } }
        double IPeriodicStateStatisticRecord.Average { get { return AverageValue; } }
        [Browsable(false)]
        public double MinimumValue { get { return minimumValue; } }
        double IPeriodicStateStatisticRecord.Minimum { get { return MinimumValue; } }
        [Browsable(false)]
        public double MaximumValue { get { return maximumValue; } }
        double IPeriodicStateStatisticRecord.Maximum { get { return MaximumValue; } }

        [Browsable(false)]
        public Dorvetec.DorvetecEnums.UnitType Units { get { return units; } }

        public object GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            // The column name is matched case-insensitively through string.Compare with ignoreCase
            // set to true. Unknown names give null, and a null name throws. The row must already
            // belong to a log with a session, because the lookup starts from log.GetSource().
            var expression = log.GetSource().GetObjectDefinition().GetRouteCollection().Find(x => string.Compare(x.GetExpressionName(), columnName, true) == 0);
            if (expression == null)
                return null;

            return expressionValues.GetResultValue(expression, null, IsOpen);
        }

        [Browsable(false)]
        public LogExpressionResultStore<PeriodicStateStatisticLogExpression, PeriodicStateStatisticLogExpressions> Expressions { get { return expressionValues; } }
        /// <summary>
        /// IsOpen is passed along so the result store can take account of whether the row has an
        /// end time.
        /// </summary>
        public object GetExpressionValue(PeriodicStateStatisticLogExpression e, IStatisticsSettings group) { return expressionValues.GetResultValue(e, group, IsOpen); }

        internal void WriteRecordBinary(System.IO.BinaryWriter writer, PeriodicStateStatisticLogExpressions logExpressions)
        {
            // The field order here is the binary record layout. Changing it, or the int marker
            // first, changes what readers of this format find.
            writer.Write(257);
            writer.Write(timePeriod);
            writer.Write(startTime.ToBinary());
            writer.Write(endTime.ToBinary());
            writer.Write(objectType);
            writer.Write(objectName);
            writer.Write(dataSource);
            writer.Write(category);
            writer.Write(dataItem);
            writer.Write(startValue);
            writer.Write(endValue);
            writer.Write(averageValue);
            writer.Write(minimumValue);
            writer.Write(maximumValue);
            writer.Write((Int32)units);
            // Expression results are written in the order of the given collection, matching the
            // names the log wrote in its header.
            expressionValues.WriteResults(writer, logExpressions);
        }


        public PeriodicStateStatisticRecord WithStartEndTime(DateTime new_start, DateTime new_end)
        {
            // MemberwiseClone copies references, so the copy shares this row's expression result
            // store and log. Only the two times differ.
            PeriodicStateStatisticRecord result = (PeriodicStateStatisticRecord)this.MemberwiseClone();
            result.startTime = new_start;
            result.endTime = new_end;
            return result;
        }

        public class EndTimeComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                var x_row = x as PeriodicStateStatisticRecord;
                var y_row = y as PeriodicStateStatisticRecord;

                // Sorts by the raw EndTime, so rows with DateTime.MaxValue sort last.
                return x_row.EndTime.CompareTo(y_row.EndTime);
            }
        }
    }
}
