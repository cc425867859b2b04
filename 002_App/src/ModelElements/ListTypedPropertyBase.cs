/*
 * Is the base for property definitions that hold a typed list. Each access to ValueProvider builds
 * a new TypedListValueProvider over this definition, the expression scope is fixed, and each
 * subclass reports its list type.
 */
using GalteZa;
using GalteZa.Extensions;

namespace ModelElements
{
    abstract class ListTypedPropertyBase : Properties2.PropertyDefinition
    {
        internal sealed override AllocationModel.IValueLookup ValueProvider
        {
            get { return new Properties2.TypedListValueProvider(this); }
        }

        public override Expressions2.Operand? ExpressionScope
        {
            get { return Expressions2.Operand.CancelledState; }
        }

        public ListTypedPropertyBase(string name)
            : base(name)
        {

        }

        public abstract Dorvetec.ListType ListType { get; }
    }
}
