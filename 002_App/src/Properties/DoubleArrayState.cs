/*
 * Provides the array form of a double state, supplying the two per-element value hooks that
 * ArrayStateBase calls during array initialization. One hook evaluates a table property in the run
 * space, and the other resolves a repeat-group property at a given index. Both pass numeric
 * results through unchanged and turn any other result type into zero.
 */
using AllocationModel;
using Bindings;
using Expressions2;
using LogExpressions;
using Properties2;
using Storage;
using Tables;

namespace Properties {
    internal class DoubleArrayState : ArrayStateBase<double, DoubleValueOperations> {
        #region Constructors
        public DoubleArrayState(StateVariable2 variable, ElementRunSpace runSpace)
            : base(variable, runSpace) {
        }
        #endregion

        #region ArrayStateBase Overrides
        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace) {
            ExpressionValue expressionResult = (ExpressionValue)(property.Evaluate(null, runSpace));
            if (expressionResult.ResultType == Dorvetec.ExpressionResultType.Number) {
                return expressionResult;
            }
            // A result of any type other than Number silently becomes 0 instead of being reported.
            return (ExpressionValue)0d;
        }
        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, int index, ObjectRunSpace runSpace) {
            ExpressionValue expressionResult = (ExpressionValue)(prop.Resolve(null, runSpace, index));
            if (expressionResult.ResultType == Dorvetec.ExpressionResultType.Number) {
                return expressionResult;
            }
            return (ExpressionValue)0d;
        }
        #endregion
    }
}
