/*
 * Reads a state variable from the element on the value stack. It can read the whole value, one
 * named parameter or, for dimensioned states, one entry addressed by 1-based indices taken from
 * the stack. Each index takes a stack slot above the element, so the constructor sets the result
 * count to minus the dimension count and Evaluate folds the element and its indices into one
 * result. Numbers are converted from base units to the target unit when the state resolves a unit
 * type for the selected parameter. The definition also decides the operand scope, whether fixups
 * are needed and how the reference is rendered.
 */
using System;
using System.Linq;
using Bindings;
using Calendars;
using Expressions2;
using Hosting;
using Localization;
using ModelHelpers;
using Properties;
using Storage;
using Textures;
using UnitProperties;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TimeOffset = ModelElements.TimeOffset;
using ElementTypeGridItem = LogExpressions.ElementTypeGridItem;

namespace Expressions
{
    internal class StateValueReferenceExpression : Operation, IParameterCountable
    {
        private readonly StateVariableDefinition stateDefinition;
        /// <summary>
        /// -1 selects the state's own value; any other value is the position of a parameter in the
        /// state's parameter list.
        /// </summary>
        private readonly int parameterIndex;
        private int parameterCount;

        public StateValueReferenceExpression(StateVariableDefinition stateDefinition, int level) :
            this(stateDefinition, -1, level)
        { }

        public StateValueReferenceExpression(StateVariableDefinition stateDefinition, int parameterIndex, int level)
        {
            this.stateDefinition = stateDefinition;
            this.parameterIndex = parameterIndex;
            this.SetArgumentCount(10 * level + 9);
            this.SetResultCount(0);
            if (stateDefinition.GetDimensionCount() > 0)
            {
                this.SetArgumentCount(10 * level + 9);
                this.SetResultCount(0 - (int)stateDefinition.GetDimensionCount());
            }
        }

