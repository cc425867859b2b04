using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using GalteZa;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;

namespace PeriodicStatistics
{
    // In order for a log row to be picked up by the engine and converted into a row of data, the log
    // row class must implement the IRuntimeLogRecord interface
    internal class TallyObservationRecord : ITallyObservationRecord, IRuntimeLogRecord, PropertyGrid.IExpressionEvaluator<LogExpressions.TallyLogExpression>
    {
        // Clock time of the log entry
        private readonly DateTime time;
        // Object Type of the object that sent the log data to the log
        private readonly string objectType;
        // Name of the object that sent the log data to the log
        private readonly string objectName;
        // The DataSource Name - as entered in the Experiment Advanced Options
        private readonly string dataSource;
        // Category that was provided when the code called LogObservation()
        private readonly string category;
        // DataItem that was provided when the code called LogObservation()
        private readonly string dataItem;
        // Value that was provided when the code called LogObservation()
        private readonly double recordedValue;
        // UnitType that was provided when the code called LogObservation()
        private readonly UnitType unitType;
        private TallyObservationLog log;

        // Create a collection to hold the row values for the log expressions
        private readonly PropertyGrid.LogExpressionResultStore<LogExpressions.TallyLogExpression, TallyLogExpressionCollection> expressionValues = new PropertyGrid.LogExpressionResultStore<LogExpressions.TallyLogExpression, TallyLogExpressionCollection>();

        // Constructor called when using the API's LogObservation()
        public TallyObservationRecord(DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem, double recordedValue, UnitType unitType, ComponentExtensions.ConversionContext context)
        {
            // The time is stored unchanged. The text columns go through the conversion context, so
            // rows made here and rows loaded from disk hold their strings in the same form.
            this.time = time;
            this.objectType = Support.StringExtensions.ApplyTransform(objectType, context);
            this.objectName = Support.StringExtensions.ApplyTransform(objectName, context);
            this.dataSource = Support.StringExtensions.ApplyTransform(dataSource, context);
            this.category = Support.StringExtensions.ApplyTransform(category, context);
            this.dataItem = Support.StringExtensions.ApplyTransform(dataItem, context);
            // The value stays in the base units of unitType. The Value column converts it to the
            // display unit only when the row is shown.
            this.recordedValue = recordedValue; //Implied unit type
            this.unitType = unitType; //Use this to specify units
        }

        // Constructor called when using the log object
        internal TallyObservationRecord(Definitions.TokenRunSpace2 token, Storage.StatisticRunSpace statistic, DateTime time, string objectType, string objectName,
                                       string dataSource, string category, string dataItem, double recordedValue,
                                       UnitType unitType, TallyLogExpressionCollection expressions, Storage.ObjectRunSpace owner, ComponentExtensions.ConversionContext context)
            : this(time, objectType, objectName, dataSource, category, dataItem, recordedValue, unitType, context)
        {
            // Potentially swap in the correct containing object
            if (((LogExpressions.ElementRunSpace)owner)?.GetRunContext().IncludeTokenInTallyObservationLogExpressionEvaluations() == false)
            {
                // If the owner's run context has no token context, the token is dropped so
                // expressions are not evaluated against it. A null owner makes the ?. chain null
                // rather than false, so both token and statistic are kept.
                token = null;
            }
            if (((LogExpressions.ElementRunSpace)owner)?.GetRunContext().IncludeTallyStatisticInTallyObservationLogExpressionEvaluations() == false)
            {
                // This follows the same rule as the token: the statistic is passed on only when
                // the owner's run context includes a statistic context.
                statistic = null;
            }
            //Report log expressions
            expressionValues.EvaluateAll(LogExpressionEvaluationType.DuringLogging, expressions, owner, null, null, token, statistic);
        }

        // Store the log object reference for runtime use: Occurs when constructing a LogRow directly
        internal void SetLog(TallyObservationLog log)
        {
            // InsertItem in the log sets this. Until the row has been added, TimeOffset returns 0
            // and the expression lookup through the log has nothing to use.
            this.log = log;
        }

