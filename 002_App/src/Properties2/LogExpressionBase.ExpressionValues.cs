using System;
using System.IO;
using ComponentExtensions;
using Descriptors;
using Dorvetec.DorvetecEnums;

namespace Properties2;

/// <summary>
/// The base class for log expressions which hold statistics.
/// </summary>
internal abstract partial class LogExpressionBase
{
    #region Expression result classes

    /// <summary>
    /// Interface defining a strongly-typed expression result value
    /// </summary>
    public interface IExpressionValue
    {
        /// <summary>
        /// Gets the expression value as a unit-corrected object
        /// </summary>
        /// <param name="globalUnitOptions">Unit options for this model</param>
        /// <param name="unitType">The unit type for this expression</param>
        /// <returns>Unit-corrected expression value</returns>
        object GetValue(IStatisticsSettings globalUnitOptions, UnitType unitType);

        /// <summary>
        /// Gets the difference between two variables
        /// </summary>
        /// <param name="statsVal">Object to subtract from this instance</param>
        /// <returns>The new statistics instance containing the difference</returns>
        IExpressionValue DifferenceFrom(IExpressionValue statsVal);

        /// <summary>
        /// Writes a value to a binary writer at a specific position
        /// </summary>
        /// <param name="wrt">Writer to write to</param>
        void WriteToBinary(BinaryWriter wrt);
    }

    /// <summary>Expression general-value class</summary>
    private class DoubleValue : IExpressionValue // Double
    {
        /// <summary>Value stored in expression result</summary>
        private readonly double _value;

        /// <summary>Constructor for double evaluation of an expression</summary>
        /// <param name="dblVal">Double value</param>
        public DoubleValue(double dblVal) => _value = dblVal;
        /// <summary>
        /// Values are held in base units and converted to the user's chosen unit only when read.
        /// With no settings, unit index 0 is used.
        /// </summary>
        public object GetValue(IStatisticsSettings globalUnitOptions, UnitType unitType) => UnitConversions.FromBaseUnits(unitType, globalUnitOptions?.GetUnitsFor(unitType) ?? 0, (ICurrencyAware)globalUnitOptions?.UnitConversions, _value);
        /// <summary>
        /// Both operands must be DoubleValue; any other type throws InvalidCastException.
        /// </summary>
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new DoubleValue(_value - ((DoubleValue)statsVal)._value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value);
    }

    /// <summary>Expression integer class</summary>
    private class IntegerValue : IExpressionValue // Integer
    {
        /// <summary>Value stored in expression result</summary>
        private readonly int _value;

        /// <summary>Constructor for integer evaluation of an expression</summary>
        /// <param name="intVal">Integer value</param>
        public IntegerValue(int intVal) => _value = intVal;
        /// <summary>
        /// The converted result is truncated back to an int, so non-integer conversion factors lose
        /// the fraction.
        /// </summary>
        public object GetValue(IStatisticsSettings globalUnitOptions, UnitType unitType) => (int)UnitConversions.FromBaseUnits(unitType, globalUnitOptions?.GetUnitsFor(unitType) ?? 0, (ICurrencyAware)globalUnitOptions?.UnitConversions, _value);
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new IntegerValue(_value - ((IntegerValue)statsVal)._value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value);
    }

    /// <summary>Expression boolean class</summary>
    private class BooleanValue : IExpressionValue // Boolean
    {
        /// <summary>Value stored in expression result</summary>
        private readonly bool _value;

        /// <summary>Constructor for boolean evaluation of an expression</summary>
        /// <param name="boolVal">Boolean value</param>
        public BooleanValue(bool boolVal) => _value = boolVal;
        public object GetValue(IStatisticsSettings globalOptions, UnitType unitType) => _value;
        /// <summary>
        /// The difference of two booleans is true when they differ, as with XOR.
        /// </summary>
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new BooleanValue(_value != ((BooleanValue)statsVal)._value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value);
    }

    /// <summary>Expression color class</summary>
    private class ColorValue : IExpressionValue // Color
    {
        /// <summary>Value stored in expression result</summary>
        private readonly System.Drawing.Color _value;

        /// <summary>Constructor for color evaluation of an expression</summary>
        /// <param name="clrVal">Colored value</param>
        public ColorValue(System.Drawing.Color clrVal) => _value = clrVal;
        public object GetValue(IStatisticsSettings globalOptions, UnitType unitType) => _value;
        /// <summary>
        /// Colors have no difference, so the current color is returned unchanged.
        /// </summary>
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new ColorValue(_value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value.ToArgb());
    }

    /// <summary>Expression time class</summary>
    private class DateTimeValue : IExpressionValue // Time
    {
        /// <summary>Value stored in expression result</summary>
        private readonly DateTime _value;

        /// <summary>Constructor for time evaluation of an expression</summary>
        /// <param name="dtVal">Time value</param>
        public DateTimeValue(DateTime dtVal) => _value = dtVal;
        public object GetValue(IStatisticsSettings globalOptions, UnitType unitType) => _value;
        /// <summary>
        /// Subtracting two times gives an elapsed time, so the result is a TimeSpanValue and not a
        /// DateTimeValue.
        /// </summary>
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new TimeSpanValue(_value - ((DateTimeValue)statsVal)._value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value.ToBinary());
    }

    /// <summary>Expression time span class</summary>
    private class TimeSpanValue : IExpressionValue // TimeSpan
    {
        /// <summary>Value stored in expression result</summary>
        private readonly TimeSpan _value;

        /// <summary>Constructor for time span evaluation of an expression</summary>
        /// <param name="timeSpanVal">Time span value</param>
        public TimeSpanValue(TimeSpan timeSpanVal) => _value = timeSpanVal;
        public object GetValue(IStatisticsSettings globalOptions, UnitType unitType) => _value;
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new TimeSpanValue(_value - ((TimeSpanValue)statsVal)._value);
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value.Ticks);
    }

    /// <summary>Expression string class</summary>
    private class StringValue : IExpressionValue // string
    {
        /// <summary>Value stored in expression result</summary>
        private readonly string _value;

        /// <summary>Constructor for string evaluation of an expression</summary>
        /// <param name="strVal">String value</param>
        public StringValue(string strVal) => _value = strVal;
        public object GetValue(IStatisticsSettings globalOptions, UnitType unitType) => _value;
        /// <summary>
        /// Strings cannot be subtracted, so the result shows the earlier and later values side by
        /// side: "old / new".
        /// </summary>
        public IExpressionValue DifferenceFrom(IExpressionValue statsVal) => new StringValue($"{((StringValue)statsVal)._value} / {_value}");
        /// <summary>
        /// A null string is written as empty, so it reads back as "" and not null.
        /// </summary>
        public void WriteToBinary(BinaryWriter wrt) => wrt.Write(_value ?? string.Empty);
    }

    #endregion Expression result classes
}
