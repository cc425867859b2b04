/*
 * Keeps an array of stock reservation references as run-time state and clears a slot by itself
 * when the reservation in it is released. Writes in this class go through SetValue. SetValue takes
 * the released handler off the slot's old reservation and subscribes a new SlotHandler to the new
 * one, keeping that handler per index. When a reservation raises its released event, its handler
 * writes null back into its own slot. Initialization clears every slot, and copying rebuilds the
 * store when the capacities differ.
 */
using System;
using System.Collections.Generic;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Experimentation;
using Expressions2;
using LogExpressions;
using Properties2;
using Dorvetec;
using Storage;
using Tables;

namespace Allocation
{
    internal class ReservationTable : ArrayStateBase<StockReservation, ReservationRow>
    {
        /// <summary>
        /// Maps each slot index to the handler subscribed on that slot's reservation, so the same
        /// delegate target can be removed later. When a slot is cleared, its entry stays in place
        /// and is overwritten on the next write.
        /// </summary>
        private readonly Dictionary<int, SlotHandler> slotHandlers = new Dictionary<int, SlotHandler>();

        public ReservationTable(StateVariable2 context, ElementRunSpace runSpace)
            : base(context, runSpace)
        {
        }

        public override ExpressionResultType ExpressionType
        {
            get
            {
                return ExpressionResultType.StorageStockReservationReference;
            }
        }

        /// <summary>
        /// Clearing through SetValue, instead of only resetting the store, unsubscribes the
        /// handlers from reservations still held before base initialization runs.
        /// </summary>
        internal override void InitializeStateImpl(StateInstance.InitializationMode mode)
        {
            if (Store != null)
            {
                for (int index = 0; index < Store.Capacity; index++)
                {
                    SetValue(index, null);
                }
            }
            base.InitializeStateImpl(mode);
        }

        /// <summary>
        /// Nothing is copied when the source is not a ReservationTable or has no store. Equal
        /// capacities copy slot by slot. For example, copying a capacity-6 source into a capacity-4
        /// store clears the 4 old slots, allocates 6 and copies all 6.
        /// </summary>
        protected override void CopyFromCore(StateInstance source)
        {
            ReservationTable other = source as ReservationTable;
            if (other?.Store != null)
            {
                if (Store != null && Store.Capacity == other.Store.Capacity)
                {
                    for (int index = 0; index < Store.Capacity; index++)
                    {
                        SetValue(index, other.Store[index]);
                    }
                }
                else
                {
                    // The old slots are cleared first so their reservations drop this table's
                    // handlers before the store is replaced.
                    if (Store != null)
                    {
                        for (int index = 0; index < Store.Capacity; index++)
                        {
                            SetValue(index, null);
                        }
                    }
                    Store = new FixedArray<StockReservation>(other.Store.Capacity, 8192L);
                    for (int index = 0; index < Store.Capacity; index++)
                    {
                        SetValue(index, other.Store[index]);
                    }
                }
            }
        }

        public override void SetValueAt(StateInstance.NotificationScope scope, int position, ExpressionValue value)
        {
            // A position of -1 takes the slot index from scope.Value and stores the reservation
            // here before the base class handles the notification.
            if (position == -1)
            {
                SetValue(scope.Value, value.GetStorageReservation());
            }
            base.SetValueAt(scope, position, value);
        }

        public override void SetValueWithoutRunSpaceNotificationsAt(StateInstance.NotificationScope scope, int position, ExpressionValue value)
        {
            if (position == -1)
            {
                SetValue(scope.Value, value.GetStorageReservation());
            }
            base.SetValueWithoutRunSpaceNotificationsAt(scope, position, value);
        }

        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance property, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)property.Evaluate(null, runSpace);
            // A value of any other result type becomes a null reservation, so only reservation
            // references reach the array.
            if (value.ResultType == ExpressionResultType.StorageStockReservationReference)
            {
                return value;
            }
            return new ExpressionValue((StockReservation)null);
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, int row, ObjectRunSpace runSpace)
        {
            ExpressionValue value = (ExpressionValue)prop.Resolve(null, runSpace, row);
            if (value.ResultType == ExpressionResultType.StorageStockReservationReference)
            {
                return value;
            }
            return new ExpressionValue((StockReservation)null);
        }

        protected override void SetValue(int index, StockReservation reservation)
        {
            if (Store == null)
            {
                return;
            }
            // Storing the reference a slot already holds changes nothing, so one reservation never
            // gets a second handler for the same slot.
            if (!ReferenceEquals(Store[index], reservation))
            {
                // The old handler is removed only if the slot held a reservation and a handler was
                // recorded for that index.
                if (Store[index] != null && slotHandlers.TryGetValue(index, out SlotHandler oldHandler) && (oldHandler != null))
                {
                    Store[index].RemoveReleasedHandler(oldHandler.OnSlotReleased);
                }
                Store[index] = reservation;
                if (Store[index] != null)
                {
                    SlotHandler newHandler = new SlotHandler(index, this);
                    Store[index].AddReleasedHandler(newHandler.OnSlotReleased);
                    slotHandlers[index] = newHandler;
                }
            }
        }

        private class SlotHandler
        {
            
            private readonly int index;
            
            private readonly ReservationTable owner;
            
            public SlotHandler(int index, ReservationTable owner)
            {
                this.index = index;
                this.owner = owner;
            }
            
            /// <summary>
            /// Writing null through SetValue also unsubscribes this handler from the released
            /// reservation, so the slot is left empty and no longer listening.
            /// </summary>
            internal void OnSlotReleased(object sender, EventArgs e)
            {
                owner.SetValue(index, null);
            }
        }
    }
}
