using System;
using Bindings;
using Dorvetec.DorvetecEnums;
using Localization;
using Properties;

namespace Experimentation
{
    /// <summary>
    /// Definition of a stock reservation reference state ("StockReservationReferenceState"): its
    /// value refers to a stock reservation of a storage, and expressions read it as a
    /// StorageStockReservationReference. The value starts empty each run; it has no units,
    /// display format or dimensions.
    /// </summary>
    internal class ServerElement : StateVariableDefinition
    {
        public ServerElement(string name, bool readOnly, bool isPrivate)
            : base(name, readOnly, isPrivate, NumericDataType.None)
        {
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.StockReservationReferenceStateClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.StockReservationReferenceStateDescription();
        }

        protected override bool SupportsDimensions => false;

        protected override bool SupportsUnitType => false;

        protected override bool SupportsDisplayFormat => false;

        /// <summary>
        /// The variable of a run: one reservation reference per element run space.
        /// </summary>
        public override StateVariable2 CreateInstance(StateTableList tables)
        {
            return new StockReservationVariable(this, tables);
        }

        /// <summary>
        /// Tables show the reservation by its key.
        /// </summary>
        public override Type TableType => typeof(string);
    }

    /// <summary>
    /// Run-time variable of a <see cref="ServerElement"/> state.
    /// </summary>
    internal class StockReservationVariable : StateVariable2
    {
        public StockReservationVariable(ServerElement definition, StateTableList tables) : base(definition, tables)
        {
        }

        public override StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace)
        {
            return new StockReservationState(this, runSpace);
        }
    }

    /// <summary>
    /// Value of a stock reservation reference state in one run space (null when no reservation
    /// is referenced).
    /// </summary>
    internal class StockReservationState : Tables.ExpressionStateBase<Allocation.StockReservation, Allocation.ReservationRow>
    {
        public StockReservationState(StockReservationVariable variable, LogExpressions.ElementRunSpace runSpace)
            : base(variable, runSpace)
        {
        }

        public Allocation.StockReservation GetReservation()
        {
            return StoredValue;
        }

        public override object TableValue(Descriptors.IStatisticsSettings settings)
        {
            // An empty reference appears in the table as an empty string.
            return StoredValue?.GetKey() ?? string.Empty;
        }

        public override void SetTableValue(object value, Descriptors.IStatisticsSettings settings)
        {
            // Only a reservation object can be stored; a key text has no storage to resolve in.
            StoredValue = value as Allocation.StockReservation;
        }

        public override Dorvetec.ExpressionResultType ExpressionType => Dorvetec.ExpressionResultType.StorageStockReservationReference;
    }
}