        public override Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace entityRunSpace, LogExpressions.ElementRunSpace callerRunSpace, ref int stackSize, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, bool evaluationFlag, IErrorReporter errorReporter)
        {
            int top = stackSize - 1;
            // The element sits below the dimension indices; with no dimensions it is the top slot.
            ElementRunSpace element = valueStack[top - (int)stateDefinition.GetDimensionCount()].ResolveElement(context, objectRunSpace, entityRunSpace, errorReporter);
            if (element != null)
            {
                StateInstance state = element.StateRunSpaces[this.stateDefinition.SortOrder];
                if (stateDefinition.GetDimensionCount() == 0)
                {
                    if (this.parameterIndex < 0)
                    {
                        // The scalar value is converted using the element definition's property
                        // values as the row for resolving its unit type.
                        ExpressionValue value = state.ExpressionValue;
                        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                        {
                            valueStack[top] = this.ConvertUnits(value.GetNumber(), targetUnitType, targetUnit, unitConversions, element.ElementDefinition.PropertyValues);
                        }
                        else
                        {
                            valueStack[top] = value;
                        }
                    }
                    else
                    {
                        // A parameter is converted with no row passed to the unit resolution.
                        ExpressionValue parameter = state.GetParameter(this.parameterIndex);
                        var exec = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
                        // Parameter values are converted only when a random stream exists and the run
                        // unit-converts state parameters; otherwise the raw value is kept.
                        if (parameter.ResultType == Dorvetec.ExpressionResultType.Number && (exec != null && !exec.DontUnitConvertStateParameters()))
                        {
                            valueStack[top] = this.ConvertUnits(parameter.GetNumber(), targetUnitType, targetUnit, unitConversions);
                        }
                        else
                        {
                            valueStack[top] = parameter;
                        }
                    }
                }
                else
                {
                    int firstIndex = stackSize - (int)stateDefinition.GetDimensionCount();
                    UInt32 flatIndex = 0;
                    UInt32 stride = 1;
                    // Builds a row-major flat index with the last dimension varying fastest: sizes
                    // 3 and 4 with indices (2, 3) give 2*1 + 1*4 = 6.
                    for (int dimension = (int)stateDefinition.GetDimensionCount() - 1; dimension >= 0; --dimension)
                    {
                        UInt32 size = this.stateDefinition.GetDimensionSize((UInt32)dimension, state);
                        // The stack value is truncated through double to an unsigned index, so 2.7
                        // reads as 2.
                        UInt32 index = (UInt32)(double)valueStack[firstIndex + dimension];
                        // Valid indices run from 1 to the dimension size; an out-of-range index is
                        // reported, but the loop goes on.
                        if (index < 1 || index > this.stateDefinition.GetDimensionSize((UInt32)dimension, state))
                        {
                            errorReporter.ReportError(ResourceStrings.ErrorInvalidStateIndex(), context, objectRunSpace, callerRunSpace);
                        }
                        --index;
                        flatIndex += index * stride;
                        stride *= size;
                    }
                    StateInstance.NotificationScope scope = new StateInstance.NotificationScope((int)flatIndex);
                    PopulationAgent agent = element as PopulationAgent;
                    // A static parent of an agent population yields 0.0 instead of reading the
                    // state.
                    if (agent != null && agent.IsAgentPopulationStaticParent)
                    {
                        valueStack[firstIndex - 1] = 0.0;
                    }
                    else
                    {
                        ExpressionValue value = ExpressionValue.Any;
                        // Cancellation is passed on unchanged. Any other exception is reported by
                        // its message, and the value stays ExpressionValue.Any.
                        try
                        {
                            value = state.GetValueAt(scope, -1);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            errorReporter.ReportError(ex.Message, context, objectRunSpace, callerRunSpace);
                        }

                        if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                        {
                            valueStack[firstIndex - 1] = this.ConvertUnits(value.GetNumber(), targetUnitType, targetUnit, unitConversions);
                        }
                        else
                        {
                            valueStack[firstIndex - 1] = value;
                        }
                    }
                    // The result took the element's slot, so only the index slots are dropped.
                    stackSize -= (int)this.stateDefinition.GetDimensionCount();
                }
            }
            else
            {
                // Nothing is popped when the element is null.
                errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, objectRunSpace, callerRunSpace);
            }
            return Token2.Zero;
        }

        private double ConvertUnits(double value, Dorvetec.DorvetecEnums.UnitType targetUnitType, int targetUnit, UnitConversions unitConversions, TableRow row = null)
        {
            if (this.stateDefinition != null)
            {
                // Uses the stored parameterIndex even for indexed values, so -1 resolves the unit
                // type of the state's own value.
                if (this.stateDefinition.ResolveUnitTypeForParameter(this.parameterIndex, row) != Dorvetec.DorvetecEnums.UnitType.None)
                {
                    value = ComponentExtensions.UnitConversions.FromBaseUnits(targetUnitType, targetUnit, unitConversions, value);
                }
            }
            return value;
        }

        public override bool MakesStateReference(StateVariableDefinition state)
        {
            return this.stateDefinition == state;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        /// <summary>
        /// Because &amp;&amp; binds first, fixups are needed when the state has no owner reference,
        /// or when the base class requires them.
        /// </summary>
        public override bool NeedsFixups => this.stateDefinition != null && stateDefinition.OwnerReference == null || base.NeedsFixups;

        public override string ToInfixString(Func<string> popFunc, Operation operation)
        {
            // There are three forms: State[i,j] for a dimensioned state with counted indices,
            // reversed back into source order; State.param for a parameter reference; and State
            // otherwise.
            return JoinNames(popFunc, () => stateDefinition.GetDimensionCount() > 0 && parameterCount > 0 ? string.Format("{0}[{1}]", stateDefinition.Name, string.Join(",", ComponentExtensions.CollectionHelper.Generate<string>(popFunc, parameterCount).Reverse())) : this.parameterIndex != -1 ? string.Format("{0}.{1}", stateDefinition.Name, stateDefinition.Parameters[this.parameterIndex].name) : stateDefinition.Name);
        }

        public override Operand Scope
        {
            get
            {
                // Element type grid items take their element type as scope, or Unassigned when
                // none is set, and TimeOffset states give CancelledState.
                if (stateDefinition is ElementTypeGridItem elementTypeItem)
                {
                    if (elementTypeItem.ElementType() != null) return Operand.FromSource(elementTypeItem.ElementType());
                    return Operand.Unassigned();
                }

                if (stateDefinition is TimeOffset) return Operand.CancelledState;
                return base.Scope;
            }
        }

        public string IncrementParameterCount()
        {
            this.parameterCount++;
            // Returns the error text once the indices exceed the dimension count, and null
            // otherwise; a two-dimensional state accepts two indices and fails on the third.
            return this.parameterCount > this.NumberRequiredParameters ? ResourceStrings.ErrorInvalidNumberOfParameters() : null;
        }

        public int ParameterCount => this.parameterCount;
        /// <summary>
        /// Clamped at zero, so a null state or one with no dimensions never requires indices.
        /// </summary>
        public int NumberRequiredParameters => this.stateDefinition != null ? Math.Max(0, (int)this.stateDefinition.GetDimensionCount()) : 0;
    }
}