        #region Columns

        [DisplayName("Time")]
        [Obfuscation(Exclude = true)]
        public DateTime Time
        {
            get { return time; }
        }

        [DisplayName("ObjectType")]
        [Obfuscation(Exclude = true)]
        public string ObjectType
        {
            get { return objectType; }
        }

        [DisplayName("ObjectName")]
        [Obfuscation(Exclude = true)]
        public string ObjectName
        {
            get { return objectName; }
        }

        [DisplayName("DataSource")]
        [Obfuscation(Exclude = true)]
        public string DataSource
        {
            get { return dataSource; }
        }

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category
        {
            get { return category; }
        }

        [DisplayName("DataItem")]
        [Obfuscation(Exclude = true)]
        public string DataItem
        {
            get { return dataItem; }
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double TimeOffset
        {
            get
            {
                // With no log or no start time yet, the offset is 0.
                if (this.log == null || this.log.GetStartTime() == DateTime.MinValue)
                    return 0;

                // The offset is in hours. For example, a start of 08:00 and a row at 09:30 give
                // 1.5.
                return (this.time - this.log.GetStartTime()).TotalHours;
            }
        }

        [Browsable(false)]
        public double RecordedValue
        {
            get { return recordedValue; }
        }

        [Browsable(false)]
        public UnitType UnitType
        {
            get { return unitType; }
        }

        // This collection stores the Log Expression values
        [Browsable(false)]
        public PropertyGrid.LogExpressionResultStore<LogExpressions.TallyLogExpression, TallyLogExpressionCollection> ExpressionValues
        {
            get { return expressionValues; }
        }

        #endregion Columns

        // If this LogRow object was constructed manually by code (at runtime) then we can use this method 
        // To evaluate values for Log Expressions
        public object GetExpressionValue(LogExpressions.TallyLogExpression expression, Descriptors.IStatisticsSettings settings) => expressionValues.GetResultValue(expression, settings, true);

        // This method is the only interface required to be implemented for the IRuntimeLogRecord interface
        // The platform will access values in this instance by accessing the column names as the key in a 
        // case insensitive manner. 
        // By default, we can always provide a value for the StandardColumnNames (Time, ObjectType, ObjectName, 
        // DataSource, DataItem, and Category) but the advantage of providing a value for a log expression is that 
        // the formula can be evaluated in the context of the object that is logging
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            // Attempt to lookup the Log Expression by name
            LogExpressions.TallyLogExpression expression = log.GetSource().GetObjectDefinition().GetNodeCollection().Find(z => String.Compare(z.GetExpressionName(), columnName, true) == 0);
            // The name match is case-insensitive. A null return lets the platform fall back to the
            // standard columns.
            if (expression == null)
                // Could not find this Log Expression, the platform will check standard columns.
                return null;

            // Return the evaluated log expression by accessing the Log Expressions values collection
            return expressionValues.GetResultValue(expression, null, true);
        }

        internal void WriteTo(BinaryWriter writer, TallyLogExpressionCollection expressions)
        {
            // The fields are written in a fixed order, and the reader must read them back in
            // exactly this order. The same leading value also starts the log header.
            writer.Write(0x101);
            // ToBinary keeps the DateTimeKind along with the ticks.
            writer.Write(this.time.ToBinary());
            writer.Write(objectType);
            writer.Write(objectName);
            writer.Write(dataSource);
            writer.Write(category);
            writer.Write(dataItem);
            writer.Write(recordedValue);
            // The unit type is saved as its integer value, so renumbering UnitType would change
            // what saved files mean.
            writer.Write((int)unitType);
            // Expression results come last and are written relative to the expressions collection
            // passed in. That collection must match the names in the log header.
            expressionValues.WriteResults(writer, expressions);
        }

        /// <summary>
        /// The public Value reports the recorded value in base units, with no unit conversion.
        /// </summary>
        double ITallyObservationRecord.Value
        {
            get { return RecordedValue; }
        }
    }
}
