using Bindings;
using Dorvetec;
using Expressions2;
using Localization;
using Properties2;
using Storage;

namespace Allocation
{
    /// <summary>
    /// Property definition whose value is an expression naming a storage stock reservation, e.g.
    /// a state that a ReserveStock step saved its reservation into. Its values are
    /// <see cref="StockReference"/> instances.
    /// </summary>
    class StockReservationProperty : ExpressionProperty
    {
        public StockReservationProperty(string name) : base(name)
        {
            // A reservation reference has no numeric default.
            this.DefaultString = string.Empty;
        }

        public override PropertyInstance CreateInstance(TableRow hostExp)
        {
            return new StockReference(this, hostExp);
        }

        public override string GetGridObjectClassName() { return ResourceStrings.StockReservationPropertyClassName(); }
        public override string GetGridObjectDescription() { return ResourceStrings.StockReservationPropertyLongDescription(); }
    }

    /// <summary>
    /// Value of a <see cref="StockReservationProperty"/>: the expression is evaluated for a run
    /// and must give a storage stock reservation.
    /// </summary>
    class StockReference : NumericExpression
    {
        public StockReference(StockReservationProperty definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The reservation the expression gives for the run space; null when the value is blank or
        /// refers to nothing. A value of another kind is reported as a property error.
        /// </summary>
        public StockReservation ResolveReservation(Calendars.ExecutionContext context, ObjectRunSpace runSpace, int index)
        {
            if (IsBlank())
                return null;
            ExpressionValue value = Evaluate(context, runSpace);
            if (value.ResultType == ExpressionResultType.StorageStockReservationReference)
                return value.GetStorageReservation();
            if (!value.IsEmpty())
                Properties.ErrorReporter.ReportPropertyError(context, this, string.Format(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), GetExpressionText()));
            return null;
        }
    }
}
