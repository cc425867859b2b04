/*
 * Supplies numeric starting values for an array of integers that may be infinite. The value comes
 * either from a property's evaluated result or from one indexed entry of a repeat group. Both
 * overrides evaluate with a null first argument and the given context.
 */
using GalteZa;

namespace Properties
{
    class IntegerArrayInitializer : Tables.ArrayStateBase<IntegerWithInfinity, IntegerWithInfinityOperations>
    {
        public IntegerArrayInitializer(Bindings.StateVariable2 process, LogExpressions.ElementRunSpace keyName) : base(process, keyName) { }
        protected override Expressions2.ExpressionValue GetTableValueForArrayInitialization(Properties2.PropertyInstance property, Storage.ObjectRunSpace context)
        {
            Expressions2.ExpressionValue result = (Expressions2.ExpressionValue)property.Evaluate(null, context);
            // Any non-numeric result is replaced by 0.0, so every array slot receives a number.
            return (result.ResultType == Dorvetec.ExpressionResultType.Number) ? result : (Expressions2.ExpressionValue)0.0;
        }
        protected override Expressions2.ExpressionValue GetRepeatGroupValueForArrayInitialization(AllocationModel.ElementHandle<Properties2.PropertyInstance> prop, int index,
                Storage.ObjectRunSpace context)
        {
            Expressions2.ExpressionValue result = (Expressions2.ExpressionValue)prop.Resolve(null, context, index);
            return (result.ResultType == Dorvetec.ExpressionResultType.Number) ? result : (Expressions2.ExpressionValue)0.0;
        }
    }
}
