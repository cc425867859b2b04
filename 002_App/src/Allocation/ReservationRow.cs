using System;
using Descriptors;
using Expressions2;
using Properties;
using Bindings;
using Storage;

namespace Allocation
{
    /// <summary>
    /// Converts the slots of a stock reservation state (<see cref="ReservationTable"/>) to and from
    /// expression values. Slots start empty and compare by identity.
    /// </summary>
    class ReservationRow : IExpressionValueConverter<StockReservation>
    {
        /// <summary>
        /// The current value and index are ignored. The slot takes whatever reservation the
        /// expression value holds.
        /// </summary>
        public StockReservation FromExpressionResult(StockReservation current, ExpressionValue value, Int32 index, StateInstance state)
        {
            return value.GetStorageReservation();
        }

        public ExpressionValue ToExpressionResult(StockReservation current, Int32 index, StateInstance state)
        {
            return (ExpressionValue)current;
        }

        public String FormattedValue(IStatisticsSettings settings, StockReservation value, Int32 index, StateInstance state)
        {
            // An empty slot is shown as "[None]".
            if (value == null)
                return "[None]";
            return value.GetKey();
        }

        public StockReservation GetInitialValue(StateInstance state, ObjectRunSpace associatedObject)
        {
            // Every slot starts empty.
            return null;
        }

        public Boolean Equals(StockReservation x, StockReservation y) => ReferenceEquals(x, y);

        /// <summary>
        /// A null slot hashes to 0. Equal references always give equal hashes, so this agrees with
        /// Equals.
        /// </summary>
        public Int32 GetHashCode(StockReservation obj) => obj == null ? 0 : obj.GetHashCode();
    }
}
