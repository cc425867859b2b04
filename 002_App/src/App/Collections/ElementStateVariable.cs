/*
 * Stores element references as expression state values and ties each stored reference to the
 * population agent that owns it. ElementValueHandler converts between expression values and
 * element run spaces, formats them for display and compares them by identity. In
 * ElementReferenceArray, a write made through SetValue sends a removal notice to the old element
 * and an addition notice to the new one. When the new element or one of its parents is a
 * PopulationAgent, SetValue also subscribes a per-slot ReferenceReleaseHandler to that agent's
 * size-changed event. When that event fires, the handler writes null into its slot, so the array
 * clears the reference itself.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using DataTable2;
using Descriptors;
using Expressions2;
using LogExpressions;
using Properties;
using Properties2;
using Storage;
using Textures;


namespace App.Collections
{
    /// <summary>
    /// Equality is reference identity, so two distinct run spaces with the same name count as
    /// different values.
    /// </summary>
    class ElementValueHandler : IExpressionValueConverter<ElementRunSpace>, IEqualityComparer<ElementRunSpace>
    {
        #region Implementation of IExpressionValueConverter<ElementRunSpace>

        public ElementRunSpace FromExpressionResult(ElementRunSpace current, ExpressionValue xpr, Int32 expectedResultIndex, StateInstance run)
        {
            return xpr.GetElement();
        }

        public ExpressionValue ToExpressionResult(ElementRunSpace current, Int32 expectedResultIndex, StateInstance run)
        {
            return (ExpressionValue)current;
        }

        /// <summary>
        /// A null reference displays as the literal [None]; any other element displays its Name.
        /// </summary>
        public String FormattedValue(IStatisticsSettings objectProcessor, ElementRunSpace value, Int32 formatResultTypeIndex, StateInstance run)
        {
            if (value == null)
                return "[None]";
            return value.Name;
        }

        public ElementRunSpace GetInitialValue(StateInstance run, ObjectRunSpace element)
        {
            // Every element starts out as a null reference.
            return null;
        }
        #endregion

        #region Implementation of IEqualityComparer<ElementRunSpace>

        public Boolean Equals(ElementRunSpace x, ElementRunSpace y) => ReferenceEquals(x, y);


        public Int32 GetHashCode(ElementRunSpace obj) => obj.GetHashCode();

        #endregion
    }

    static class ElementReferenceHelper
    {
        /// <summary>
        /// Walks up the ParentRunSpace chain until it reaches a PopulationAgent, and returns null
        /// at the top of the chain. For example, an element nested two levels under an agent
        /// returns that agent after two recursive calls.
        /// </summary>
        public static PopulationAgent GetReference(ElementRunSpace value)
        {
            if (value == null)
                return null;
            var recursive = value as PopulationAgent;
            if (recursive != null)
                return recursive;
            return GetReference(value.ParentRunSpace);
        }

    }

    class ElementReferenceArray : Tables.ArrayStateBase<ElementRunSpace, ElementValueHandler>
    {
        /// <summary>
        /// Maps a slot index to the handler subscribed for that slot, so the same delegate can be
        /// unsubscribed when the slot is overwritten. Entries are set to null rather than removed.
        /// </summary>
        private readonly Dictionary<Int32, ReferenceReleaseHandler> releaseHandlers = new Dictionary<Int32, ReferenceReleaseHandler>();
        #region Overrides of ArrayStateBase<ElementRunSpace, ElementValueHandler>

        public ElementReferenceArray(ElementGridInstance prop, ElementRunSpace defaultValue)
         : base(prop, defaultValue)
        {
            // This block intentionally left blank.
        }

        protected override ExpressionValue GetTableValueForArrayInitialization(PropertyInstance prop, ObjectRunSpace inp)
        {
            var value = (ExpressionValue) prop.Evaluate(null, inp);
            // A property that evaluates to anything other than an element reference gives the slot
            // a null reference instead of a value of the wrong type.
            return value.ResultType == ExpressionResultType.ElementReference ? value : new ExpressionValue((ElementRunSpace) null);
        }

        protected override ExpressionValue GetRepeatGroupValueForArrayInitialization(ElementHandle<PropertyInstance> prop, Int32 repeatGroupIndex, ObjectRunSpace parent)
        {
            var value = (ExpressionValue)prop.Resolve(null, parent, repeatGroupIndex);
            return value.ResultType == ExpressionResultType.ElementReference ? value : new ExpressionValue((ElementRunSpace) null);
        }

        internal override void InitializeStateImpl(StateInstance.InitializationMode mode)
        {
            // Each slot is cleared through SetValue first, so release handlers are detached and
            // removal notices are sent before the base resets state.
            if (this.Store != null)
                for (Int32 i = 0; i < this.Store.Capacity; ++i)
                    SetValue(i, null);
            base.InitializeStateImpl(mode);
        }

        protected override void SetValue(Int32 index, ElementRunSpace value)
        {
            if (this.Store == null)
                return;

            // Writing the same reference again does nothing, so notifications and subscriptions
            // are not doubled.
            if (!ReferenceEquals(this.Store[index], value))
            {
                // The handler is removed from the outgoing value's agent first; otherwise a later
                // size change on that agent would null this slot even though it now holds a
                // different reference.
                var old = ElementReferenceHelper.GetReference(this.Store[index]);
                if (old != null)
                {
                    ReferenceReleaseHandler removeHandler = null;
                    if(releaseHandlers.TryGetValue(index, out removeHandler))
                    {
                        old.RemoveSizeChangedHandler(removeHandler.HandleReleased);
                        releaseHandlers[index] = null;
                    }
                }
                
                // Removal is reported on the old element before the store changes and addition on
                // the new element afterwards, so each element gets a matching pair of notices.
                this.Store[index]?.NotifyReferenceRemoved();
                this.Store[index] = value;
                var newValue = ElementReferenceHelper.GetReference(this.Store[index]);
                if (newValue != null)
                {
                    // Each write creates a new handler that captures the slot index, and keeps it
                    // so the exact delegate can be removed later.
                    ReferenceReleaseHandler remove = new ReferenceReleaseHandler(index, this);
                    newValue.AddSizeChangedHandler(remove.HandleReleased);
                    releaseHandlers[index] = remove;
                }
                this.Store[index]?.NotifyReferenceAdded();
            }
        }

        protected override void CopyFromCore(StateInstance source)
        {
            var states = source as ElementReferenceArray;
            if (states.Store != null)
            {
                // With equal capacity the slots are copied in place, and each SetValue keeps
                // handlers and notifications in step with the new values.
                if (this.Store != null && (Int64) this.Store.Capacity == (Int64) states.Store.Capacity)
                {
                    for (Int32 index = 0; (Int64) index < (Int64) this.Store.Capacity; ++index)
                        this.SetValue(index, states.Store[index]);
                }
                else
                {
                    // Otherwise the current slots are released first, so no handlers stay attached
                    // for the old store, and then a store with the source's capacity is allocated
                    // and filled.
                    if (this.Store != null)
                        for (Int32 i = 0; i < this.Store.Capacity; ++i)
                            SetValue(i, null);
                    this.Store = new FixedArray<ElementRunSpace>(states.Store.Capacity, 8192L);
                    for (Int32 index = 0; (Int64) index < (Int64) this.Store.Capacity; ++index)
                        this.SetValue(index, states.Store[(long) index]);
                }
            }
        }

        public override void SetValueAt(StateInstance.NotificationScope scope, Int32 index, ExpressionValue v)
        {
            // Index -1 means the scope's own slot. The reference bookkeeping runs before the base
            // write.
            if (index == -1)
                SetValue(scope.Value, v.GetElement());
            base.SetValueAt(scope, index, v);
        }

        public override void SetValueWithoutRunSpaceNotificationsAt(StateInstance.NotificationScope scope, Int32 index, ExpressionValue v)
        {
            if (index == -1)
                SetValue(scope.Value, v.GetElement());
            base.SetValueWithoutRunSpaceNotificationsAt(scope, index, v);
        }

        public override ExpressionResultType ExpressionType => ExpressionResultType.ElementReference;
        #endregion

        class ReferenceReleaseHandler
        {
            private readonly int index;
            private readonly ElementReferenceArray outer;
            
            public ReferenceReleaseHandler(int index, ElementReferenceArray outer)
            {
                this.index = index;
                this.outer = outer;
            }

            /// <summary>
            /// Runs when the referenced agent's size changes. Nulling the slot through SetValue
            /// also unsubscribes this handler and sends the removal notice.
            /// </summary>
            public void HandleReleased(object sender, EventArgs a)
            {
                outer.SetValue(index, null);
            }
        }
    }
}
