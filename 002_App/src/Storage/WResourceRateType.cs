/*
 * Models a numeric state whose value moves along a straight line in time. RateObject is the
 * definition: it stores one configured rate as its parameter 0, shows it in the property grid and
 * writes it as the InitialRate XML attribute. RampValueOperations.GetInitialValue builds a
 * RampValue from that rate, the evaluated initial value and the current model hours. After that,
 * expression reads and writes go through ToExpressionResult and FromExpressionResult, where entry
 * type -1 addresses the value and 0 addresses the rate. RampValue keeps only the current segment
 * and recomputes the value for any requested time instead of storing it per step.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dorvetec.DorvetecEnums;
using Bindings;
using Descriptors;
using Expressions2;
using Localization;
using Properties;
using Properties2;
using PropertyGrid;
using Xml;

namespace Storage
{
  /// <summary>
  /// Defines a state whose value changes at a constant rate.
  /// </summary>
  internal class RateObject : ModelElements.ParameterizedNumericDefinition
  {
    public RateObject(string definitionId, bool useImplicitBase, bool createEmpty)
      : base(definitionId, useImplicitBase, createEmpty)
    {
      // Registers the rate as parameter 0, which is why RateValue reads and writes initialValues[0] and
      // GetUnitTypeForParameter treats index 0 as the rate.
      AddParameter("Rate", 0.0, ResourceStrings.DescriptionForStateParameterRate);
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public double RateValue
    {
      get { return initialValues[0]; }
      // Writes straight into the parameter slot, so the grid, the XML writer and GetInitialValue
      // all see the new rate.
      set { initialValues[0] = value; RaisePropertyChanged("RateValue"); }
    }

    public override StateVariable2 CreateInstance(StateTableList context) { return new StateRunSpaceFactory(this, context); }

    public override string GetGridObjectClassName() { return ResourceStrings.FirstOrderStateClassName(); }
    public override string GetGridObjectDescription() { return ResourceStrings.FirstOrderStateClassDescription(); }

    protected override int LastPropertyNumber { get { return base.LastPropertyNumber - 1; } }

    /// <summary>
    /// Override this method to participate in a smart property grid.
    /// </summary>
    /// <param name="fromBase">This item list will be populated with inherited property grid items first.</param>
    /// <returns>The final item list with Grid styling.</returns>
    public override TreeItemList GetGridPropertyItemList(TreeItemList fromBase, Bindings.ObjectDefinition context)
    {
      base.GetGridPropertyItemList(fromBase, context);

      TreeItem grpElementData = fromBase.FindOrAdd(ResourceStrings.CategoryName_Value);

      // The grid item reads and writes through GetRateValue and SetRateValue, so grid edits pass
      // through RateValue and raise its change notice; it sits under the Value category found or
      // added above.
      fromBase.Add(new TreeItem(ResourceStrings.FirstOrderStatePropertyNameInitialRateValue(), grpElementData, RateValue, 0.0, Dorvetec.PropertyGridFeel.edit, ResourceStrings.FirstOrderStatePropertyDescriptionInitialRateValue(),
        new DelegatedProperty<double>(this.GetRateValue, this.SetRateValue)));

      SortGridItems(fromBase, context);
      return fromBase;
    }

    public override int IconIndex { get { return 1; } }

    /// <summary>
    /// Specifies the dimension types for smart properties.
    /// </summary>
    /// <param name="propertyIndex">index giving the property to dimension</param>
    public override UnitType GetUnitTypeForParameter(int propertyIndex)
    {
      //RateValue is a rate...
      if (propertyIndex == 0)
      {
        // The rate's unit comes from the state's effective unit type through MapUnitType;
        // RampValueOperations.FormattedValue applies the same mapping to the rate, so the grid and
        // the runtime display agree.
        return UnitTypeHelper.MapUnitType(GetEffectiveUnitType());
      }
      return base.GetUnitTypeForParameter(propertyIndex);
    }

    protected override void WriteXmlAttributes(XmlWriter writer, ItemsDocumentWriter c)
    {
      base.WriteXmlAttributes(writer, c);
      // The attribute name InitialRate must match the one read in ReadXmlAttributes.
      XmlFormatter.WriteDoubleAttribute(writer, "InitialRate", RateValue, 0.0);
    }

    protected override void ReadXmlAttributes(XmlReader reader, XmlReadContext c)
    {
      base.ReadXmlAttributes(reader, c);

      XmlFormatter.ReadBoolAttribute(reader, "InitialRate", new Action<double>(this.setRate));
    }

    private double GetRateValue()
    {
      return RateValue;
    }

    private void SetRateValue(double value)
    {
      RateValue = value;
    }

    private void setRate(double value) { RateValue = value; }

  }
}

namespace App.Collections
{
  /// <summary>
  /// A value that changes linearly with time from a start time.
  /// </summary>
  internal struct RampValue : IEquatable<RampValue>
  {
    /// <summary>
    /// Current segment: the value is baseValue at time threshold and changes by slope per time
    /// unit. currentValue records the value reached when the last segment began, and initialValue
    /// holds the previous slope as set by ShiftSegment and SetState.
    /// </summary>
    private double baseValue;
    private double slope;
    private double threshold;
    private double currentValue;
    private double initialValue;

    [System.Runtime.CompilerServices.SpecialName]
    public double GetBaseValue() { return baseValue; }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetSlope() { return slope; }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetThreshold() { return threshold; }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetCurrentValue() { return currentValue; }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetInitialValue() { return initialValue; }

    public RampValue(double currentValue, double rate, double StartTime, double initialDelay, double initialRate)
    {
      baseValue = currentValue;
      slope = rate;
      threshold = StartTime;
      this.currentValue = initialDelay;
      initialValue = initialRate;
    }

    /// <summary>
    /// At or before the segment start (elapsed &lt;= 0) the value is held at baseValue; after it,
    /// the value grows by slope per time unit. Example: base 10, slope 2, threshold 5 gives
    /// ValueAt(8) = 10 + 2 × 3 = 16 and ValueAt(4) = 10.
    /// </summary>
    public double ValueAt(double time)
    {
      double elapsed = time - GetThreshold();
      if (elapsed <= 0) return GetBaseValue(); else return GetBaseValue() + GetSlope() * elapsed;
    }

    /// <summary>
    /// Starts a new segment at time with newValue as its base and the same slope, keeping the value
    /// reached just before in currentValue. Example: on the segment above, Advance(20, 8) leaves
    /// currentValue 16, baseValue 20 and threshold 8.
    /// </summary>
    public void Advance(double newValue, double time)
    {
      double value = this.ValueAt(time);
      currentValue = value;
      baseValue = newValue;
      threshold = time;
    }

    /// <summary>
    /// Changes the rate without a jump: the new segment starts at the value reached at time, and
    /// the old slope moves to initialValue. Example: ShiftSegment(-1, 8) on base 10, slope 2,
    /// threshold 5 gives base 16 and slope -1, so ValueAt(10) = 14.
    /// </summary>
    public void ShiftSegment(double newRate, double time)
    {
      double value = this.ValueAt(time);
      double oldRate = slope;
      currentValue = value;
      initialValue = oldRate;
      baseValue = value;
      slope = newRate;
      threshold = time;
    }

    public void SetState(double newValue, double newRate, double time)
    {
      double value = this.ValueAt(time);
      double oldRate = slope;
      currentValue = value;
      initialValue = oldRate;
      baseValue = newValue;
      slope = newRate;
      threshold = time;
    }

    /// <summary>
    /// Only the recorded currentValue is clamped; baseValue and slope are untouched, so ValueAt can
    /// still return negatives.
    /// </summary>
    public void ClampCurrentValue()
    {
      if (currentValue < 0)
        currentValue = 0.0;
    }

    /// <summary>
    /// After Advance at a time, currentValue holds the value before the jump and baseValue the
    /// value after it, so at exactly that time this returns the jump size. In the Advance example,
    /// AmountAtThreshold(8) = |20 - 16| = 4. Any other time, compared by exact double equality,
    /// gives 0.
    /// </summary>
    public double AmountAtThreshold(double time)
    {
      if (threshold == time)
        return Math.Abs(baseValue - currentValue);
      else
        return 0;
    }

    public double TimeToCross(double value, CrossDirection y, double time) { return ComputeTimeToCross(value, y, this.ValueAt(time), this.GetSlope()); }

    /// <summary>
    /// Returns a time span counted from the point where the value equals from, not an absolute
    /// time. It returns -1 when value is NaN, the rate is zero or the rate's sign does not match
    /// the direction. Example: value 20, from 16, rate 2, IncreasingThorough gives 2;
    /// DecreasingThorough gives -1; value 10, from 16, rate -3 gives 2.
    /// </summary>
    public static double ComputeTimeToCross(double value, CrossDirection y, double from, double rate)
    {
      if (double.IsNaN(value) || rate == 0) return -1;

      double c = value - from;

      if (y == CrossDirection.IncreasingThorough)
      {
        if (rate > 0) return c / rate;
        else return -1;
      }
      else // DecreasingThorough
      {
        if (rate < 0) return c / rate;
        else return -1;
      }
    }

    /// <summary>
    /// Compares all five fields exactly; GetHashCode XORs the same five fields, so equal values
    /// hash equally.
    /// </summary>
    public bool Equals(RampValue other) { return GetBaseValue() == other.GetBaseValue() && GetSlope() == other.GetSlope() && GetThreshold() == other.GetThreshold() && GetCurrentValue() == other.GetCurrentValue() && GetInitialValue() == other.GetInitialValue(); }
    public override int GetHashCode() { return GetBaseValue().GetHashCode() ^ GetSlope().GetHashCode() ^ GetThreshold().GetHashCode() ^ GetCurrentValue().GetHashCode() ^ GetInitialValue().GetHashCode(); }
  }

  internal class RampValueOperations : IExpressionValueConverter<RampValue>, IEqualityComparer<RampValue>
  {
    public RampValue FromExpressionResult(RampValue value, ExpressionValue er, int entryType, StateInstance state)
    {
      // RampValue is a struct, so value is a copy here and the update is seen only through the
      // return value. Entry type -1 writes the value through Advance and 0 writes the rate through
      // ShiftSegment, both at the current model hours; any other type returns the input unchanged.
      if (entryType == -1) value.Advance(er.GetNumber(), state.GetRunSpace().GetModelContext().CurrentHours());
      else if (entryType == 0) value.ShiftSegment(er.GetNumber(), state.GetRunSpace().GetModelContext().CurrentHours());
      return value;
    }

    public ExpressionValue ToExpressionResult(RampValue value, int entryType, StateInstance state)
    {
      // Mirrors FromExpressionResult: -1 reads the value at the current model hours, 0 reads the
      // slope, and any other entry type gives ExpressionValue.Any.
      if (entryType == -1) return value.ValueAt(state.GetRunSpace().GetModelContext().CurrentHours());
      else if (entryType == 0) return value.GetSlope();
      return ExpressionValue.Any;
    }

    // This method is used to bind a suitable formatter to values edited in the property grid.
    // It doesn't need to handle all numeric entry types.
    public string FormattedValue(IStatisticsSettings settings, RampValue value, int entryType, StateInstance state)
    {
      // The value uses the state's unit type as it is, while the rate uses the mapped unit type,
      // matching RateObject.GetUnitTypeForParameter for parameter 0; other entry types give null.
      if (entryType == -1) return
        UnitTypeHelper.FormatValue(value.ValueAt(state.GetRunSpace().GetModelContext().CurrentHours()), settings, state.GetStateVariable().GetUnitType());
      else if (entryType == 0) return
        UnitTypeHelper.FormatValue(value.GetSlope(), settings, UnitTypeHelper.MapUnitType(state.GetStateVariable().GetUnitType()));
      return null;
    }

    public RampValue GetInitialValue(StateInstance context, Storage.ObjectRunSpace expressionContext)
    {
      // The cast throws if the state's definition is not a RateObject.
      var obj = (Storage.RateObject)context.GetStateVariable().Definition;
      var StartTime = expressionContext != null ? expressionContext.GetModelContext().CurrentHours() : 0.0;
      // The first segment starts at the evaluated initial value with the configured rate, or at
      // time 0 when there is no expression context; RateValue is also passed as initialRate, so
      // the previous-rate field starts out equal to the rate.
      return new RampValue(context.GetStateVariable().EvaluateValue(expressionContext), obj.RateValue, StartTime, 0, obj.RateValue);
    }

    public bool Equals(RampValue x, RampValue y) { return x.Equals(y); }
    public int GetHashCode(RampValue x) { return x.GetHashCode(); }
  }
}
