/*
 * Computes sequence-dependent changeover times for one owner. Each call resolves an operation
 * attribute for a target and compares it with the last traced value. In matrix mode, the two
 * values index a changeover matrix. Otherwise, from/to value types and ranges decide whether the
 * transition qualifies, and a (from, to) key selects rules added through AddRule. Every selected
 * rule appends one duration to the caller's list. Only TraceChangeover advances the remembered
 * previous value; CollectChangeover evaluates against it without moving it on.
 */
using System;
using System.Collections.Generic;
using AllocationModel;
using App.Inventory;
using Calendars;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using Recording;
using Storage;
using Tables;
using DataTable2;
using ChangeoverFromValueType = Dorvetec.DorvetecEnums.ChangeoverFromValueType;
using ChangeoverToValueType = Dorvetec.DorvetecEnums.ChangeoverToValueType;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Constraints;

internal class ChangeoverTable
{
    /// <summary>
    /// Dictionary key pairing a from value and a to value; both parts must be equal for two keys to
    /// match.
    /// </summary>
    private struct ChangeoverKey : IEquatable<ChangeoverKey>
    {
        private readonly ExpressionValue fromValue;

        private readonly ExpressionValue toValue;

        public ChangeoverKey(ExpressionValue fromValue, ExpressionValue toValue)
        {
            this.fromValue = fromValue;
            this.toValue = toValue;
        }

        public readonly ExpressionValue FromValue()
        {
            return fromValue;
        }

        public readonly ExpressionValue ToValue()
        {
            return toValue;
        }

        public override bool Equals(object o)
        {
            if (!(o is ChangeoverKey))
            {
                return false;
            }

            ChangeoverKey other = (ChangeoverKey)o;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Mixes the two hashes in order, so swapping from and to normally gives a different
            // hash.
            return ((0x11 * 0x17) ^ this.FromValue().GetHashCode()) * 0x17 ^ this.ToValue().GetHashCode();
        }

        public bool Equals(ChangeoverKey other)
        {
            if (this.FromValue().Equals(other.FromValue()))
            {
                return this.ToValue().Equals(other.ToValue());
            }

            return false;
        }
    }

    private readonly ChangeoverRunSpace runSpace;

    private readonly ObjectRunSpace owner;

    /// <summary>
    /// Expression giving the operation attribute whose change between successive targets drives the
    /// changeover.
    /// </summary>
    private readonly ElementHandle<NumericExpression> operationAttributeExpression;

    /// <summary>
    /// Used only in trace messages; a null or empty name is replaced by "&lt;unspecified&gt;" in
    /// both constructors.
    /// </summary>
    private readonly string operationAttributeName;

    private readonly bool usesMatrix;

    private readonly ChangeoverMatrix changeoverMatrix;

    private readonly ChangeoverFromValueType fromValueType;

    private readonly double fromMinValue;

    private readonly double fromMaxValue;

    private readonly ChangeoverToValueType toValueType;

    private readonly double toMinValue;

    private readonly double toMaxValue;

    private readonly int instanceNumber;

    /// <summary>
    /// Value seen on the last traced changeover. It starts as Any, so the first transition never
    /// yields a matrix value and never passes a range or same/different test.
    /// </summary>
    private ExpressionValue previousValue = ExpressionValue.Any;

    /// <summary>
    /// A key can hold several rules; each one contributes its own entry to the values list.
    /// </summary>
    private readonly Dictionary<ChangeoverKey, List<ChangeoverRule>> rules = new Dictionary<ChangeoverKey, List<ChangeoverRule>>();

    public ChangeoverTable(ChangeoverRunSpace evaluator, ObjectRunSpace accessor, ElementHandle<NumericExpression> operationAttributeExpressionPropertyInstance, string operationAttributeName, ChangeoverMatrix changeoverMatrix, int instanceNumber)
    {
        runSpace = evaluator;
        owner = accessor;
        operationAttributeExpression = operationAttributeExpressionPropertyInstance;
        this.operationAttributeName = (string.IsNullOrEmpty(operationAttributeName) ? "<unspecified>" : operationAttributeName);
        // In matrix mode the from/to types and NaN ranges set below are not consulted, because
        // usesMatrix is tested before them.
        usesMatrix = true;
        this.changeoverMatrix = changeoverMatrix;
        fromValueType = ChangeoverFromValueType.SpecificValue;
        fromMinValue = double.NaN;
        fromMaxValue = double.NaN;
        toValueType = ChangeoverToValueType.SpecificValue;
        toMinValue = double.NaN;
        toMaxValue = double.NaN;
        this.instanceNumber = instanceNumber;
    }

    public ChangeoverTable(ChangeoverRunSpace evaluator, ObjectRunSpace accessor, ElementHandle<NumericExpression> operationAttributeExpressionPropertyInstance, string operationAttributeName, ChangeoverFromValueType fromValueType, double fromMinValue, double fromMaxValue, ChangeoverToValueType toValueType, double toMinValue, double toMaxValue, int instanceNumber)
    {
        runSpace = evaluator;
        owner = accessor;
        operationAttributeExpression = operationAttributeExpressionPropertyInstance;
        this.operationAttributeName = (string.IsNullOrEmpty(operationAttributeName) ? "<unspecified>" : operationAttributeName);
        usesMatrix = false;
        changeoverMatrix = null;
        this.fromValueType = fromValueType;
        this.fromMinValue = fromMinValue;
        this.fromMaxValue = fromMaxValue;
        this.toValueType = toValueType;
        this.toMinValue = toMinValue;
        this.toMaxValue = toMaxValue;
        this.instanceNumber = instanceNumber;
    }

    /// <summary>
    /// Evaluates like CollectChangeover but without values, writes a trace line when tracing is on,
    /// then makes the current attribute value the new previous value. This is the call that
    /// advances the sequence.
    /// </summary>
    public void TraceChangeover(TokenRunSpace2 entity, ObjectRunSpace target, List<double> values)
    {
        ExpressionValue currentValue;
        EvaluateChangeover(entity, target, false, values, out currentValue);
        if (entity.TraceFlag)
        {
            // Walks the whole list, so positive entries the caller added before this call are
            // traced too. Zero and negative entries are skipped.
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] > 0d)
                {
                    string message = string.Format(ResourceStrings.TraceChangeoverLogicSetupTransition(),
                        ((ElementRunSpace)entity).GetRunContext().ScaleToDisplayUnits(values[i], UnitType.Time).ToString(),
                        ((ElementRunSpace)entity).GetRunContext().GetDisplayUnitName(UnitType.Time),
                        owner.HierarchicalName,
                        target.HierarchicalName,
                        operationAttributeName,
                        previousValue.ToString() ?? "<nothing>",
                        currentValue.ToString() ?? "<nothing>");
                    // The message is built before the update below, so it shows the old previous
                    // value next to the new current one.
                    entity.traceMethod(entity, ScopeKind.Scope0, message);
                }
            }
        }

        previousValue = currentValue;
    }

    /// <summary>
    /// Same evaluation with values enabled, but previousValue is left unchanged, so repeated calls
    /// all measure against the last traced value.
    /// </summary>
    public void CollectChangeover(ExecutionContext context, ObjectRunSpace target, List<double> values)
    {
        ExpressionValue currentValue;
        EvaluateChangeover(context, target, true, values, out currentValue);
    }

    private void EvaluateChangeover(ExecutionContext context, ObjectRunSpace target, bool withValues, List<double> values, out ExpressionValue currentValue)
    {
        ExecutionContext evaluationContext;
        // When resource references are not allowed, the target itself is the context. Otherwise a
        // pooled run space is acquired that combines owner, target, parent run space and the
        // caller's table row references.
        if (!runSpace.GetRunContext().AllChangeoverLogicExpressionEvaluationsAllowResourceReferences())
        {
            evaluationContext = target;
        }
        else
        {
            evaluationContext = runSpace.GetRunContext().GetTokenRunSpacePool().Acquire(owner, (ElementRunSpace)target, runSpace.ParentRunSpace, context.GetTableRowReferences());
        }

        // Matrix indexing and range tests need numbers, so the attribute is forced to a number
        // here. Specific-value and same/different comparisons keep the raw value, which may be a
        // string.
        if (usesMatrix || fromValueType == ChangeoverFromValueType.ValueRange || toValueType == ChangeoverToValueType.ValueRange)
        {
            currentValue = new ExpressionValue(operationAttributeExpression.Resolve(evaluationContext, runSpace.ParentRunSpace, null, withValues, instanceNumber).GetNumber());
        }
        else
        {
            currentValue = operationAttributeExpression.Resolve(evaluationContext, runSpace.ParentRunSpace, null, withValues, instanceNumber);
        }

        if (usesMatrix)
        {
            // Both values must be known. The casts truncate, so an attribute of 2.7 becomes index
            // 2; with previous 1 and current 3, the matrix entry (1, 3) is added.
            if (changeoverMatrix != null && !previousValue.Equals(ExpressionValue.Any) && !currentValue.Equals(ExpressionValue.Any))
            {
                int fromIndex = (int)previousValue.GetNumber();
                int toIndex = (int)currentValue.GetNumber();
                values.Add(changeoverMatrix.GetValueWithLog(context, fromIndex, toIndex));
            }
        }
        else
        {
            // The transition qualifies unless one of the checks below clears this flag. With from
            // and to both Any or SpecificValue, nothing clears it.
            bool matches = true;
            if (fromValueType == ChangeoverFromValueType.ValueRange)
            {
                // A range needs a known previous value inside [fromMinValue, fromMaxValue], bounds
                // included.
                if (previousValue.Equals(ExpressionValue.Any) || previousValue.GetNumber() < fromMinValue || previousValue.GetNumber() > fromMaxValue)
                {
                    matches = false;
                }
            }

            switch (toValueType)
            {
                case ChangeoverToValueType.ValueRange:
                    if (currentValue.Equals(ExpressionValue.Any) || currentValue.GetNumber() < toMinValue || currentValue.GetNumber() > toMaxValue)
                    {
                        matches = false;
                    }

                    break;
                // With a from range [1,5] and previous 3, current 4 matches because it lies in the
                // same range. Otherwise the current value must equal the previous one.
                case ChangeoverToValueType.SameAsFrom:
                    if (previousValue.Equals(ExpressionValue.Any))
                    {
                        matches = false;
                    }
                    else if (fromValueType == ChangeoverFromValueType.Any || fromValueType == ChangeoverFromValueType.SpecificValue)
                    {
                        if (!currentValue.Equals(previousValue))
                        {
                            matches = false;
                        }
                    }
                    else if (fromValueType == ChangeoverFromValueType.ValueRange)
                    {
                        if (currentValue.GetNumber() < fromMinValue || currentValue.GetNumber() > fromMaxValue)
                        {
                            matches = false;
                        }
                    }

                    break;
                // With a from range [1,5], current 7 matches because it lies outside the range.
                // Otherwise the current value must differ from the previous one.
                case ChangeoverToValueType.DifferentFromFrom:
                    if (previousValue.Equals(ExpressionValue.Any))
                    {
                        matches = false;
                    }
                    else if (fromValueType == ChangeoverFromValueType.Any || fromValueType == ChangeoverFromValueType.SpecificValue)
                    {
                        if (currentValue.Equals(previousValue))
                        {
                            matches = false;
                        }
                    }
                    else if (fromValueType == ChangeoverFromValueType.ValueRange)
                    {
                        if (currentValue.GetNumber() >= fromMinValue && currentValue.GetNumber() <= fromMaxValue)
                        {
                            matches = false;
                        }
                    }

                    break;
            }

            if (matches)
            {
                // Only a SpecificValue side keys on the actual value; Any, range, same and
                // different sides all look up under Any. So the range example above reads the
                // (Any, Any) entry.
                ExpressionValue fromKey = fromValueType == ChangeoverFromValueType.SpecificValue ? previousValue : ExpressionValue.Any;
                // An empty string is treated as no value and folded into Any.
                if (fromKey.ResultType == Dorvetec.ExpressionResultType.String && string.IsNullOrEmpty(fromKey.GetString()))
                {
                    fromKey = ExpressionValue.Any;
                }

                ExpressionValue toKey = toValueType == ChangeoverToValueType.SpecificValue ? currentValue : ExpressionValue.Any;
                if (toKey.ResultType == Dorvetec.ExpressionResultType.String && string.IsNullOrEmpty(toKey.GetString()))
                {
                    toKey = ExpressionValue.Any;
                }

                ChangeoverKey key = new ChangeoverKey(fromKey, toKey);
                // A key with no rules adds nothing, so the transition costs no time.
                if (rules.TryGetValue(key, out List<ChangeoverRule> matchingRules))
                {
                    for (int i = 0; i < matchingRules.Count; i++)
                    {
                        // Rules are evaluated in the pooled or target context, while the caller's
                        // context receives any negative-value report.
                        values.Add(matchingRules[i].Evaluate(evaluationContext, withValues, context));
                    }
                }
            }
        }

        // Only a context obtained from the pool is handed back; a plain target is left alone.
        PooledRunSpace pooled = evaluationContext as PooledRunSpace;
        if (pooled != null)
        {
            runSpace.GetRunContext().GetTokenRunSpacePool().Release(pooled);
        }
    }

    /// <summary>
    /// Appends instead of replacing, so adding the same key twice makes both rules contribute a
    /// value.
    /// </summary>
    internal void AddRule(ExpressionValue rowValue, ExpressionValue columnValue, ChangeoverRule changeoverMatrixValue)
    {
        ChangeoverKey k = new ChangeoverKey(rowValue, columnValue);
        if (rules.TryGetValue(k, out List<ChangeoverRule> value))
        {
            value.Add(changeoverMatrixValue);
        }
        else
        {
            value = new List<ChangeoverRule>(1) { changeoverMatrixValue };
            rules.Add(k, value);
        }
    }
}
